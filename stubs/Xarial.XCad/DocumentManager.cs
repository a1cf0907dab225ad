// Stands in for Xarial xCAD: the SOLIDWORKS Document Manager wrappers (Xarial.XCad.SwDocumentManager) and the property repository they hand out.
using SolidWorks.Interop.swdocumentmgr;
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Casts the object from the Document Manager class factory straight to ISwDmApplication
        /// instead of wrapping it as xCAD does, so the cast throws InvalidCastException unless that
        /// object implements this interface.
        /// </summary>
        public static ISwDmApplication Create(string licKey) => (ISwDmApplication)new SwDMClassFactory().GetApplication(licKey);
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
}
