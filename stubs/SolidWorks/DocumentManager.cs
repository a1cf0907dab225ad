// Stand-in for the SOLIDWORKS Document Manager API (SolidWorks.Interop.swdocumentmgr); not the real library: its factory refuses every licence key.
using System;

namespace SolidWorks.Interop.swdocumentmgr
{
    public interface ISwDMApplication { SwDMSearchOption GetSearchOptionObject(); }
    public interface SwDMApplication : ISwDMApplication { }
    public interface SwDMSearchOption { }
    public interface ISwDMDocument
    {
        object GetAllExternalReferences(SwDMSearchOption searchOption);
        void ReplaceReference(string oldReference, string newReference);
    }

    public class SwDMClassFactory
    {
        public SwDMApplication GetApplication(string licenseKey) => throw new UnauthorizedAccessException("SOLIDWORKS Document Manager 许可证无效：" + licenseKey);
    }
}
