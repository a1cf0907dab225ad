// Stands in for Xarial xCAD: the document wrappers over SOLIDWORKS models (Xarial.XCad.Documents, Xarial.XCad.SolidWorks.Documents).
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Xarial.XCad.Documents
{
    public interface IXDocument
    {
        void Rebuild();
    }
}

namespace Xarial.XCad.SolidWorks.Documents
{
    using Xarial.XCad.Documents;

    public interface ISwDocument : IXDocument
    {
        IModelDoc2 Model { get; }
    }

    public interface ISwPart : ISwDocument
    {
    }

    public interface ISwAssembly : ISwDocument
    {
    }

    public interface ISwDrawing : ISwDocument
    {
        IDrawingDoc Drawing { get; }
    }

    public interface ISwDocumentCollection
    {
        ISwDocument Active { get; }
    }

    internal class SwDocument : ISwDocument
    {
        internal static SwDocument Create(IModelDoc2 model) => (swDocumentTypes_e)model.GetType() switch
        {
            swDocumentTypes_e.swDocPART => new SwPart(model),
            swDocumentTypes_e.swDocASSEMBLY => new SwAssembly(model),
            swDocumentTypes_e.swDocDRAWING => new SwDrawing(model),
            _ => new SwDocument(model)
        };

        internal SwDocument(IModelDoc2 model)
        {
            Model = model;
        }

        public IModelDoc2 Model { get; }

        public void Rebuild() => Model.ForceRebuild3(false);
    }

    internal sealed class SwPart : SwDocument, ISwPart
    {
        internal SwPart(IModelDoc2 model) : base(model) { }
    }

    internal sealed class SwAssembly : SwDocument, ISwAssembly
    {
        internal SwAssembly(IModelDoc2 model) : base(model) { }
    }

    internal sealed class SwDrawing : SwDocument, ISwDrawing
    {
        internal SwDrawing(IModelDoc2 model) : base(model) { }

        public IDrawingDoc Drawing => (IDrawingDoc)Model;
    }

    internal sealed class SwDocumentCollection : ISwDocumentCollection
    {
        private readonly ISldWorks m_App;

        internal SwDocumentCollection(ISldWorks app)
        {
            m_App = app;
        }

        /// <summary>
        /// Each read wraps the active model in a new SwDocument chosen by document type, whereas
        /// xCAD returns the document object it already tracks for that model, so two reads here
        /// give different instances.
        /// </summary>
        public ISwDocument Active => m_App.IActiveDoc2 is IModelDoc2 model ? SwDocument.Create(model) : null;
    }
}
