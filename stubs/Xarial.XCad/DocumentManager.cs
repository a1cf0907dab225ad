// Stands in for Xarial xCAD: the SOLIDWORKS Document Manager wrappers (Xarial.XCad.SwDocumentManager) and the property repository they hand out.
using SolidWorks.Interop.swdocumentmgr;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xarial.XCad.Base;
using Xarial.XCad.Data;
using Xarial.XCad.SwDocumentManager.Documents;

namespace Xarial.XCad.Data
{
    public interface IXProperty
    {
        object Value { get; }
    }
}

namespace Xarial.XCad.Base
{
    public interface IXRepository<TEnt>
    {
        bool TryGet(string name, out TEnt ent);
    }
}

namespace Xarial.XCad.SwDocumentManager
{
    public interface ISwDmApplication
    {
        ISwDMApplication SwDocMgr { get; }
        ISwDmDocumentCollection Documents { get; }
        void Close();
    }

    public interface ISwDmDocumentCollection
    {
        ISwDmDocument Open(string path);
    }

    public static class SwDmApplicationFactory
    {
        public static ISwDmApplication Create(string licKey) => new SwDmApplication(new SwDMClassFactory().GetApplication(licKey));
    }

    internal sealed class SwDmApplication : ISwDmApplication, ISwDmDocumentCollection
    {
        internal SwDmApplication(ISwDMApplication dm)
        {
            SwDocMgr = dm;
        }

        public ISwDMApplication SwDocMgr { get; private set; }

        public ISwDmDocumentCollection Documents => this;

        public void Close() => SwDocMgr = null;

        public ISwDmDocument Open(string path)
        {
            var type = Path.GetExtension(path).ToUpperInvariant() switch
            {
                ".SLDPRT" => SwDmDocumentType.swDmDocumentPart,
                ".SLDASM" => SwDmDocumentType.swDmDocumentAssembly,
                ".SLDDRW" => SwDmDocumentType.swDmDocumentDrawing,
                _ => SwDmDocumentType.swDmDocumentUnknown
            };
            var doc = SwDocMgr.GetDocument(path, type, false, out var err)
                ?? throw new IOException($"Failed to open '{path}': {err}");
            return type switch
            {
                SwDmDocumentType.swDmDocumentAssembly => new SwDmAssembly(this, path, doc),
                SwDmDocumentType.swDmDocumentDrawing => new SwDmDrawing(this, path, doc),
                _ => new SwDmDocument(this, path, doc)
            };
        }
    }
}

namespace Xarial.XCad.SwDocumentManager.Documents
{
    public interface ISwDmDocument : IDisposable
    {
        ISwDMDocument Document { get; }
        string Path { get; }
        bool IsCommitted { get; }
        IXRepository<IXProperty> Properties { get; }
        void Save();
        void SaveAs(string path);
        void Close();
    }

    public interface ISwDmAssembly : ISwDmDocument
    {
        ISwDmConfigurationCollection Configurations { get; }
    }

    public interface ISwDmDrawing : ISwDmDocument
    {
    }

    public interface ISwDmConfigurationCollection
    {
        ISwDmConfiguration Active { get; }
    }

    public interface ISwDmConfiguration
    {
        IEnumerable<ISwDmComponent> Components { get; }
    }

    public interface ISwDmComponent
    {
        ISwDmDocument ReferencedDocument { get; }
    }

    internal class SwDmDocument : ISwDmDocument, IXRepository<IXProperty>
    {
        protected readonly SwDmApplication m_App;

        internal SwDmDocument(SwDmApplication app, string path, ISwDMDocument doc)
        {
            m_App = app;
            Path = path;
            Document = doc;
        }

        public ISwDMDocument Document { get; private set; }

        public string Path { get; }

        public bool IsCommitted => Document != null;

        public IXRepository<IXProperty> Properties => this;

        public bool TryGet(string name, out IXProperty ent)
        {
            ent = ((string[])Document.GetCustomPropertyNames() ?? []).Contains(name)
                ? new SwDmProperty(Document.GetCustomProperty(name, out _)) : null;
            return ent != null;
        }

        public void Save() => Document.Save();

        public void SaveAs(string path) => Document.SaveAs(path);

        public void Close()
        {
            Document?.CloseDoc();
            Document = null;
        }

        public void Dispose() => Close();
    }

    internal sealed class SwDmProperty : IXProperty
    {
        internal SwDmProperty(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    internal sealed class SwDmDrawing : SwDmDocument, ISwDmDrawing
    {
        internal SwDmDrawing(SwDmApplication app, string path, ISwDMDocument doc) : base(app, path, doc) { }
    }

    internal sealed class SwDmAssembly : SwDmDocument, ISwDmAssembly, ISwDmConfigurationCollection, ISwDmConfiguration
    {
        internal SwDmAssembly(SwDmApplication app, string path, ISwDMDocument doc) : base(app, path, doc) { }

        public ISwDmConfigurationCollection Configurations => this;

        public ISwDmConfiguration Active => this;

        public IEnumerable<ISwDmComponent> Components
        {
            get
            {
                var mgr = Document.ConfigurationManager;
                var conf = mgr.GetConfigurationByName(mgr.GetActiveConfigurationName());
                return ((object[])conf.GetComponents() ?? []).Cast<ISwDMComponent>()
                    .Select(c => new SwDmComponent(m_App, c.PathName)).ToList();
            }
        }
    }

    internal sealed class SwDmComponent : ISwDmComponent
    {
        private readonly SwDmApplication m_App;
        private readonly string m_Path;

        internal SwDmComponent(SwDmApplication app, string path)
        {
            m_App = app;
            m_Path = path;
        }

        public ISwDmDocument ReferencedDocument => File.Exists(m_Path) ? m_App.Open(m_Path) : new SwDmDocument(m_App, m_Path, null);
    }
}
