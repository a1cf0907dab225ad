// Stand-in for the SOLIDWORKS API interfaces (SolidWorks.Interop.sldworks); not the real library: only what the project calls, implemented in memory by this stand-in.
namespace SolidWorks.Interop.sldworks
{
    public interface ISldWorks
    {
        ModelDoc2 IActiveDoc2 { get; }
        bool CommandInProgress { get; set; }
        string RevisionNumber();
        object GetOpenDocSpec(string fileName);
        /// <summary>
        /// Takes a plain object, while the SOLIDWORKS interop declares this parameter as
        /// DocumentSpecification, so passing the wrong kind of object is not caught at compile time
        /// here.
        /// </summary>
        ModelDoc2 OpenDoc7(object spec);
        ModelDoc2 OpenDoc6(string fileName, int type, int options, string configuration, ref int errors, ref int warnings);
        object NewDocument(string templateName, int paperSize, double width, double height);
        object GetOpenDocumentByName(string name);
        object GetDocuments();
        object ActivateDoc2(string name, bool silent, ref int errors);
        object ActivateDoc(string name);
        void CloseDoc(string name);
        bool CloseAllDocuments(bool includeUnsaved);
        void DocumentVisible(bool visible, int type);
        bool ReplaceReferencedDocument(string referencingDocument, string referencedDocument, string newReference);
        object GetDocumentDependencies2(string document, bool traverse, bool searchflag, bool addReadOnlyInfo);
        string GetUserPreferenceStringValue(int userPreference);
        bool SetUserPreferenceStringValue(int userPreference, string value);
        bool SetUserPreferenceIntegerValue(int userPreference, int value);
        bool RunCommand(int commandId, string newTitle);
        object Frame();
        Frame IFrameObject();
        object GetMathUtility();
        AttributeDef DefineAttribute(string name);
        object GetExportFileData(int fileType);
    }
    /// <summary>
    /// The interop SldWorks also inherits the application event interface, so add-in code cannot
    /// subscribe to application events through this one.
    /// </summary>
    public interface SldWorks : ISldWorks { }

    public interface IFrame { void SetStatusBarText(string text); long GetHWndx64(); }
    public interface Frame : IFrame { }

    public interface IDocumentSpecification
    {
        int DocumentType { get; set; }
        bool Silent { get; set; }
        int Error { get; set; }
    }
    public interface DocumentSpecification : IDocumentSpecification { }

    public interface IModelDoc2
    {
        int GetType();
        string GetPathName();
        string GetTitle();
        ModelDocExtension Extension { get; }
        ConfigurationManager ConfigurationManager { get; }
        FeatureManager FeatureManager { get; }
        SketchManager SketchManager { get; }
        SelectionMgr ISelectionManager { get; }
        object MaterialPropertyValues { get; set; }
        object GetConfigurationNames();
        bool ShowConfiguration2(string configurationName);
        Configuration IGetActiveConfiguration();
        EquationMgr GetEquationMgr();
        object FirstFeature();
        object Parameter(string name);
        Dimension IParameter(string name);
        string GetCustomInfoValue(string configuration, string fieldName);
        bool SaveAs(string newName);
        bool Save3(int options, ref int errors, ref int warnings);
        void Save();
        int SaveSilent();
        bool GetSaveFlag();
        bool ForceRebuild3(bool topOnly);
        bool EditRebuild3();
        void GraphicsRedraw2();
        void ViewZoomtofit2();
        void ViewZoomTo2(double x1, double y1, double z1, double x2, double y2, double z2);
        void ClearSelection();
        void ClearSelection2(bool all);
        bool DeleteSelection(bool confirmFlag);
        void EditDelete();
        bool EditUnsuppress2();
        bool EditUnsuppressDependent2();
        void BlankSketch();
        void UnblankSketch();
        bool SetFeatureManagerWidth(int width);
        object GetLayerManager();
        LayerMgr IGetLayerManager();
        Note IInsertNote(string text);
        object AddHorizontalDimension2(double x, double y, double z);
        object AddVerticalDimension2(double x, double y, double z);
    }
    public interface ModelDoc2 : IModelDoc2 { }

    public interface IPartDoc
    {
        object GetPartBox(bool noUpdate);
        void SetMaterialPropertyName(string database, string name);
        string GetMaterialPropertyName2(string configName, out string database);
        bool ExportToDWG2(string filePath, string modelName, int action, bool exportToSingleFile, object alignment, bool isXDirFlipped, bool isYDirFlipped, int sheetMetalOptions, object views);
    }
    public interface PartDoc : IPartDoc { }

    public interface IAssemblyDoc
    {
        object GetComponents(bool toplevelOnly);
        Component2 GetEditTargetComponent();
        object GetEditTarget();
        ModelDoc2 IGetEditTarget2();
        void EditAssembly();
        int EditPart2(bool silent, bool allowReadOnly, ref int information);
        bool EditRebuild();
        bool DeleteSelections(int options);
        Component2 AddComponent4(string compName, string configName, double x, double y, double z);
    }
    public interface AssemblyDoc : IAssemblyDoc { }

    public interface IDrawingDoc
    {
        object GetSheetNames();
        Sheet get_Sheet(string name);
        SheetIndexer Sheet { get; }
        object GetCurrentSheet();
        Sheet IGetCurrentSheet();
        object GetViews();
        bool GetEditSheet();
        void EditSheet();
        bool ActivateView(string viewName);
        View CreateDrawViewFromModelView3(string modelName, string viewName, double locX, double locY, double locZ);
        View CreateUnfoldedViewAt3(double x, double y, double z, bool notAligned);
    }
    public interface DrawingDoc : IDrawingDoc { }

    public interface IModelDocExtension
    {
        CustomPropertyManager get_CustomPropertyManager(string configName);
        CustomPropertyManagerIndexer CustomPropertyManager { get; }
        int RenameDocument(string newName);
        int NeedsRebuild2 { get; }
        bool Rebuild(int options);
        bool EditRebuildAll();
        bool SelectByID2(string name, string type, double x, double y, double z, bool append, int mark, object callout, int selectOption);
        bool AlignDimensions(int alignType, double offset);
        Feature GetLastFeatureAdded();
        bool SaveAs(string name, int version, int options, object exportData, ref int errors, ref int warnings);
    }
    public interface ModelDocExtension : IModelDocExtension { }

    public interface ICustomPropertyManager
    {
        int Add3(string fieldName, int fieldType, string fieldValue, int overwriteExisting);
        bool Get4(string fieldName, bool useCached, out string valOut, out string resolvedValOut);
        void Get2(string fieldName, out string valOut, out string resolvedValOut);
    }
    public interface CustomPropertyManager : ICustomPropertyManager { }

    public interface IConfigurationManager { Configuration ActiveConfiguration { get; } }
    public interface ConfigurationManager : IConfigurationManager { }
    public interface IConfiguration
    {
        string Name { get; set; }
        object GetRootComponent();
    }
    public interface Configuration : IConfiguration { }

    public interface IEquationMgr
    {
        int GetCount();
        string get_Equation(int index);
        void set_Equation(int index, string value);
        double get_Value(int index);
        bool get_GlobalVariable(int index);
        int Status { get; }
        bool AutomaticRebuild { get; set; }
        int Add2(int index, string equation, bool solve);
        int Delete(int index);
        int EvaluateAll();
        double GetValue(string name);
    }
    public interface EquationMgr : IEquationMgr { }

    public interface IFeatureManager
    {
        object GetSheetMetalFolder();
        object GetFlatPatternFolder();
        bool EnableFeatureTree { get; set; }
        bool EnableFeatureTreeWindow { get; set; }
        void UpdateFeatureTree();
    }
    public interface FeatureManager : IFeatureManager { }

    public interface IFeature
    {
        string Name { get; set; }
        string GetTypeName2();
        bool IsSuppressed();
        object IsSuppressed2(int config_opt, object config_names);
        bool SetSuppression2(int suppressState, int config_opt, object config_names);
        object GetDefinition();
        bool ModifyDefinition(object data, object topDoc, object component);
        object GetSpecificFeature2();
        bool Select2(bool append, int mark);
        bool GetUIState(int stateType);
        CustomPropertyManager CustomPropertyManager { get; }
        object GetNextFeature();
        object GetFirstSubFeature();
        object GetNextSubFeature();
    }
    public interface Feature : IFeature { }

    public interface ISheetMetalFolder { Feature GetFeature(); }
    public interface SheetMetalFolder : ISheetMetalFolder { }
    public interface IFlatPatternFolder { }
    public interface FlatPatternFolder : IFlatPatternFolder { }
    public interface IBodyFolder { bool UpdateCutList(); }
    public interface BodyFolder : IBodyFolder { }

    public interface ICustomBendAllowance
    {
        int Type { get; set; }
        double BendDeduction { get; set; }
        double BendAllowance { get; set; }
        double KFactor { get; set; }
    }
    public interface CustomBendAllowance : ICustomBendAllowance { }

    public interface IBendFeatureDataCommon
    {
        CustomBendAllowance GetCustomBendAllowance();
        bool SetCustomBendAllowance(object bendAllowance);
        bool AccessSelections(object topDoc, object component);
        void ReleaseSelectionAccess();
        double BendRadius { get; set; }
        bool UseDefaultBendAllowance { get; set; }
        bool UseDefaultBendRadius { get; set; }
    }
    public interface ISheetMetalFeatureData : IBendFeatureDataCommon
    {
        double Thickness { get; set; }
        bool UseAutoRelief { get; set; }
        int AutoReliefType { get; set; }
        double ReliefRatio { get; set; }
        bool GetOverrideDefaultParameter2(int type, out bool overrideValue);
        int SetOverrideDefaultParameter2(int type, bool overrideValue);
    }
    public interface SheetMetalFeatureData : ISheetMetalFeatureData { }
    public interface IOneBendFeatureData : IBendFeatureDataCommon
    {
        double BendAngle { get; set; }
        bool UseAutoRelief { get; set; }
        int AutoReliefType { get; set; }
        double ReliefRatio { get; set; }
    }
    public interface OneBendFeatureData : IOneBendFeatureData { }
    public interface IEdgeFlangeFeatureData : IBendFeatureDataCommon { double BendAngle { get; set; } bool UsePositionTrimSideBends { get; set; } }
    public interface EdgeFlangeFeatureData : IEdgeFlangeFeatureData { }
    public interface IMiterFlangeFeatureData : IBendFeatureDataCommon { bool UsePositionTrimSideBends { get; set; } }
    public interface MiterFlangeFeatureData : IMiterFlangeFeatureData { }
    public interface IHemFeatureData : IBendFeatureDataCommon { }
    public interface HemFeatureData : IHemFeatureData { }
    public interface ISketchedBendFeatureData : IBendFeatureDataCommon { double BendAngle { get; set; } }
    public interface SketchedBendFeatureData : ISketchedBendFeatureData { }
    public interface IJogFeatureData : IBendFeatureDataCommon { double JogAngle { get; set; } }
    public interface JogFeatureData : IJogFeatureData { }

    public interface IDimension
    {
        double Value { get; set; }
    }
    public interface Dimension : IDimension { }

    public interface IComponent2
    {
        string GetPathName();
        bool IsVirtual { get; }
        ModelDoc2 IGetModelDoc();
        bool Select2(bool append, int mark);
        int GetSuppression();
        int GetSuppression2();
        int SetSuppression2(int state);
        bool IsSuppressed();
        string ReferencedConfiguration { get; set; }
        MathTransform Transform2 { get; set; }
        object GetBox(bool includeRefGeometry, bool tightFit);
    }
    public interface Component2 : IComponent2 { }

    public interface ISelectionMgr
    {
        int GetSelectedObjectCount();
        object GetSelectedObject6(int index, int mark);
    }
    public interface SelectionMgr : ISelectionMgr { }

    public interface ILayerMgr
    {
        object GetLayer(string name);
        int AddLayer(string name, string desc, int color, int style, int width);
        bool SetCurrentLayer(string name);
    }
    public interface LayerMgr : ILayerMgr { }
    public interface ILayer { }
    public interface Layer : ILayer { }

    public interface ISketchManager
    {
        void InsertSketch(bool updateEditRebuild);
        Sketch ActiveSketch { get; }
        SketchSegment CreateLine(double xs, double ys, double zs, double xe, double ye, double ze);
    }
    public interface SketchManager : ISketchManager { }
    public interface ISketch
    {
        bool IsShared();
        SketchRelationManager RelationManager { get; }
    }
    public interface Sketch : ISketch { }
    public interface ISketchRelationManager { bool DeleteAllRelations(); }
    public interface SketchRelationManager : ISketchRelationManager { }
    public interface ISketchSegment { string Layer { get; set; } int GetType(); }
    public interface SketchSegment : ISketchSegment { }
    public interface ISketchLine : ISketchSegment
    {
        SketchPoint IGetStartPoint2();
        SketchPoint IGetEndPoint2();
        int GetBendLineDirection();
    }
    public interface SketchLine : ISketchLine, SketchSegment { }
    public interface ISketchPoint { double X { get; set; } double Y { get; set; } double Z { get; set; } }
    public interface SketchPoint : ISketchPoint { }

    public interface ISheet
    {
        object GetViews();
        object GetProperties2();
        int SetProperties(int paperSz, int templ, double scale1, double scale2, bool firstAngle, double width, double height);
        bool SetScale(double scale1, double scale2, bool firstAngle, bool linkProjectionType);
        string GetTemplateName();
        void SetTemplateName(string name);
        int ReloadTemplate(bool keepModifications);
        bool SaveFormat(string fileName);
    }
    public interface Sheet : ISheet { }

    public interface IView
    {
        string Name { get; set; }
        string GetName2();
        bool SetName2(string name);
        string GetOrientationName();
        ModelDoc2 ReferencedDocument { get; }
        string ReferencedConfiguration { get; set; }
        bool ShowSheetMetalBendNotes { get; set; }
        object GetAnnotations();
        object GetDisplayDimensions();
        DrawingComponent RootDrawingComponent { get; }
        object GetBendLines();
        object GetVisibleComponents();
        object GetVisibleEntities2(object component, int entityType);
        MathTransform ModelToViewTransform { get; }
        bool SelectEntity(object entity, bool append);
        int UseSheetScale { get; set; }
        bool SetDisplayMode(int displayMode);
        object ScaleRatio { get; set; }
        object Position { get; set; }
        bool AlignWithView(int alignment, object alignWithView);
        object GetViewXform();
        object GetOutline();
    }
    public interface View : IView { }

    public interface IDrawingComponent { string Name { get; } Component2 Component { get; } }
    public interface DrawingComponent : IDrawingComponent { }

    public interface IAnnotation
    {
        int GetType();
        object IGetSpecificAnnotation();
        bool Select3(bool appendFlag, object data);
        bool Select(bool appendFlag);
        bool IsDangling();
        string Layer { get; set; }
        int GetLeaderStyle();
        int GetLeaderSide();
        int GetSmartArrowHeadStyle();
        bool GetLeaderPerpendicular();
        bool GetLeaderAllAround();
        bool GetDashedLeader();
        bool SetLeader3(int leaderStyle, int leaderSide, int smartArrowHeadStyle, bool perpendicular, bool allAround, bool dashed);
    }
    public interface Annotation : IAnnotation { }

    public interface INote
    {
        string GetText();
        bool IsBendLineNote { get; }
        object GetTextPoint2();
        bool SetTextPoint(double x, double y, double z);
        int GetTextJustification();
        int SetTextJustification(int justification);
        int GetTextVerticalJustification();
        bool SetTextVerticalJustification(int justification);
        TextFormat IGetTextFormat();
        bool ISetTextFormat(int textFormatType, TextFormat textFormat);
        double Angle { get; set; }
        Annotation IGetAnnotation();
    }
    public interface Note : INote { }
    public interface ITextFormat { double CharHeight { get; set; } }
    public interface TextFormat : ITextFormat { }

    public interface IDisplayDimension
    {
        string GetNameForSelection();
        object GetAnnotation();
    }
    public interface DisplayDimension : IDisplayDimension { }

    public interface IMathUtility
    {
        object CreatePoint(object arrayDataIn);
    }
    public interface MathUtility : IMathUtility { }
    public interface IMathPoint
    {
        object ArrayData { get; set; }
        object MultiplyTransform(object transform);
        MathPoint IMultiplyTransform(MathTransform transform);
    }
    public interface MathPoint : IMathPoint { }
    public interface IMathTransform
    {
        object Multiply(object transform);
    }
    public interface MathTransform : IMathTransform { }

    public interface IEntity { object GetComponent(); }
    public interface Entity : IEntity { }
    public interface IVertex { object GetPoint(); }
    public interface Vertex : IVertex { }
    public interface IEdge { object GetVertices(); }
    public interface Edge : IEdge { }

    public interface IExportPdfData { bool SetSheets(int which, object sheets); }
    public interface ExportPdfData : IExportPdfData { }

    public interface IAttributeDef
    {
        bool AddParameter(string nameIn, int type, double defaultValue, int options);
        bool Register();
        Attribute CreateInstance5(object ownerDoc, object ownerObj, string nameIn, int options, int configurationOption);
    }
    public interface AttributeDef : IAttributeDef { }
    public interface IAttribute
    {
        string GetName();
        object GetParameter(string nameIn);
    }
    public interface Attribute : IAttribute { }
    public interface IParameter
    {
        string GetStringValue();
        bool SetStringValue2(string stringValue, int configurationOption, string configurationName);
    }
    public interface Parameter : IParameter { }
}
