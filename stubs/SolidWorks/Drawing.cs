// Stand-in for SOLIDWORKS drawings (DrawingDoc, Sheet, View, notes, display dimensions), math objects and exports; not the real API: sizes come from the models' plain boxes.
using ACadSharp;
using ACadSharp.Entities;
using ACadSharp.IO;
using CSMath;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using CadLayer = ACadSharp.Tables.Layer;

namespace SolidWorks.Interop.sldworks
{
    public class SwDrawingModel : SwModel, DrawingDoc
    {
        public SwDrawingModel() : base(3) { Data.Features.Clear(); Data.Sheets.Add(new SwSheet()); }
        internal override string DefaultTitle => "工程图";
        internal SwView ActiveView;
        bool _editSheet = true;

        internal override void Link()
        {
            base.Link();
            foreach (var s in Data.Sheets) { s.Doc = this; foreach (var v in s.Views) v.Link(s); }
        }
        public SwSheet Current => Data.Sheets.FirstOrDefault();
        public IEnumerable<SwView> AllViews() => Data.Sheets.SelectMany(s => s.Views);
        internal override IEnumerable<string> References() => AllViews().Select(v => v.RefPath).Where(p => p != null).Distinct(StringComparer.OrdinalIgnoreCase);
        internal override bool ReplaceReference(string from, string to)
        {
            var hit = AllViews().Where(v => string.Equals(v.RefPath, from, StringComparison.OrdinalIgnoreCase)).ToArray();
            foreach (var v in hit) v.RefPath = to;
            return hit.Length > 0;
        }
        internal override double? DimensionValue(string name) => AllViews().SelectMany(v => v.Dims).FirstOrDefault(d => d.Name == name)?.Value ?? base.DimensionValue(name);

        public object GetSheetNames() => Data.Sheets.Select(s => s.Name).ToArray();
        public Sheet get_Sheet(string name) => Data.Sheets.FirstOrDefault(s => s.Name == name);
        public SheetIndexer Sheet => new SheetIndexer(get_Sheet);
        public object GetCurrentSheet() => Current;
        public Sheet IGetCurrentSheet() => Current;
        public object GetViews() => Data.Sheets.Count == 0 ? null : Data.Sheets.Select(s => (object)new object[] { new SwView { Name = s.Name, Type = 1, Sheet = s } }.Concat(s.Views).ToArray()).ToArray();
        public bool GetEditSheet() => _editSheet;
        public void EditTemplate() => _editSheet = false;
        public void EditSheet() => _editSheet = true;
        public bool ActivateView(string viewName) { var v = AllViews().FirstOrDefault(x => x.Name == viewName); if (v == null) return false; ActiveView = v; _editSheet = true; return true; }

        string NextViewName() { var n = 1; while (AllViews().Any(v => v.Name == "工程图视图" + n)) n++; return "工程图视图" + n; }

        public View CreateDrawViewFromModelView3(string modelName, string viewName, double locX, double locY, double locZ)
        {
            var sheet = Current;
            var doc = App?.Find(modelName) ?? App?.Open(modelName, false);
            if (sheet == null || !_editSheet || doc == null || doc is SwDrawingModel) return null;   // 视图只建在图纸上，编辑图纸格式时不行
            var flat = viewName == "平板型式";
            if (flat && !(doc is SwPartModel p && p.Data.Flat != null)) return null;
            var config = flat ? doc.Data.Configs.FirstOrDefault(c => c.Contains("SM-FLAT-PATTERN")) ?? doc.Data.Active : NormalConfig(doc);
            var view = new SwView { Name = NextViewName(), Orientation = viewName, RefPath = doc.Path ?? modelName, RefConfig = config, Position = new[] { locX, locY } };
            view.Link(sheet);
            sheet.Views.Add(view);
            Touch();
            return view;
        }

        static string NormalConfig(SwModel doc) => doc.Data.Active.Contains("FLAT-PATTERN") ? doc.Data.Configs.FirstOrDefault(c => !c.Contains("FLAT-PATTERN")) ?? doc.Data.Active : doc.Data.Active;
        static readonly string[] Ring = { "*前视", "*右视", "*后视", "*左视" };
        public View CreateUnfoldedViewAt3(double x, double y, double z, bool notAligned)
        {
            if (!(Selection.OfType<SwView>().LastOrDefault() is SwView parent) || parent.Type == 1) return null;
            var p = (double[])parent.Position;
            double dx = x - p[0], dy = y - p[1];
            string o;
            var po = parent.Orientation == "平板型式" ? "*前视" : parent.Orientation;
            if (Math.Min(Math.Abs(dx), Math.Abs(dy)) > 0.5 * Math.Max(Math.Abs(dx), Math.Abs(dy))) o = "";
            else if (Math.Abs(dx) > Math.Abs(dy))
            {
                var i = Array.IndexOf(Ring, po);
                o = i < 0 ? (dx > 0 ? "*右视" : "*左视") : Ring[(i + (dx > 0 ? 1 : 3)) % 4];
            }
            else if (po == "*上视" || po == "*下视") o = (dy > 0) == (po == "*下视") ? "*前视" : "*后视";
            else o = dy > 0 ? "*上视" : "*下视";
            var view = new SwView { Name = NextViewName(), Orientation = o, RefPath = parent.RefPath, RefConfig = parent.Ref == null ? parent.RefConfig : NormalConfig(parent.Ref), Position = new[] { x, y }, Parent = parent.Name };
            view.Link(parent.Sheet);
            parent.Sheet.Views.Add(view);
            Touch();
            return view;
        }

        public override bool SelectByID2(string name, string type, double x, double y, double z, bool append, int mark, object callout, int selectOption)
        {
            switch (type)
            {
                case "DRAWINGVIEW":
                    var v = AllViews().FirstOrDefault(w => w.Name == name);
                    return v != null && Select(v, append);
                case "DIMENSION":
                    var d = AllViews().SelectMany(w => w.Dims).FirstOrDefault(w => w.Name == name);
                    return d != null && Select(d, append);
                case "SKETCH":
                    var parts = name.Split('@');
                    if (parts.Length < 3) return false;
                    var view = AllViews().FirstOrDefault(w => w.Name == parts[parts.Length - 1]);
                    var sketch = string.Join("@", parts.Take(parts.Length - 2));
                    if (view?.Ref?.FindFeature(sketch) is SwFeature f && f.Type == "ProfileFeature") return Select(new SwViewSketch { View = view, Sketch = sketch }, append);
                    return false;
                default: return base.SelectByID2(name, type, x, y, z, append, mark, callout, selectOption);
            }
        }

        public override void BlankSketch() { foreach (var s in Selection.OfType<SwViewSketch>()) { s.View.Shown.Remove(s.Sketch); Touch(); } }
        public override void UnblankSketch() { foreach (var s in Selection.OfType<SwViewSketch>()) if (!s.View.Shown.Contains(s.Sketch)) { s.View.Shown.Add(s.Sketch); Touch(); } }

        protected override void Delete(object o)
        {
            switch (o)
            {
                case SwDisplayDim d: d.View?.Dims.Remove(d); break;
                case SwNote n: n.View?.Notes.Remove(n); break;
                case SwView v when v.Type == 0: v.Sheet.Views.Remove(v); break;
                default: base.Delete(o); break;
            }
        }

        public override Note IInsertNote(string text)
        {
            var view = ActiveView ?? Current?.Views.FirstOrDefault();
            if (view == null) return null;
            var note = new SwNote { Text = text, View = view };
            view.Notes.Add(note);
            Touch();
            return note;
        }

        public override object AddHorizontalDimension2(double x, double y, double z) => AddDimension(true, x, y);
        public override object AddVerticalDimension2(double x, double y, double z) => AddDimension(false, x, y);
        object AddDimension(bool horizontal, double x, double y)
        {
            var picks = Selection.OfType<SwPick>().ToArray();
            if (picks.Length < 2) return null;
            var a = picks[picks.Length - 2].SheetPoint();
            var b = picks[picks.Length - 1].SheetPoint();
            var view = picks[picks.Length - 1].View;
            var n = 1;
            while (AllViews().SelectMany(w => w.Dims).Any(d => d.Name == "RD" + n + "@" + view.Name)) n++;
            var dim = new SwDisplayDim { Name = "RD" + n + "@" + view.Name, Horizontal = horizontal, Value = Math.Round(Math.Abs(horizontal ? b[0] - a[0] : b[1] - a[1]) / view.Scale() * 1000, 6), View = view };
            view.Dims.Add(dim);
            Selection.Clear();
            Selection.Add(dim);
            Touch();
            return dim;
        }
    }

    public class SheetIndexer
    {
        readonly Func<string, Sheet> _get;
        public SheetIndexer(Func<string, Sheet> get) => _get = get;
        public Sheet this[string name] => _get(name);
    }

    public class SwSheet : Sheet
    {
        public string Name { get; set; } = "图纸1";
        public int PaperSize { get; set; } = 12;
        public int TemplateIn { get; set; } = 12;
        public double Scale1 { get; set; } = 1;
        public double Scale2 { get; set; } = 1;
        public bool FirstAngle { get; set; } = true;
        public double Width { get; set; } = 0.42;
        public double Height { get; set; } = 0.297;
        public string TemplateName { get; set; }
        public List<SwView> Views { get; set; } = new List<SwView>();
        [JsonIgnore] public SwDrawingModel Doc { get; set; }

        public object GetViews() => Views.Count == 0 ? null : Views.Cast<object>().ToArray();
        public object GetProperties2() => new[] { PaperSize, TemplateIn, Scale1, Scale2, FirstAngle ? 1 : 0, Width, Height, 0 };
        public int SetProperties(int paperSz, int templ, double scale1, double scale2, bool firstAngle, double width, double height)
        {
            if (scale1 <= 0 || scale2 <= 0 || width <= 0 || height <= 0) return 1;
            PaperSize = paperSz; TemplateIn = templ; Scale1 = scale1; Scale2 = scale2; FirstAngle = firstAngle; Width = width; Height = height;
            Doc?.Touch();
            return 0;
        }
        /// <summary>
        /// Only the two scale numbers are stored here; firstAngle and linkProjectionType are
        /// ignored, whereas SOLIDWORKS also applies the projection type that firstAngle asks for.
        /// </summary>
        public bool SetScale(double scale1, double scale2, bool firstAngle, bool linkProjectionType)
        {
            if (scale1 <= 0 || scale2 <= 0) return false;
            Scale1 = scale1; Scale2 = scale2;
            Doc?.Touch();
            return true;
        }
        public string GetTemplateName() => TemplateName ?? "";
        public void SetTemplateName(string name) { TemplateName = name; Doc?.Touch(); }
        /// <summary>
        /// keepModifications is ignored, and the template is read as this stub's own JSON sheet.
        /// Only paper size, template index, width and height are copied back, whereas SOLIDWORKS
        /// reloads the sheet format file itself.
        /// </summary>
        public int ReloadTemplate(bool keepModifications)
        {
            if (TemplateName == null || !File.Exists(TemplateName)) return 1;
            try
            {
                var f = JsonSerializer.Deserialize<SwSheet>(File.ReadAllText(TemplateName), SwModel.Json);
                PaperSize = f.PaperSize; TemplateIn = f.TemplateIn; Width = f.Width; Height = f.Height;
                return 0;
            }
            catch (Exception) { return 1; }
        }
        /// <summary>
        /// Writes a JSON sheet holding only name, paper size, template index, size and projection,
        /// not a SOLIDWORKS sheet format file, and it always returns true once the write succeeds.
        /// </summary>
        public bool SaveFormat(string fileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            File.WriteAllText(fileName, JsonSerializer.Serialize(new SwSheet { Name = Name, PaperSize = PaperSize, TemplateIn = TemplateIn, Width = Width, Height = Height, FirstAngle = FirstAngle }, SwModel.Json));
            return true;
        }
    }

    public class SwViewSketch { public SwView View; public string Sketch; }
    public class SwPick
    {
        public SwView View; public SwVertex Vertex;
        internal double[] SheetPoint() => ((SwTransform)((SwTransform)Vertex.Comp.Transform2).IMultiply(View.ModelToViewTransform)).Apply(Vertex.Point);
    }

    public class SwView : View
    {
        public string Name { get; set; }
        public int Type { get; set; }
        public string Orientation { get; set; }
        public string RefPath { get; set; }
        public string RefConfig { get; set; }
        public string Parent { get; set; }
        public double[] Position { get; set; } = new double[2];
        public double[] Ratio { get; set; } = { 1, 1 };
        public int UseSheetScale { get; set; } = 1;
        public int DisplayMode { get; set; }
        public bool ShowBendNotes { get; set; }
        public List<string> Shown { get; set; } = new List<string>();
        public List<SwDisplayDim> Dims { get; set; } = new List<SwDisplayDim>();
        public List<SwNote> Notes { get; set; } = new List<SwNote>();
        [JsonIgnore] public SwSheet Sheet { get; set; }
        [JsonIgnore] public SwModel Ref => RefPath == null ? null : Sheet?.Doc?.App?.Open(RefPath, false);

        internal void Link(SwSheet s) { Sheet = s; foreach (var d in Dims) d.View = this; foreach (var n in Notes) n.View = this; }
        internal double Scale() => UseSheetScale == 1 && Sheet != null ? Sheet.Scale1 / Sheet.Scale2 : Ratio[0] / Ratio[1];
        void Touch() => Sheet?.Doc?.Touch();

        public string GetName2() => Name;
        public bool SetName2(string name) { if (Sheet?.Doc?.AllViews().Any(v => v != this && v.Name == name) == true) return false; Name = name; Touch(); return true; }
        public string GetOrientationName() => Orientation ?? "";
        ModelDoc2 IView.ReferencedDocument => Ref;
        [JsonIgnore] public string ReferencedConfiguration { get => RefConfig; set { if (value == null || Ref?.Data.Configs.Contains(value) != false) { RefConfig = value; Touch(); } } }
        [JsonIgnore] public bool ShowSheetMetalBendNotes
        {
            get => ShowBendNotes;
            set
            {
                ShowBendNotes = value;
                Notes.RemoveAll(n => n.IsBendLineNote);
                if (value && Orientation == "平板型式")
                    foreach (var l in Lines())
                        Notes.Add(new SwNote { View = this, IsBendLineNote = true, Text = (l.Direction >= 0 ? "向上 " : "向下 ") + l.Angle + "°  R " + l.Radius, TextPoint = new[] { l.Line.Start.X, 0, 0 } });
                Touch();
            }
        }
        public object GetAnnotations() { var a = Notes.Cast<object>().Concat(Dims).ToArray(); return a.Length == 0 ? null : a; }
        public object GetDisplayDimensions() => Dims.Count == 0 ? null : Dims.Cast<object>().ToArray();
        [JsonIgnore] public DrawingComponent RootDrawingComponent => new SwDrawingComponent { Name = RefPath == null ? "" : Path.GetFileNameWithoutExtension(RefPath), Component = RootComp() };

        /// <summary>
        /// Bend lines are spaced evenly across the flat width in bend order rather than placed
        /// where the bends lie, unlike SOLIDWORKS. For two bends on a 0.3 m wide flat, x = -0.15 +
        /// (i + 1) * 0.1 gives -0.05 and 0.05.
        /// </summary>
        IEnumerable<(SwSketchLine Line, string Angle, string Radius, int Direction)> Lines()
        {
            if (!(Ref is SwPartModel p) || !(p.FlatSize() is double[] s)) yield break;
            var bends = p.Bends().ToArray();
            var sm = p.SheetMetal;
            for (var i = 0; i < bends.Length; i++)
            {
                var b = (SwBendData)bends[i].Data;
                var x = -s[0] / 2 + (i + 1) * s[0] / (bends.Length + 1);
                var r = b.UseDefaultBendRadius && sm != null ? sm.BendRadius : b.BendRadius;
                var angle = b is SwHemData ? 180 : Math.Round(b.BendAngle * 180 / Math.PI, 2);
                yield return (new SwSketchLine { Start = new SwSketchPoint { X = x, Y = -s[1] / 2 }, End = new SwSketchPoint { X = x, Y = s[1] / 2 }, Direction = b.Direction, Layer = "折弯线" },
                    angle.ToString(CultureInfo.InvariantCulture), Math.Round(r * 1000, 3).ToString(CultureInfo.InvariantCulture), b.Direction);
            }
        }
        public object GetBendLines() { var l = Orientation == "平板型式" ? Lines().Select(x => (object)x.Line).ToArray() : new object[0]; return l.Length == 0 ? null : l; }

        SwComponent RootComp() => Ref == null ? null : new SwComponent(new CompData { Name = Path.GetFileNameWithoutExtension(RefPath), Path = RefPath, Config = RefConfig }, null, null) { Root = Ref };
        public object GetVisibleComponents()
        {
            var r = Ref;
            if (r is SwAssemblyModel a) { var cs = a.Components(true).Where(c => !c.IsSuppressed()).Cast<object>().ToArray(); return cs.Length == 0 ? null : cs; }
            return r == null ? null : new object[] { RootComp() };
        }
        /// <summary>
        /// Returns the 8 corners of the model's bounding box (the flat size for 平板型式), or the 12
        /// box edges joining corners that differ in one bit. SOLIDWORKS instead returns the model's
        /// actual visible vertices and edges.
        /// </summary>
        public object GetVisibleEntities2(object component, int entityType)
        {
            if (!(component is SwComponent c) || !(c.GetBox(false, false) is double[])) return null;
            var d = c.Doc;
            var b = Orientation == "平板型式" ? Box() : d is SwPartModel p ? p.Data.Box : (d as SwAssemblyModel)?.BoxOf(); // 平板型式：与视图轮廓同为展开尺寸
            if (b == null) return null;
            var v = Enumerable.Range(0, 8).Select(i => new SwVertex { Comp = c, Point = new[] { b[(i & 1) * 3], b[1 + (i >> 1 & 1) * 3], b[2 + (i >> 2 & 1) * 3] } }).ToArray();
            if (entityType == (int)swViewEntityType_e.swViewEntityType_Vertex) return v.Cast<object>().ToArray();
            var edges = new List<object>();
            for (var i = 0; i < 8; i++) for (var k = 1; k < 8; k <<= 1) if ((i & k) == 0) edges.Add(new SwEdge { A = v[i], B = v[i | k] });
            return edges.ToArray();
        }
        double[] Box()
        {
            var r = Ref;
            if (Orientation == "平板型式" && r is SwPartModel fp && fp.FlatSize() is double[] f) return new[] { -f[0] / 2, -f[1] / 2, 0, f[0] / 2, f[1] / 2, f[2] };
            return r is SwPartModel p ? p.Data.Box : (r as SwAssemblyModel)?.BoxOf();
        }
        double[] Rotation()
        {
            switch (Orientation)
            {
                case "*前视": case "平板型式": return new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
                case "*后视": return new double[] { -1, 0, 0, 0, 1, 0, 0, 0, -1 };
                case "*上视": return new double[] { 1, 0, 0, 0, 0, -1, 0, 1, 0 };
                case "*下视": return new double[] { 1, 0, 0, 0, 0, 1, 0, -1, 0 };
                case "*右视": return new double[] { 0, 0, -1, 0, 1, 0, 1, 0, 0 };
                case "*左视": return new double[] { 0, 0, 1, 0, 1, 0, -1, 0, 0 };
                default: return new[] { 0.7071, 0, -0.7071, -0.4082, 0.8165, -0.4082, 0.5774, 0.5774, 0.5774 };
            }
        }
        [JsonIgnore] public MathTransform ModelToViewTransform
        {
            get
            {
                var b = Box() ?? new double[6];
                var s = Scale();
                var rot = new SwTransform(Rotation(), new double[3], s);
                var c = rot.Apply(new[] { (b[0] + b[3]) / 2, (b[1] + b[4]) / 2, (b[2] + b[5]) / 2 });
                return new SwTransform(rot.R, new[] { Position[0] - c[0], Position[1] - c[1], -c[2] }, s);
            }
        }
        public bool SelectEntity(object entity, bool append) => entity is SwVertex v && Sheet?.Doc != null && Sheet.Doc.Select(new SwPick { View = this, Vertex = v }, append);
        int IView.UseSheetScale { get => UseSheetScale; set { UseSheetScale = value; Touch(); } }
        /// <summary>
        /// The mode is stored but changes neither outline nor entities in this stub, and the call
        /// always returns true.
        /// </summary>
        public bool SetDisplayMode(int displayMode) { DisplayMode = displayMode; return true; }
        object IView.ScaleRatio { get => Ratio.ToArray(); set { var r = (double[])value; if (r[0] > 0 && r[1] > 0) { Ratio = r.ToArray(); Touch(); } } }
        object IView.Position { get => Position.ToArray(); set { var p = (double[])value; Position = new[] { p[0], p[1] }; Touch(); } }
        public bool AlignWithView(int alignment, object alignWithView)
        {
            if (!(alignWithView is SwView o) || o == this) return false;
            if (alignment == (int)swAlignViewTo_e.swAlignViewVerticalCenter) Position = new[] { o.Position[0], Position[1] };
            else if (alignment == (int)swAlignViewTo_e.swAlignViewBottom) Position = new[] { Position[0], Position[1] + ((double[])o.GetOutline())[1] - ((double[])GetOutline())[1] };
            else Position = new[] { Position[0], o.Position[1] };
            Touch();
            return true;
        }
        public object GetViewXform() => Rotation().Concat(new[] { Position[0], Position[1], 0, Scale() }).ToArray();
        /// <summary>
        /// The outline is the extent of the bounding box's 8 corners after the view transform, so
        /// it follows the box rather than the model's drawn silhouette as in SOLIDWORKS.
        /// </summary>
        public object GetOutline()
        {
            if (Type == 1) return new[] { 0, 0, Sheet.Width, Sheet.Height };
            var b = Box() ?? new double[6];
            var t = ((SwTransform)ModelToViewTransform);
            var pts = Enumerable.Range(0, 8).Select(i => t.Apply(new[] { b[(i & 1) * 3], b[1 + (i >> 1 & 1) * 3], b[2 + (i >> 2 & 1) * 3] })).ToArray();
            return new[] { pts.Min(p => p[0]), pts.Min(p => p[1]), pts.Max(p => p[0]), pts.Max(p => p[1]) };
        }
    }

    public class SwDrawingComponent : DrawingComponent { public string Name { get; set; } public Component2 Component { get; set; } }

    public abstract class SwAnnotation : Annotation
    {
        public string Layer { get; set; }
        public bool Dangling { get; set; }
        public int[] Leader { get; set; } = new int[3];
        public bool[] LeaderFlags { get; set; } = new bool[3];
        [JsonIgnore] public SwView View { get; set; }
        public abstract new int GetType();
        public object IGetSpecificAnnotation() => this;
        public bool Select3(bool appendFlag, object data) => View?.Sheet?.Doc?.Select(this, appendFlag) == true;
        public bool Select(bool appendFlag) => Select3(appendFlag, null);
        public bool IsDangling() => Dangling;
        public int GetLeaderStyle() => Leader[0];
        public int GetLeaderSide() => Leader[1];
        public int GetSmartArrowHeadStyle() => Leader[2];
        public bool GetLeaderPerpendicular() => LeaderFlags[0];
        public bool GetLeaderAllAround() => LeaderFlags[1];
        public bool GetDashedLeader() => LeaderFlags[2];
        public bool SetLeader3(int leaderStyle, int leaderSide, int smartArrowHeadStyle, bool perpendicular, bool allAround, bool dashed)
        {
            Leader = new[] { leaderStyle, leaderSide, smartArrowHeadStyle };
            LeaderFlags = new[] { perpendicular, allAround, dashed };
            return true;
        }
    }

    public class SwNote : SwAnnotation, Note
    {
        public string Text { get; set; }
        public bool IsBendLineNote { get; set; }
        public double[] TextPoint { get; set; } = new double[3];
        public int Justification { get; set; }
        public int VerticalJustification { get; set; }
        public double CharHeight { get; set; } = 0.0035;
        public double Angle { get; set; }
        public override int GetType() => (int)swAnnotationType_e.swNote;
        public string GetText() => Text;
        public object GetTextPoint2() => TextPoint.ToArray();
        public bool SetTextPoint(double x, double y, double z) { TextPoint = new[] { x, y, z }; return true; }
        public int GetTextJustification() => Justification;
        public int SetTextJustification(int justification) { Justification = justification; return 0; }
        public int GetTextVerticalJustification() => VerticalJustification;
        public bool SetTextVerticalJustification(int justification) { VerticalJustification = justification; return true; }
        public TextFormat IGetTextFormat() => new SwTextFormat { CharHeight = CharHeight };
        /// <summary>
        /// textFormatType is ignored and only the character height is kept, while SOLIDWORKS
        /// applies the whole text format.
        /// </summary>
        public bool ISetTextFormat(int textFormatType, TextFormat textFormat) { CharHeight = textFormat.CharHeight; return true; }
        public Annotation IGetAnnotation() => this;
    }

    public class SwTextFormat : TextFormat { public double CharHeight { get; set; } }

    public class SwDisplayDim : SwAnnotation, DisplayDimension
    {
        public string Name { get; set; }
        public bool Horizontal { get; set; }
        public double Value { get; set; }
        public double Offset { get; set; }
        public override int GetType() => (int)swAnnotationType_e.swDisplayDimension;
        public string GetNameForSelection() => Name;
        public object GetAnnotation() => this;
    }

    public class SwVertex : Vertex, Entity
    {
        public SwComponent Comp; public double[] Point;
        public object GetPoint() => Point.ToArray();
        public object GetComponent() => Comp?.Root != null ? null : Comp;
    }
    public class SwEdge : Edge, Entity
    {
        public SwVertex A, B;
        public object GetVertices() => new object[] { A, B };
        public object GetComponent() => A.GetComponent();
    }

    public class SwMathUtility : MathUtility
    {
        public object CreatePoint(object arrayDataIn) => new SwMathPoint { ArrayData = arrayDataIn };
    }
    public class SwMathPoint : MathPoint
    {
        double[] _p = new double[3];
        public object ArrayData { get => _p.ToArray(); set => _p = ((double[])value).Take(3).ToArray(); }
        public object MultiplyTransform(object transform) => IMultiplyTransform((MathTransform)transform);
        public MathPoint IMultiplyTransform(MathTransform transform) => new SwMathPoint { _p = ((SwTransform)transform).Apply(_p) };
    }
    public class SwTransform : MathTransform
    {
        public static SwTransform Identity => new SwTransform(new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 }, new double[3], 1);
        public double[] R = Identity9(), T = new double[3];
        public double S = 1;
        static double[] Identity9() => new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
        public SwTransform() { }
        public SwTransform(double[] r, double[] t, double s) { R = r; T = t; S = s; }
        public double[] Apply(double[] p) => Enumerable.Range(0, 3).Select(i => S * (R[i * 3] * p[0] + R[i * 3 + 1] * p[1] + R[i * 3 + 2] * p[2]) + T[i]).ToArray();
        public object Multiply(object transform) => IMultiply((MathTransform)transform);
        public MathTransform IMultiply(MathTransform transform)
        {
            var o = (SwTransform)transform;
            var r = new double[9];
            for (var i = 0; i < 3; i++) for (var j = 0; j < 3; j++) r[i * 3 + j] = o.R[i * 3] * R[j] + o.R[i * 3 + 1] * R[3 + j] + o.R[i * 3 + 2] * R[6 + j];
            return new SwTransform(r, o.Apply(T), S * o.S);
        }
    }

    static class Exporter
    {
        static string N(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// PDF and DWG/DXF files get only rectangles built from sheet sizes and view or model
        /// boxes, and every other extension gets a plain UTF-8 text listing. SOLIDWORKS writes the
        /// real format with the model's geometry.
        /// </summary>
        public static void Export(SwModel doc, string path, object exportData)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".pdf": WritePdf(doc, path, exportData as SwExportPdfData); break;
                case ".dwg": case ".dxf":
                    if (doc is SwPartModel p && p.Data.Flat != null) WriteFlatDwg(p, path);
                    else WriteDwg(path, Outlines(doc).Select(o => (o.Layer, o.Box)), Outlines(doc).Select(o => o.Text));
                    break;
                default:
                    var sb = new StringBuilder("SOLIDWORKS stand-in export\n");
                    sb.Append("source=").Append(doc.GetPathName()).Append("\ntype=").Append(((swDocumentTypes_e)doc.GetType()).ToString()).Append('\n');
                    foreach (var pr in doc.PropsOf("")) sb.Append(pr.Name).Append('=').Append(pr.Value).Append('\n');
                    foreach (var o in Outlines(doc)) sb.Append(o.Text).Append(' ').Append(string.Join(",", o.Box.Select(N))).Append('\n');
                    File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
                    break;
            }
        }

        static IEnumerable<(string Layer, double[] Box, string Text)> Outlines(SwModel doc)
        {
            if (doc is SwDrawingModel d)
            {
                foreach (var s in d.Data.Sheets.Take(1))
                {
                    yield return ("0", new[] { 0, 0, s.Width * 1000, s.Height * 1000 }, s.Name);
                    foreach (var v in s.Views) yield return ("0", ((double[])v.GetOutline()).Select(x => x * 1000).ToArray(), v.Name);
                }
            }
            else
            {
                var b = doc is SwPartModel p ? p.Data.Box : ((SwAssemblyModel)doc).BoxOf();
                if (b != null) yield return ("0", new[] { b[0] * 1000, b[1] * 1000, b[3] * 1000, b[4] * 1000 }, doc.GetTitle());
            }
        }

        /// <summary>
        /// The flat pattern is written as its outline rectangle plus evenly spaced BEND lines, e.g.
        /// two bends on a 300 mm flat at x = 100 and 200, not the real flat geometry SOLIDWORKS
        /// exports.
        /// </summary>
        public static void WriteFlatDwg(SwPartModel part, string path)
        {
            var s = part.FlatSize();
            var lines = new List<(string, double[])> { ("0", new[] { 0, 0, s[0] * 1000, s[1] * 1000 }) };
            var n = part.Bends().Count();
            for (var i = 0; i < n; i++) { var x = (i + 1) * s[0] * 1000 / (n + 1); lines.Add(("BEND", new[] { x, 0, x, s[1] * 1000 })); }
            WriteDwg(path, lines, new[] { part.GetTitle() });
        }

        static void WriteDwg(string path, IEnumerable<(string Layer, double[] Box)> items, IEnumerable<string> texts)
        {
            var dwg = new CadDocument();
            dwg.Layers.Add(new CadLayer { Name = "0" });
            dwg.Layers.Add(new CadLayer { Name = "BEND" });
            void Add(string layer, double x1, double y1, double x2, double y2) => dwg.Entities.Add(new Line { Layer = dwg.Layers[layer], StartPoint = new XYZ(x1, y1, 0), EndPoint = new XYZ(x2, y2, 0) });
            foreach (var (layer, b) in items)
            {
                if (layer == "BEND") { Add(layer, b[0], b[1], b[2], b[3]); continue; }
                var c = new[] { (b[0], b[1]), (b[2], b[1]), (b[2], b[3]), (b[0], b[3]) };
                for (var i = 0; i < 4; i++) Add(layer, c[i].Item1, c[i].Item2, c[(i + 1) % 4].Item1, c[(i + 1) % 4].Item2);
            }
            foreach (var t in texts) dwg.Entities.Add(new MText { InsertPoint = new XYZ(0, 0, 0), Value = t });
            DwgWriter.Write(path, dwg);
        }

        /// <summary>
        /// Each page carries only a title line and one rectangle per view outline, whereas
        /// SOLIDWORKS renders the sheet. Text is reduced to ASCII, with non-ASCII characters and
        /// the PDF string delimiters ( ) \ replaced by '?'.
        /// </summary>
        static void WritePdf(SwModel doc, string path, SwExportPdfData data)
        {
            var pages = new List<(double W, double H, string Content)>();
            string Ascii(string t) => new string((t ?? "").Select(ch => ch < 128 && ch != '(' && ch != ')' && ch != '\\' ? ch : '?').ToArray());
            const double pt = 72 / 0.0254;
            if (doc is SwDrawingModel d && d.Data.Sheets.Count > 0)
                foreach (var s in d.Data.Sheets.Where(x => data?.Which == (int)swExportDataSheetsToExport_e.swExportData_ExportAllSheets || (data?.Which == (int)swExportDataSheetsToExport_e.swExportData_ExportSpecifiedSheets ? data.Sheets?.Contains(x.Name) == true : x == d.Current)))
                {
                    var c = new StringBuilder($"BT /F1 10 Tf 20 20 Td ({Ascii(doc.GetTitle() + " " + s.Name)}) Tj ET\n");
                    foreach (var v in s.Views) { var o = (double[])v.GetOutline(); c.Append($"{N(o[0] * pt)} {N(o[1] * pt)} {N((o[2] - o[0]) * pt)} {N((o[3] - o[1]) * pt)} re S\n"); }
                    pages.Add((s.Width * pt, s.Height * pt, c.ToString()));
                }
            else pages.Add((595, 842, $"BT /F1 10 Tf 20 20 Td ({Ascii(doc.GetTitle())}) Tj ET\n"));
            var objs = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + i * 2) + " 0 R")) + "] /Count " + pages.Count + " >>", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            for (var i = 0; i < pages.Count; i++)
            {
                objs.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {N(pages[i].W)} {N(pages[i].H)}] /Contents {5 + i * 2} 0 R /Resources << /Font << /F1 3 0 R >> >> >>");
                objs.Add($"<< /Length {Encoding.ASCII.GetByteCount(pages[i].Content)} >>\nstream\n{pages[i].Content}endstream");
            }
            var sb = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objs.Count; i++) { offsets.Add(sb.Length); sb.Append($"{i + 1} 0 obj\n{objs[i]}\nendobj\n"); }
            var xref = sb.Length;
            sb.Append($"xref\n0 {objs.Count + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets) sb.Append(o.ToString("D10")).Append(" 00000 n \n");
            sb.Append($"trailer\n<< /Size {objs.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            File.WriteAllText(path, sb.ToString(), Encoding.ASCII);
        }
    }
}
