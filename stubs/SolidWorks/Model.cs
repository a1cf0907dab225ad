// Stand-in for SOLIDWORKS documents (ModelDoc2, PartDoc, AssemblyDoc and their managers); not the real API: plain in-memory state saved as JSON.
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolidWorks.Interop.sldworks
{
    public class PropEntry { public string Name; public int Type; public string Value; }

    public class DocData
    {
        public int Type;
        public List<string> Configs = new List<string> { "默认" };
        public string Active = "默认";
        public Dictionary<string, List<PropEntry>> Props = new Dictionary<string, List<PropEntry>>();
        public List<SwFeature> Features = new List<SwFeature>();
        public Dictionary<string, double> Dims = new Dictionary<string, double>();
        public List<string> Equations = new List<string>();
        public Dictionary<string, double> Globals = new Dictionary<string, double>();
        public double[] Box;
        public double[] Flat;
        public string Material, MaterialDb;
        public double[] Colour;
        public List<CompData> Comps = new List<CompData>();
        public List<SwSheet> Sheets = new List<SwSheet>();
        public List<SwLayer> Layers = new List<SwLayer>();
    }

    public abstract class SwModel : ModelDoc2, ModelDocExtension, ConfigurationManager, FeatureManager, SelectionMgr, EquationMgr, LayerMgr, SketchManager
    {
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        public DocData Data { get; set; } = new DocData();
        public SldWorksApp App { get; internal set; }
        public string Path { get; internal set; }
        public bool Dirty { get; internal set; }
        public bool Visible { get; internal set; } = true;
        public List<object> Selection { get; } = new List<object>();
        internal string NewTitle;
        internal abstract string DefaultTitle { get; }
        internal SwFeature LastAdded;
        SwSketch _activeSketch;
        string _currentLayer;

        protected SwModel(int type)
        {
            Data.Type = type;
            foreach (var n in new[] { "前视基准面", "上视基准面", "右视基准面" }) AddFeature(n, "RefPlane");
            AddFeature("原点", "OriginProfileFeature");
        }

        public static SwModel Load(string path)
        {
            DocData data;
            try { data = JsonSerializer.Deserialize<DocData>(File.ReadAllText(path), Json); }
            catch (JsonException) when (path.EndsWith("dot", StringComparison.OrdinalIgnoreCase)) { data = null; }
            var type = data?.Type ?? SldWorksApp.TypeOf(path);
            SwModel doc = type == 1 ? new SwPartModel() : type == 2 ? new SwAssemblyModel() : type == 3 ? (SwModel)new SwDrawingModel() : throw new InvalidDataException(path);
            if (data != null) doc.Data = data;
            // 组件的保存路径不存在时，如 SOLIDWORKS 一样取装配体所在文件夹中的同名文件
            foreach (var c in doc.Data.Comps.Where(c => !File.Exists(c.Path)))
            {
                var beside = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)), System.IO.Path.GetFileName(c.Path ?? ""));
                if (File.Exists(beside)) c.Path = beside;
            }
            return doc;
        }

        internal virtual void Link()
        {
            void L(IEnumerable<SwFeature> fs, SwFeature owner) { foreach (var f in fs) { f.Doc = this; f.Owner = owner; L(f.Subs, f); } }
            L(Data.Features, null);
        }

        internal void WriteFile(string path) => File.WriteAllText(path, JsonSerializer.Serialize(Data, Json));
        internal virtual IEnumerable<string> References() => Enumerable.Empty<string>();
        internal virtual bool ReplaceReference(string from, string to) => false;
        internal void Touch() => Dirty = true;

        public SwFeature AddFeature(string name, string type, SwFeatureData data = null, SwFeature parent = null)
        {
            var f = new SwFeature { Name = name, Type = type, Data = data, Doc = this, Owner = parent };
            (parent?.Subs ?? Data.Features).Add(f);
            LastAdded = f;
            Touch();
            return f;
        }

        public IEnumerable<SwFeature> AllFeatures()
        {
            IEnumerable<SwFeature> W(IEnumerable<SwFeature> fs) { foreach (var f in fs) { yield return f; foreach (var s in W(f.Subs)) yield return s; } }
            return W(Data.Features);
        }

        public SwFeature FindFeature(string name) => AllFeatures().FirstOrDefault(f => f.Name == name);

        public List<PropEntry> PropsOf(string config)
        {
            config = config ?? "";
            if (!Data.Props.TryGetValue(config, out var list)) Data.Props[config] = list = new List<PropEntry>();
            return list;
        }

        public string GetProperty(string name, string config = "") => PropsOf(config).FirstOrDefault(p => p.Name == name)?.Value;

        internal virtual string Resolve(string value)
        {
            if (value == null || value.Length < 3 || value[0] != '"' || value[value.Length - 1] != '"') return value;
            var name = value.Substring(1, value.Length - 2);
            var v = DimensionValue(name);
            return v.HasValue ? v.Value.ToString("0.##", CultureInfo.InvariantCulture) : value;
        }

        internal virtual double? DimensionValue(string name)
        {
            if (Data.Dims.TryGetValue(name, out var v)) return v;
            var parts = name.Split('@');
            if (parts.Length == 3 && Data.Dims.TryGetValue(parts[0] + "@" + parts[1], out v)) return v;
            if (Data.Globals.TryGetValue(name, out v)) return v;
            return null;
        }

        // IModelDoc2
        public new int GetType() => Data.Type;
        public string GetPathName() => Path ?? "";
        public string GetTitle() => Path != null ? System.IO.Path.GetFileName(Path) : NewTitle;
        public ModelDocExtension Extension => this;
        public ConfigurationManager ConfigurationManager => this;
        public FeatureManager FeatureManager => this;
        public SketchManager SketchManager => this;
        public SelectionMgr ISelectionManager => this;
        public object MaterialPropertyValues { get => Data.Colour?.ToArray(); set { Data.Colour = (double[])value; Touch(); } }
        public object GetConfigurationNames() => Data.Configs.ToArray();
        public bool ShowConfiguration2(string configurationName)
        {
            if (!Data.Configs.Contains(configurationName)) return false;
            Data.Active = configurationName;
            return true;
        }
        public Configuration IGetActiveConfiguration() => new SwConfiguration(this, Data.Active);
        public EquationMgr GetEquationMgr() => this;
        public object FirstFeature() => Data.Features.FirstOrDefault();
        public object Parameter(string name) => DimensionValue(name) != null && !Data.Globals.ContainsKey(name) ? new SwDimension(this, name) : null;
        public Dimension IParameter(string name) => (Dimension)Parameter(name);
        public string GetCustomInfoValue(string configuration, string fieldName) => Resolve(GetProperty(fieldName, configuration)) ?? "";
        public bool SaveAs(string newName) { int e = 0, w = 0; return SaveAs(newName, 0, 0, null, ref e, ref w); }
        public bool Save3(int options, ref int errors, ref int warnings)
        {
            if (Path == null) { errors = 1; return false; }
            Rebuild();
            WriteFile(Path);
            Dirty = false;
            errors = 0;
            foreach (var d in Referenced().Where(d => d.Dirty && d.Path != null)) d.Save3(options, ref errors, ref warnings);
            return true;
        }
        internal IEnumerable<SwModel> Referenced() => References().Select(r => App?.Find(r)).Where(d => d != null).Distinct();
        public void Save() { int e = 0, w = 0; Save3(0, ref e, ref w); }
        public int SaveSilent() { int e = 0, w = 0; Save3(1, ref e, ref w); return e; }
        public bool GetSaveFlag() => Dirty;
        /// <summary>
        /// The topOnly argument is ignored, so this always runs the full Rebuild(). In SOLIDWORKS,
        /// passing true limits the rebuild to the top-level assembly. Here an assembly still
        /// rebuilds every component document.
        /// </summary>
        public bool ForceRebuild3(bool topOnly) => Rebuild();
        public bool EditRebuild3() => Rebuild();
        public virtual bool Rebuild() { EvaluateAll(); NeedsRebuild = false; return true; }
        internal bool NeedsRebuild;
        /// <summary>
        /// These three view calls have empty bodies here and do nothing. In SOLIDWORKS they redraw
        /// the graphics window or change its zoom.
        /// </summary>
        public void GraphicsRedraw2() { }
        public void ViewZoomtofit2() { }
        public void ViewZoomTo2(double x1, double y1, double z1, double x2, double y2, double z2) { }
        public void ClearSelection() => Selection.Clear();
        public void ClearSelection2(bool all) => Selection.Clear();
        public bool DeleteSelection(bool confirmFlag)
        {
            if (Selection.Count == 0) return false;
            foreach (var o in Selection.ToArray()) Delete(o);
            Selection.Clear();
            Touch();
            return true;
        }
        protected virtual void Delete(object o)
        {
            if (o is SwFeature f) (f.Owner?.Subs ?? Data.Features).Remove(f);
        }
        public void EditDelete() => DeleteSelection(false);
        public bool EditUnsuppress2() => UnsuppressSelected();
        public bool EditUnsuppressDependent2() => UnsuppressSelected();
        bool UnsuppressSelected()
        {
            var fs = Selection.OfType<SwFeature>().ToArray();
            foreach (var f in fs) f.SetSuppression2((int)swFeatureSuppressionAction_e.swUnSuppressFeature, (int)swInConfigurationOpts_e.swThisConfiguration, null);
            return fs.Length > 0;
        }
        /// <summary>
        /// Both sketch-visibility calls do nothing in this base class. In SOLIDWORKS they hide or
        /// show the selected sketch.
        /// </summary>
        public virtual void BlankSketch() { }
        public virtual void UnblankSketch() { }
        /// <summary>
        /// Returns true without storing the width. In SOLIDWORKS this call resizes the
        /// FeatureManager design tree pane.
        /// </summary>
        public bool SetFeatureManagerWidth(int width) => true;
        public object GetLayerManager() => this;
        public LayerMgr IGetLayerManager() => this;
        /// <summary>
        /// In this base class, inserting a note or a horizontal or vertical dimension returns null
        /// and adds nothing. In SOLIDWORKS these calls create the annotation at the given location.
        /// </summary>
        public virtual Note IInsertNote(string text) => null;
        public virtual object AddHorizontalDimension2(double x, double y, double z) => null;
        public virtual object AddVerticalDimension2(double x, double y, double z) => null;

        // IModelDocExtension
        public CustomPropertyManager get_CustomPropertyManager(string configName) => new SwPropertyManager(this, PropsOf(configName), Resolve);
        CustomPropertyManagerIndexer IModelDocExtension.CustomPropertyManager => new CustomPropertyManagerIndexer(get_CustomPropertyManager);
        public int RenameDocument(string newName)
        {
            if (Path == null) return (int)swRenameDocumentError_e.swRenameDocumentError_NoSelection;
            var target = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), newName + System.IO.Path.GetExtension(Path));
            if (File.Exists(target)) return (int)swRenameDocumentError_e.swRenameDocumentError_NameExists;
            Path = target;
            WriteFile(Path);
            return 0;
        }
        public int NeedsRebuild2 => NeedsRebuild ? 1 : 0;
        public bool Rebuild(int options) => Rebuild();
        public bool EditRebuildAll() => Rebuild();
        /// <summary>
        /// Only the feature name is matched here; the type, point, mark, callout and selectOption
        /// arguments are ignored. SOLIDWORKS uses the type string, and the point when no name is
        /// given, to find the entity, and it records the mark on the selection.
        /// </summary>
        public virtual bool SelectByID2(string name, string type, double x, double y, double z, bool append, int mark, object callout, int selectOption)
        {
            var f = FindFeature(name);
            if (f == null) return false;
            return Select(f, append);
        }
        internal bool Select(object o, bool append)
        {
            if (!append) Selection.Clear();
            if (!Selection.Contains(o)) Selection.Add(o);
            return true;
        }
        public bool AlignDimensions(int alignType, double offset)
        {
            var dims = Selection.OfType<SwDisplayDim>().ToArray();
            for (var i = 0; i < dims.Length; i++) dims[i].Offset = (i + 1) * offset;
            if (dims.Length > 0) Touch();
            return dims.Length > 0;
        }
        public Feature GetLastFeatureAdded() => LastAdded;
        public bool SaveAs(string name, int version, int options, object exportData, ref int errors, ref int warnings)
        {
            errors = 0;
            try
            {
                var full = System.IO.Path.GetFullPath(name);
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
                if (SldWorksApp.TypeOf(full) == Data.Type)
                {
                    Rebuild();
                    WriteFile(full);
                    if ((options & (int)swSaveAsOptions_e.swSaveAsOptions_Copy) == 0) { Path = full; NewTitle = null; Dirty = false; }
                }
                else Exporter.Export(this, full, exportData);
                return true;
            }
            catch (Exception) { errors = 1; return false; }
        }

        // IConfigurationManager
        Configuration IConfigurationManager.ActiveConfiguration => IGetActiveConfiguration();

        // IFeatureManager
        public object GetSheetMetalFolder() => AllFeatures().FirstOrDefault(f => f.Type == "TemplateSheetMetal") is SwFeature f ? new SwFolder(f) : null;
        public object GetFlatPatternFolder() => AllFeatures().FirstOrDefault(f => f.Type == "TemplateFlatPattern") is SwFeature f ? new SwFolder(f) : null;
        public bool EnableFeatureTree { get; set; } = true;
        public bool EnableFeatureTreeWindow { get; set; } = true;
        /// <summary>
        /// Has an empty body here. In SOLIDWORKS it refreshes the FeatureManager design tree.
        /// </summary>
        public void UpdateFeatureTree() { }

        // ISelectionMgr
        public int GetSelectedObjectCount() => Selection.Count;
        /// <summary>
        /// The mark argument is ignored, and the index runs from 1 over the whole selection list.
        /// SOLIDWORKS can filter the selected objects by mark.
        /// </summary>
        public object GetSelectedObject6(int index, int mark) => index >= 1 && index <= Selection.Count ? Selection[index - 1] : null;

        // IEquationMgr
        int _status;
        public int GetCount() => Data.Equations.Count;
        public string get_Equation(int index) => index >= 0 && index < Data.Equations.Count ? Data.Equations[index] : null;
        public void set_Equation(int index, string value)
        {
            if (index < 0 || index >= Data.Equations.Count) return;
            if (Equations.Parse(value, out _, out _)) { Data.Equations[index] = value; NeedsRebuild = true; Touch(); if (AutomaticRebuild) EvaluateAll(); }
        }
        public double get_Value(int index)
        {
            var v = index >= 0 && index < Data.Equations.Count ? Equations.Evaluate(this, Data.Equations[index]) : null;
            _status = v.HasValue ? 0 : -1;
            return v ?? 0;
        }
        public bool get_GlobalVariable(int index) => Equations.Parse(get_Equation(index) ?? "", out var lhs, out _) && !lhs.Contains("@");
        public int Status => _status;
        public bool AutomaticRebuild { get; set; } = true;
        public int Add2(int index, string equation, bool solve)
        {
            if (!Equations.Parse(equation, out _, out _)) return -1;
            if (index < 0 || index > Data.Equations.Count) index = Data.Equations.Count;
            Data.Equations.Insert(index, equation);
            NeedsRebuild = true;
            Touch();
            if (solve) EvaluateAll();
            return index;
        }
        public int Delete(int index)
        {
            if (index < 0 || index >= Data.Equations.Count) return -1;
            Data.Equations.RemoveAt(index);
            Touch();
            return 0;
        }
        public int EvaluateAll()
        {
            var failed = 0;
            foreach (var eq in Data.Equations)
            {
                var v = Equations.Evaluate(this, eq);
                if (v == null) { failed++; continue; }
                Equations.Parse(eq, out var lhs, out _);
                if (lhs.Contains("@")) Data.Dims[lhs] = v.Value; else Data.Globals[lhs] = v.Value;
            }
            _status = failed == 0 ? 0 : -1;
            return failed == 0 ? 1 : 0;
        }

        public double GetValue(string name) => Data.Globals.TryGetValue(name.Trim('"'), out var v) || Data.Dims.TryGetValue(name.Trim('"'), out v) ? v : double.NaN;

        // ILayerMgr
        public object GetLayer(string name) => Data.Layers.FirstOrDefault(l => l.Name == name);
        public int AddLayer(string name, string desc, int color, int style, int width)
        {
            if (GetLayer(name) != null) return 0;
            Data.Layers.Add(new SwLayer { Name = name, Description = desc, Color = color, Style = style, Width = width });
            Touch();
            return 1;
        }
        public bool SetCurrentLayer(string name) { if (GetLayer(name) == null) return false; _currentLayer = name; return true; }

        // ISketchManager
        public void InsertSketch(bool updateEditRebuild)
        {
            if (_activeSketch == null)
            {
                if (!(Selection.FirstOrDefault() is SwFeature plane) || plane.Type != "RefPlane") return;
                _activeSketch = new SwSketch { Plane = plane.Name };
                return;
            }
            var n = 1;
            while (FindFeature("草图" + n) != null) n++;
            var f = AddFeature("草图" + n, "ProfileFeature");
            f.Sketch = _activeSketch;
            _activeSketch.Feature = f;
            _activeSketch = null;
        }
        public Sketch ActiveSketch => _activeSketch;
        public SketchSegment CreateLine(double xs, double ys, double zs, double xe, double ye, double ze)
        {
            if (_activeSketch == null) return null;
            var line = new SwSketchLine { Start = new SwSketchPoint { X = xs, Y = ys, Z = zs }, End = new SwSketchPoint { X = xe, Y = ye, Z = ze }, Layer = _currentLayer };
            _activeSketch.Lines.Add(line);
            return line;
        }
    }

    public class SwPartModel : SwModel, PartDoc
    {
        public SwPartModel() : base(1) { }
        internal override string DefaultTitle => "零件";
        public object GetPartBox(bool noUpdate) => Data.Box?.ToArray();
        public void SetMaterialPropertyName(string database, string name) { Data.MaterialDb = database; Data.Material = name; Touch(); }
        public string GetMaterialPropertyName2(string configName, out string database) { database = Data.MaterialDb ?? ""; return Data.Material ?? ""; }
        /// <summary>
        /// All arguments except filePath are ignored, so it always writes the flat pattern. It
        /// returns false only when no flat size has been set. In SOLIDWORKS the action argument
        /// chooses what is exported, such as a sheet-metal flat pattern or selected faces.
        /// </summary>
        public bool ExportToDWG2(string filePath, string modelName, int action, bool exportToSingleFile, object alignment, bool isXDirFlipped, bool isYDirFlipped, int sheetMetalOptions, object views)
        {
            if (Data.Flat == null) return false;
            Exporter.WriteFlatDwg(this, filePath);
            return true;
        }

        public SwFeature MakeSheetMetal(double thickness, double length, double width, double bendRadius = 0.0002)
        {
            AddFeature("钣金", "SheetMetal", new SwSheetMetalData { Thickness = thickness, BendRadius = bendRadius });
            AddFeature("基体-法兰1", "SMBaseFlange");
            var folder = AddFeature("平板型式", "TemplateFlatPattern");
            var flat = AddFeature("平板型式1", "FlatPattern", null, folder);
            var body = AddFeature("实体", "SolidBodyFolder");
            AddFeature("切割清单项目1", "CutListFolder", null, body);
            Data.Configs = new List<string> { "默认", "默认SM-FLAT-PATTERN" };
            flat.SuppressedIn.Add("默认");
            Data.Flat = new[] { length, width };
            Data.Box = Data.Box ?? new[] { 0, 0, 0, length, width, thickness };
            return FindFeature("钣金");
        }

        internal IEnumerable<SwFeature> Bends() => AllFeatures().Where(f => f.Data is SwBendData && !(f.Data is SwSheetMetalData) && !f.IsSuppressed());

        internal SwSheetMetalData SheetMetal => AllFeatures().Select(f => f.Data).OfType<SwSheetMetalData>().FirstOrDefault();

        public double[] FlatSize()
        {
            if (Data.Flat == null) return null;
            var sm = SheetMetal;
            var t = sm?.Thickness ?? 0;
            var length = Data.Flat[0];
            foreach (var b in Bends()) length -= ((SwBendData)b.Data).Deduction(t, sm);
            return new[] { length, Data.Flat[1], t };
        }
    }

    public class SwAssemblyModel : SwModel, AssemblyDoc
    {
        public SwAssemblyModel() : base(2) { }
        internal override string DefaultTitle => "装配体";
        internal SwComponent EditTarget;
        readonly Dictionary<CompData, SwComponent> _comps = new Dictionary<CompData, SwComponent>();

        internal SwComponent Wrap(CompData c, SwAssemblyModel top, SwComponent parent)
        {
            if (top != this || parent != null) return new SwComponent(c, top, parent);
            if (!_comps.TryGetValue(c, out var w)) _comps[c] = w = new SwComponent(c, this, null);
            return w;
        }

        public IEnumerable<SwComponent> Components(bool topOnly)
        {
            IEnumerable<SwComponent> W(IEnumerable<SwComponent> cs) { foreach (var c in cs) { yield return c; if (!topOnly) foreach (var s in W(c.Children())) yield return s; } }
            return W(Data.Comps.Select(c => Wrap(c, this, null)).ToArray());
        }

        internal override IEnumerable<string> References() => Data.Comps.Select(c => c.Path).Distinct(StringComparer.OrdinalIgnoreCase);
        internal override bool ReplaceReference(string from, string to)
        {
            var hit = Data.Comps.Where(c => string.Equals(c.Path, from, StringComparison.OrdinalIgnoreCase)).ToArray();
            foreach (var c in hit) c.Path = to;
            return hit.Length > 0;
        }

        public object GetComponents(bool toplevelOnly) { var cs = Components(toplevelOnly).Cast<object>().ToArray(); return cs.Length == 0 ? null : cs; }
        public Component2 GetEditTargetComponent() => EditTarget;
        public object GetEditTarget() => IGetEditTarget2();
        public ModelDoc2 IGetEditTarget2() => EditTarget != null ? EditTarget.IGetModelDoc() : this;
        public void EditAssembly() => EditTarget = null;
        public int EditPart2(bool silent, bool allowReadOnly, ref int information)
        {
            var comp = Selection.OfType<SwComponent>().FirstOrDefault();
            information = comp == null ? (int)swEditPartErrors_e.swEditPartCompNotSelected
                : comp.IGetModelDoc() == null ? (int)swEditPartErrors_e.swEditPartCompSuppressed : 0;
            if (information == 0) EditTarget = comp;
            return information;
        }
        public bool EditRebuild() => Rebuild();
        public override bool Rebuild()
        {
            base.Rebuild();
            foreach (var c in Components(false)) (c.IGetModelDoc() as SwModel)?.Rebuild();
            return true;
        }
        public bool DeleteSelections(int options) => DeleteSelection(false);
        protected override void Delete(object o)
        {
            if (o is SwComponent c) (c.Parent?.Doc?.Data.Comps ?? Data.Comps).Remove(c.Data);
            else base.Delete(o);
        }
        public override bool SelectByID2(string name, string type, double x, double y, double z, bool append, int mark, object callout, int selectOption)
        {
            var comp = type == "COMPONENT" ? Components(false).FirstOrDefault(c => c.Name2 == name.Split('@')[0]) : null;
            return comp != null ? Select(comp, append) : base.SelectByID2(name, type, x, y, z, append, mark, callout, selectOption);
        }
        public Component2 AddComponent4(string compName, string configName, double x, double y, double z)
        {
            var doc = App?.Find(compName) ?? App?.Open(compName, false);
            if (doc == null || doc.Path == null) return null;
            var stem = System.IO.Path.GetFileNameWithoutExtension(doc.Path);
            var n = 1;
            while (Data.Comps.Any(c => c.Name == stem + "-" + n)) n++;
            var data = new CompData { Name = stem + "-" + n, Path = doc.Path, Config = string.IsNullOrEmpty(configName) ? doc.Data.Active : configName, Offset = new[] { x, y, z } };
            Data.Comps.Add(data);
            Touch();
            return Wrap(data, this, null);
        }

        public double[] BoxOf()
        {
            var boxes = Components(true).Where(c => !c.IsSuppressed()).Select(c => c.GetBox(false, false) as double[]).Where(b => b != null).ToArray();
            if (boxes.Length == 0) return Data.Box;
            return new[] { boxes.Min(b => b[0]), boxes.Min(b => b[1]), boxes.Min(b => b[2]), boxes.Max(b => b[3]), boxes.Max(b => b[4]), boxes.Max(b => b[5]) };
        }
    }

    public class CustomPropertyManagerIndexer
    {
        readonly Func<string, CustomPropertyManager> _get;
        public CustomPropertyManagerIndexer(Func<string, CustomPropertyManager> get) => _get = get;
        public CustomPropertyManager this[string config] => _get(config);
    }

    public class SwPropertyManager : CustomPropertyManager
    {
        readonly SwModel _doc;
        readonly List<PropEntry> _list;
        readonly Func<string, string> _resolve;
        public SwPropertyManager(SwModel doc, List<PropEntry> list, Func<string, string> resolve) { _doc = doc; _list = list; _resolve = resolve ?? (s => s); }
        PropEntry Find(string n) => _list.FirstOrDefault(p => p.Name == n);
        public int Add3(string fieldName, int fieldType, string fieldValue, int overwriteExisting)
        {
            var p = Find(fieldName);
            if (p != null && overwriteExisting == (int)swCustomPropertyAddOption_e.swCustomPropertyOnlyIfNew) return (int)swCustomInfoAddResult_e.swCustomInfoAdd_NotAdded;
            if (p != null && overwriteExisting == (int)swCustomPropertyAddOption_e.swCustomPropertyDeleteAndAdd) { _list.Remove(p); p = null; }
            if (p == null) _list.Add(p = new PropEntry { Name = fieldName });
            p.Type = fieldType;
            p.Value = fieldValue ?? "";
            _doc?.Touch();
            return 0;
        }
        public bool Get4(string fieldName, bool useCached, out string valOut, out string resolvedValOut)
        {
            var p = Find(fieldName);
            valOut = p?.Value ?? "";
            resolvedValOut = p == null ? "" : _resolve(p.Value) ?? "";
            return p != null;
        }
        public void Get2(string fieldName, out string valOut, out string resolvedValOut) => Get4(fieldName, false, out valOut, out resolvedValOut);
    }

    public class SwConfiguration : Configuration
    {
        readonly SwModel _doc;
        public SwConfiguration(SwModel doc, string name) { _doc = doc; Name = name; }
        public string Name { get; set; }
        public object GetRootComponent() => new SwComponent(new CompData { Name = System.IO.Path.GetFileNameWithoutExtension(_doc.GetTitle()), Path = _doc.Path, Config = Name }, _doc as SwAssemblyModel, null) { Root = _doc };
    }

    public class SwLayer : Layer
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Color { get; set; }
        public int Style { get; set; }
        public int Width { get; set; }
    }
}
