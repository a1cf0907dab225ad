// Stand-in for the SOLIDWORKS Document Manager API (SolidWorks.Interop.swdocumentmgr); not the real library: its factory refuses every licence key.
using System;

namespace SolidWorks.Interop.swdocumentmgr
{
    public enum SwDmDocumentType { swDmDocumentUnknown = 0, swDmDocumentPart = 1, swDmDocumentAssembly = 2, swDmDocumentDrawing = 3 }
    public enum SwDmDocumentOpenError { swDmDocumentOpenErrorNone = 0 }
    public enum SwDmCustomInfoType { swDmCustomInfoText = 2 }

    public interface ISwDMApplication
    {
        SwDMDocument GetDocument(string fullPathName, SwDmDocumentType docType, bool allowReadOnly, out SwDmDocumentOpenError result);
        SwDMSearchOption GetSearchOptionObject();
    }
    public interface SwDMApplication : ISwDMApplication { }
    public interface ISwDMSearchOption { }
    public interface SwDMSearchOption : ISwDMSearchOption { }
    public interface ISwDMDocument
    {
        object GetAllExternalReferences(SwDMSearchOption searchOption);
        void ReplaceReference(string oldReference, string newReference);
        int Save();
        int SaveAs(string newName);
        void CloseDoc();
        object GetCustomPropertyNames();
        string GetCustomProperty(string fieldName, out SwDmCustomInfoType propertyType);
        SwDMConfigurationMgr ConfigurationManager { get; }
    }
    public interface SwDMDocument : ISwDMDocument { }
    public interface ISwDMConfigurationMgr { string GetActiveConfigurationName(); SwDMConfiguration GetConfigurationByName(string configName); }
    public interface ISwDMConfiguration { object GetComponents(); }
    public interface SwDMConfiguration : ISwDMConfiguration { }
    public interface ISwDMComponent { string PathName { get; } }
    public interface SwDMComponent : ISwDMComponent { }
    public interface SwDMConfigurationMgr : ISwDMConfigurationMgr { }

    public class SwDMClassFactory
    {
        public SwDMApplication GetApplication(string licenseKey) => throw new UnauthorizedAccessException("SOLIDWORKS Document Manager 许可证无效：" + licenseKey);
    }
}
