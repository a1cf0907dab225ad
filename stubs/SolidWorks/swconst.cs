// Stand-in for the SOLIDWORKS API constants (SolidWorks.Interop.swconst); not the real library: only the values the project uses, numbered by this stand-in.
namespace SolidWorks.Interop.swconst
{
    public enum swDocumentTypes_e { swDocNONE = 0, swDocPART = 1, swDocASSEMBLY = 2, swDocDRAWING = 3 }
    public enum swDocTemplateTypes_e { swDocTemplateTypeNONE = 0, swDocTemplateTypePART = 1, swDocTemplateTypeASSEMBLY = 2, swDocTemplateTypeDRAWING = 3 }
    public enum swAlignDimensionType_e { swAlignDimensionType_AutoArrange = 0 }
    public enum swAlignViewTo_e { swAlignViewBottom = 0, swAlignViewVerticalCenter = 1, swAlignViewHorizontalCenter = 2 }
    public enum swAnnotationType_e { swNote = 6, swDisplayDimension = 4 }
    public enum swAutoPatch_e { swAutoPatch_DoNotEvaluate = 1 }
    public enum swBendAllowanceTypes_e { swBendAllowanceKFactor = 1, swBendAllowanceDirect = 2, swBendAllowanceDeduction = 3 }
    public enum swCommands_e { swCommands_CloseAllExceptActive = 1 }
    /// <summary>
    /// SOLIDWORKS also defines swComponentLightweight as 1, which has no name in this enum, so a
    /// lightweight state read back as 1 matches none of these members here.
    /// </summary>
    public enum swComponentSuppressionState_e { swComponentSuppressed = 0, swComponentFullyResolved = 2, swComponentResolved = 3 }
    public enum swCustomInfoType_e { swCustomInfoText = 30 }
    public enum swCustomPropertyAddOption_e { swCustomPropertyOnlyIfNew = 0, swCustomPropertyDeleteAndAdd = 1, swCustomPropertyReplaceValue = 2 }
    public enum swCustomInfoAddResult_e { swCustomInfoAdd_AddedOrChanged = 0, swCustomInfoAdd_NotAdded = 1 }
    public enum swDwgTemplates_e { swDwgTemplateCustom = 12 }
    public enum swDwgPaperSizes_e { swDwgPapersUserDefined = 12 }
    public enum swExportDataFileType_e { swExportPdfData = 1 }
    public enum swExportDataSheetsToExport_e { swExportData_ExportCurrentSheet = 1, swExportData_ExportAllSheets = 2, swExportData_ExportSpecifiedSheets = 3 }
    public enum swParamType_e { swParamTypeString = 1 }
    public enum swOpenDocOptions_e { swOpenDocOptions_Silent = 1 }
    public enum swEditPartErrors_e { swEditPartSuccessful = 0, swEditPartCompNotSelected = 1, swEditPartCompSuppressed = 2 }
    public enum swExportToDWG_e { swExportToDWG_ExportSheetMetal = 1 }
    public enum swFeatureSuppressionAction_e { swSuppressFeature = 0, swUnSuppressFeature = 1 }
    public enum swFileLoadError_e { swGenericError = 1, swFileNotFoundError = 2, swInvalidFileTypeError = 1024, swFutureVersion = 8192 }
    public enum swActivateDocError_e { swDocNotOpen = 2 }
    public enum swInConfigurationOpts_e { swThisConfiguration = 1, swAllConfiguration = 2, swSpecifyConfiguration = 3 }
    public enum swLineWeights_e { swLW_NORMAL = 1 }
    public enum swModelRebuildStatus_e { swModelRebuildStatus_FullyRebuilt = 0 }
    public enum swRenameDocumentError_e { swRenameDocumentError_None = 0, swRenameDocumentError_NoSelection = 1, swRenameDocumentError_NameExists = 2 }
    public enum swSaveAsOptions_e { swSaveAsOptions_Silent = 1, swSaveAsOptions_Copy = 2, swSaveAsOptions_UpdateInactiveViews = 128 }
    public enum swSaveAsVersion_e { swSaveAsCurrentVersion = 0 }
    public enum swSuppressionError_e { swSuppressionChangeOk = 0, swSuppressionBadState = 1 }
    public enum swUIStates_e { swIsHiddenInFeatureMgr = 1 }
    public enum swUserPreferenceIntegerValue_e { swAutomaticallyPatchViews = 1 }
    public enum swUserPreferenceStringValue_e { swFileLocationsDocumentTemplates = 1, swFileLocationsMaterialDatabases = 2 }
    public enum swViewEntityType_e { swViewEntityType_Edge = 1, swViewEntityType_Vertex = 3 }
}
