// Stand-in for SOLIDWORKS features, feature data, sketches, dimensions, equations, components and attributes; not the real API: plain in-memory data.
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;

namespace SolidWorks.Interop.sldworks
{
    public class SwFeature : Feature
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public List<string> SuppressedIn { get; set; } = new List<string>();
        public bool Hidden { get; set; }
        public SwFeatureData Data { get; set; }
        public List<PropEntry> Props { get; set; }
        public SwSketch Sketch { get; set; }
        public Dictionary<string, string> Params { get; set; }
        public List<SwFeature> Subs { get; set; } = new List<SwFeature>();
        [JsonIgnore] public SwModel Doc { get; set; }
        [JsonIgnore] public SwFeature Owner { get; set; }
        [JsonIgnore] List<SwFeature> Siblings => Owner?.Subs ?? Doc.Data.Features;

        public string GetTypeName2() => Type;
        public bool IsSuppressed() => SuppressedIn.Contains(Doc.Data.Active) || (Owner?.IsSuppressed() ?? false);
        IEnumerable<string> Configs(int opt, object names) => opt == (int)swInConfigurationOpts_e.swAllConfiguration ? Doc.Data.Configs
            : opt == (int)swInConfigurationOpts_e.swSpecifyConfiguration ? ((names as string[]) ?? (names as object[])?.Cast<string>().ToArray() ?? new string[0]) : new[] { Doc.Data.Active };
        public object IsSuppressed2(int config_opt, object config_names) => Configs(config_opt, config_names).Select(c => SuppressedIn.Contains(c)).ToArray();
        public bool SetSuppression2(int suppressState, int config_opt, object config_names)
        {
            var configs = Configs(config_opt, config_names).ToArray();
            if (configs.Any(c => !Doc.Data.Configs.Contains(c))) return false;
            foreach (var c in configs)
            {
                if (suppressState == (int)swFeatureSuppressionAction_e.swSuppressFeature) { if (!SuppressedIn.Contains(c)) SuppressedIn.Add(c); }
                else SuppressedIn.Remove(c);
            }
            Doc.NeedsRebuild = true;
            Doc.Touch();
            return true;
        }
        public object GetDefinition() => Data?.Clone();
        public bool ModifyDefinition(object data, object topDoc, object component)
        {
            if (!(data is SwFeatureData d) || Data == null || ((object)d).GetType() != ((object)Data).GetType()) return false;
            Data = d.Clone();
            Doc.NeedsRebuild = true;
            Doc.Touch();
            return true;
        }
        public object GetSpecificFeature2()
        {
            switch (Type)
            {
                case "ProfileFeature": return Sketch ?? (Sketch = new SwSketch { Feature = this });
                case "Attribute": return new SwAttribute(this);
                case "CutListFolder": case "SolidBodyFolder": case "TemplateSheetMetal": case "TemplateFlatPattern": return new SwFolder(this);
                default: return this;
            }
        }
        public bool Select2(bool append, int mark) => Doc.Select(this, append);
        /// <summary>
        /// Only the hidden-in-tree state is known here; any other state reads false.
        /// </summary>
        public bool GetUIState(int stateType) => stateType == (int)swUIStates_e.swIsHiddenInFeatureMgr && Hidden;
        [JsonIgnore] public CustomPropertyManager CustomPropertyManager => new SwPropertyManager(Doc, Props ?? (Props = new List<PropEntry>()), null);
        public object GetNextFeature() => Owner == null ? Next() : null;
        object Next() { var i = Siblings.IndexOf(this); return i >= 0 && i + 1 < Siblings.Count ? Siblings[i + 1] : null; }
        public object GetFirstSubFeature() => Subs.FirstOrDefault();
        public object GetNextSubFeature() => Owner != null ? Next() : null;
    }

    public class SwFolder : SheetMetalFolder, FlatPatternFolder, BodyFolder
    {
        readonly SwFeature _f;
        public SwFolder(SwFeature f) => _f = f;
        public Feature GetFeature() => _f;
        public bool UpdateCutList()
        {
            if (!(_f.Doc is SwPartModel part) || !(part.FlatSize() is double[] s)) return false;
            var pm = _f.CustomPropertyManager;
            string F(double m) => Math.Round(m * 1000, 3).ToString(CultureInfo.InvariantCulture);
            pm.Add3("边界框长度", (int)swCustomInfoType_e.swCustomInfoText, F(s[0]), 2);
            pm.Add3("边界框宽度", (int)swCustomInfoType_e.swCustomInfoText, F(s[1]), 2);
            pm.Add3("钣金厚度", (int)swCustomInfoType_e.swCustomInfoText, F(s[2]), 2);
            return true;
        }
    }

    public class SwBendAllowance : CustomBendAllowance
    {
        public int Type { get; set; } = (int)swBendAllowanceTypes_e.swBendAllowanceKFactor;
        public double BendDeduction { get; set; }
        public double BendAllowance { get; set; }
        public double KFactor { get; set; } = 0.5;
        public SwBendAllowance Clone() => (SwBendAllowance)MemberwiseClone();
    }

    [JsonPolymorphic(TypeDiscriminatorPropertyName = "$kind")]
    [JsonDerivedType(typeof(SwSheetMetalData), "SheetMetal")]
    [JsonDerivedType(typeof(SwOneBendData), "OneBend")]
    [JsonDerivedType(typeof(SwEdgeFlangeData), "EdgeFlange")]
    [JsonDerivedType(typeof(SwMiterFlangeData), "MiterFlange")]
    [JsonDerivedType(typeof(SwHemData), "Hem")]
    [JsonDerivedType(typeof(SwSketchedBendData), "SketchedBend")]
    [JsonDerivedType(typeof(SwJogData), "Jog")]
    public abstract class SwFeatureData
    {
        public SwFeatureData Clone()
        {
            var c = (SwFeatureData)MemberwiseClone();
            if (c is SwBendData b) b.Allowance = b.Allowance?.Clone();
            return c;
        }
    }

    public abstract class SwBendData : SwFeatureData
    {
        public SwBendAllowance Allowance { get; set; } = new SwBendAllowance();
        public double BendRadius { get; set; } = 0.0002;
        public double BendAngle { get; set; } = Math.PI / 2;
        public bool UseDefaultBendAllowance { get; set; } = true;
        public bool UseDefaultBendRadius { get; set; } = true;
        public bool UseAutoRelief { get; set; }
        public int AutoReliefType { get; set; }
        public double ReliefRatio { get; set; }
        public bool UsePositionTrimSideBends { get; set; }
        public int Direction { get; set; } = 1;
        [JsonIgnore] public bool Accessing { get; private set; }
        public CustomBendAllowance GetCustomBendAllowance() => Allowance.Clone();
        public bool SetCustomBendAllowance(object bendAllowance) { if (!(bendAllowance is SwBendAllowance a)) return false; Allowance = a.Clone(); return true; }
        /// <summary>
        /// Only sets a flag, while SOLIDWORKS rolls the model back to the feature to expose its
        /// selections.
        /// </summary>
        public bool AccessSelections(object topDoc, object component) => Accessing = true;
        public void ReleaseSelectionAccess() => Accessing = false;

        internal double Deduction(double thickness, SwSheetMetalData sm)
        {
            var a = UseDefaultBendAllowance && sm != null ? sm.Allowance : Allowance;
            var r = UseDefaultBendRadius && sm != null ? sm.BendRadius : BendRadius;
            var angle = this is SwHemData ? Math.PI : BendAngle;
            var ossb = (angle <= Math.PI / 2 ? Math.Tan(angle / 2) : 1) * (r + thickness);
            switch ((swBendAllowanceTypes_e)a.Type)
            {
                case swBendAllowanceTypes_e.swBendAllowanceDeduction: return a.BendDeduction;
                case swBendAllowanceTypes_e.swBendAllowanceDirect: return 2 * ossb - a.BendAllowance;
                default: return 2 * ossb - angle * (r + a.KFactor * thickness);
            }
        }
    }

    public class SwSheetMetalData : SwBendData, SheetMetalFeatureData
    {
        public double Thickness { get; set; } = 0.001;
        public bool[] Overrides { get; set; } = new bool[3];
        public bool GetOverrideDefaultParameter2(int type, out bool overrideValue) { overrideValue = type >= 0 && type < 3 && Overrides[type]; return type >= 0 && type < 3; }
        public int SetOverrideDefaultParameter2(int type, bool overrideValue)
        {
            if (type < 0 || type >= 3) return 1;
            Overrides = Overrides.ToArray();
            Overrides[type] = overrideValue;
            return 0;
        }
    }
    public class SwOneBendData : SwBendData, OneBendFeatureData { }
    public class SwEdgeFlangeData : SwBendData, EdgeFlangeFeatureData { }
    public class SwMiterFlangeData : SwBendData, MiterFlangeFeatureData { }
    public class SwHemData : SwBendData, HemFeatureData { }
    public class SwSketchedBendData : SwBendData, SketchedBendFeatureData { }
    public class SwJogData : SwBendData, JogFeatureData { public double JogAngle { get => BendAngle; set => BendAngle = value; } }

    public class SwSketch : Sketch
    {
        public string Plane { get; set; }
        public bool Shared { get; set; }
        public List<SwSketchLine> Lines { get; set; } = new List<SwSketchLine>();
        [JsonIgnore] public SwFeature Feature { get; set; }
        public bool IsShared() => Shared;
        [JsonIgnore] public SketchRelationManager RelationManager => new SwRelations();
        [JsonIgnore] public string Name => Feature?.Name;
    }
    /// <summary>
    /// Deletes nothing and returns true, unlike SOLIDWORKS, which removes the sketch's relations.
    /// </summary>
    public class SwRelations : SketchRelationManager { public bool DeleteAllRelations() => true; }

    public class SwSketchLine : SketchLine
    {
        public SwSketchPoint Start { get; set; }
        public SwSketchPoint End { get; set; }
        public string Layer { get; set; }
        public int Direction { get; set; }
        public new int GetType() => 0;
        public SketchPoint IGetStartPoint2() => Start;
        public SketchPoint IGetEndPoint2() => End;
        public int GetBendLineDirection() => Direction;
    }
    public class SwSketchPoint : SketchPoint { public double X { get; set; } public double Y { get; set; } public double Z { get; set; } }

    public class SwDimension : Dimension
    {
        readonly SwModel _doc;
        public SwDimension(SwModel doc, string name) { _doc = doc; Name = name; }
        public string Name { get; set; }
        public double Value
        {
            get => _doc.DimensionValue(Name) ?? 0;
            set { _doc.Data.Dims[Name] = value; _doc.NeedsRebuild = true; _doc.Touch(); }
        }
    }

    public static class Equations
    {
        public static bool Parse(string eq, out string lhs, out string rhs)
        {
            lhs = rhs = null;
            var i = eq?.IndexOf('=') ?? -1;
            if (i < 0) return false;
            lhs = eq.Substring(0, i).Trim().Trim('"');
            rhs = eq.Substring(i + 1).Trim();
            return lhs.Length > 0;
        }

        /// <summary>
        /// Only numbers, quoted dimension names, + - * /, unary minus and parentheses are
        /// understood, with single-quoted text skipped; anything else gives null, whereas
        /// SOLIDWORKS equations also allow functions such as sin and iif and global variables.
        /// </summary>
        public static double? Evaluate(SwModel doc, string eq)
        {
            if (!Parse(eq, out _, out var rhs)) return null;
            var p = 0;
            try { var v = Expr(doc, rhs, ref p); Skip(rhs, ref p); return p == rhs.Length ? v : null; }
            catch (Exception) { return null; }
        }

        static void Skip(string s, ref int p)
        {
            while (p < s.Length && (char.IsWhiteSpace(s[p]) || s[p] == '\''))
            {
                if (s[p] == '\'') { var e = s.IndexOf('\'', p + 1); p = e < 0 ? s.Length : e + 1; } else p++;
            }
        }

        static double? Expr(SwModel doc, string s, ref int p)
        {
            var v = Term(doc, s, ref p);
            for (Skip(s, ref p); v != null && p < s.Length && (s[p] == '+' || s[p] == '-'); Skip(s, ref p))
            {
                var op = s[p++];
                var r = Term(doc, s, ref p);
                v = r == null ? null : op == '+' ? v + r : v - r;
            }
            return v;
        }

        static double? Term(SwModel doc, string s, ref int p)
        {
            var v = Factor(doc, s, ref p);
            for (Skip(s, ref p); v != null && p < s.Length && (s[p] == '*' || s[p] == '/'); Skip(s, ref p))
            {
                var op = s[p++];
                var r = Factor(doc, s, ref p);
                v = r == null ? null : op == '*' ? v * r : v / r;
            }
            return v;
        }

        static double? Factor(SwModel doc, string s, ref int p)
        {
            Skip(s, ref p);
            if (p >= s.Length) return null;
            if (s[p] == '-') { p++; return -Factor(doc, s, ref p); }
            if (s[p] == '(') { p++; var v = Expr(doc, s, ref p); Skip(s, ref p); if (p >= s.Length || s[p] != ')') return null; p++; return v; }
            if (s[p] == '"')
            {
                var e = s.IndexOf('"', p + 1);
                if (e < 0) return null;
                var name = s.Substring(p + 1, e - p - 1);
                p = e + 1;
                return doc.DimensionValue(name);
            }
            var start = p;
            while (p < s.Length && (char.IsDigit(s[p]) || s[p] == '.')) p++;
            if (p == start) return null;
            // Unit letters after a number are skipped without conversion, so 10mm and 10in both
            // give 10, while SOLIDWORKS converts units.
            var num = double.Parse(s.Substring(start, p - start), CultureInfo.InvariantCulture);
            while (p < s.Length && char.IsLetter(s[p])) p++;
            return num;
        }
    }

    public class CompData
    {
        public string Name;
        public string Path;
        public string Config;
        public int State = (int)swComponentSuppressionState_e.swComponentFullyResolved;
        public bool Virtual;
        public double[] Offset = new double[3];
    }

    public class SwComponent : Component2, Entity
    {
        public CompData Data { get; }
        public SwAssemblyModel Top { get; }
        public SwComponent Parent { get; }
        internal SwModel Root;
        List<SwComponent> _children;
        public SwComponent(CompData data, SwAssemblyModel top, SwComponent parent) { Data = data; Top = top; Parent = parent; }

        public SwModel Doc => Root ?? (Data.State == (int)swComponentSuppressionState_e.swComponentSuppressed ? null : Top?.App?.Open(Data.Path, false));
        internal IEnumerable<SwComponent> Children()
        {
            if (_children == null) _children = Doc is SwAssemblyModel a ? a.Data.Comps.Select(c => a.Wrap(c, Top, this)).ToList() : new List<SwComponent>();
            return _children;
        }
        public string Name2 { get => Parent == null ? Data.Name : Parent.Name2 + "/" + Data.Name; set => Data.Name = value.Split('/').Last(); }
        public string GetPathName() => Data.Path ?? "";
        public bool IsVirtual => Data.Virtual;
        public ModelDoc2 IGetModelDoc() => Doc;
        public bool Select2(bool append, int mark) => Top != null && Top.Select(this, append);
        public int GetSuppression() => Data.State;
        public int GetSuppression2() => Data.State;
        public int SetSuppression2(int state)
        {
            if (!Enum.IsDefined(typeof(swComponentSuppressionState_e), state)) return (int)swSuppressionError_e.swSuppressionBadState;
            Data.State = state;
            _children = null;
            (Parent?.Doc ?? Top)?.Touch();
            return 0;
        }
        public bool IsSuppressed() => Data.State == (int)swComponentSuppressionState_e.swComponentSuppressed || (Parent?.IsSuppressed() ?? false);
        public string ReferencedConfiguration
        {
            get => Data.Config;
            set { var d = Doc; if (d == null || d.Data.Configs.Contains(value)) { Data.Config = value; d?.ShowConfiguration2(value); Top?.Touch(); } }
        }
        /// <summary>
        /// Only a translation is kept: this offset is combined with the parent's transform under an
        /// identity rotation, and the setter stores only the translation, whereas SOLIDWORKS
        /// components also carry rotation.
        /// </summary>
        public MathTransform Transform2
        {
            get
            {
                var o = Data.Offset ?? new double[3];
                var t = Parent != null ? (SwTransform)Parent.Transform2 : SwTransform.Identity;
                return new SwTransform(SwTransform.Identity.R, new[] { o[0], o[1], o[2] }, 1).IMultiply(t);
            }
            set { var t = ((SwTransform)value).T; Data.Offset = t.ToArray(); }
        }
        public object GetBox(bool includeRefGeometry, bool tightFit)
        {
            var d = Doc;
            var b = d is SwPartModel p ? p.Data.Box : (d as SwAssemblyModel)?.BoxOf();
            if (b == null) return null;
            var t = (SwTransform)Transform2;
            var a = t.Apply(new[] { b[0], b[1], b[2] });
            var c = t.Apply(new[] { b[3], b[4], b[5] });
            return new[] { Math.Min(a[0], c[0]), Math.Min(a[1], c[1]), Math.Min(a[2], c[2]), Math.Max(a[0], c[0]), Math.Max(a[1], c[1]), Math.Max(a[2], c[2]) };
        }
        public object GetComponent() => this;
    }

    public class SwAttributeDef : AttributeDef
    {
        public string Name;
        public List<string> Parameters = new List<string>();
        public bool Registered;
        public bool AddParameter(string nameIn, int type, double defaultValue, int options) { if (Registered) return false; Parameters.Add(nameIn); return true; }
        public bool Register() => Registered = true;
        /// <summary>
        /// The owner object and configuration option are ignored and the attribute is kept as a
        /// hidden feature of the document, whereas SOLIDWORKS attaches the instance to the given
        /// owner.
        /// </summary>
        public Attribute CreateInstance5(object ownerDoc, object ownerObj, string nameIn, int options, int configurationOption)
        {
            if (!Registered || !(ownerDoc is SwModel doc) || doc.FindFeature(nameIn) != null) return null;
            var f = doc.AddFeature(nameIn, "Attribute");
            f.Hidden = true;
            // Each parameter starts as an empty string; the type and default value passed to
            // AddParameter are dropped, while SOLIDWORKS keeps them.
            f.Params = Parameters.ToDictionary(p => p, p => "");
            f.Params["$def"] = Name;
            return new SwAttribute(f);
        }
    }

    public class SwAttribute : Attribute
    {
        readonly SwFeature _f;
        public SwAttribute(SwFeature f) => _f = f;
        public string GetName() => _f.Name;
        public object GetParameter(string nameIn) => _f.Params != null && _f.Params.ContainsKey(nameIn) ? new SwParameter(_f, nameIn) : null;
    }

    public class SwParameter : Parameter
    {
        readonly SwFeature _f;
        readonly string _name;
        public SwParameter(SwFeature f, string name) { _f = f; _name = name; }
        public string GetStringValue() => _f.Params[_name];
        /// <summary>
        /// The configuration arguments are ignored, so all configurations share one value.
        /// </summary>
        public bool SetStringValue2(string stringValue, int configurationOption, string configurationName) { _f.Params[_name] = stringValue ?? ""; _f.Doc.Touch(); return true; }
    }
}
