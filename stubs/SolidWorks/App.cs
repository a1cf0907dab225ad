// Stand-in for the SOLIDWORKS application object (SldWorks); not the real one: keeps documents in memory and in its own JSON file form.
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SolidWorks.Interop.sldworks
{
    public class SldWorksApp : SldWorks
    {
        public List<SwModel> Documents { get; } = new List<SwModel>();
        public SwModel Active { get; private set; }
        public Dictionary<int, string> StringPreferences { get; } = new Dictionary<int, string>();
        public Dictionary<int, int> IntegerPreferences { get; } = new Dictionary<int, int>();
        readonly HashSet<int> _hidden = new HashSet<int>();
        readonly SwFrame _frame = new SwFrame();
        readonly Dictionary<string, SwAttributeDef> _attrDefs = new Dictionary<string, SwAttributeDef>();
        int _newCount;

        public ModelDoc2 IActiveDoc2 => Active;
        public bool CommandInProgress { get; set; }
        /// <summary>
        /// A fixed string here, while SOLIDWORKS returns its installed revision.
        /// </summary>
        public string RevisionNumber() => "32.1.0";

        public SwPartModel NewPart(string path = null) => (SwPartModel)Register(new SwPartModel(), path, true);
        public SwAssemblyModel NewAssembly(string path = null) => (SwAssemblyModel)Register(new SwAssemblyModel(), path, true);
        public SwDrawingModel NewDrawing(string path = null) => (SwDrawingModel)Register(new SwDrawingModel(), path, true);

        internal SwModel Register(SwModel doc, string path, bool visible)
        {
            doc.App = this;
            doc.Visible = visible;
            doc.Path = path == null ? null : System.IO.Path.GetFullPath(path);
            doc.NewTitle = doc.Path == null ? doc.DefaultTitle + (++_newCount) : null;
            doc.Link();
            Documents.Add(doc);
            // A hidden type only keeps the document from becoming active, and it still gets
            // Visible true, whereas SOLIDWORKS opens such documents invisible.
            if (visible && !_hidden.Contains(doc.GetType())) Active = doc;
            return doc;
        }

        public SwModel Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return Documents.FirstOrDefault(d => string.Equals(d.Path, name, StringComparison.OrdinalIgnoreCase))
                ?? Documents.FirstOrDefault(d => string.Equals(d.GetTitle(), name, StringComparison.OrdinalIgnoreCase))
                ?? Documents.FirstOrDefault(d => d.Path != null && string.Equals(System.IO.Path.GetFileNameWithoutExtension(d.Path), name, StringComparison.OrdinalIgnoreCase));
        }

        public SwModel Open(string path, bool visible = true)
        {
            var doc = Find(System.IO.Path.GetFullPath(path));
            if (doc == null)
            {
                if (!File.Exists(path)) return null;
                try { doc = SwModel.Load(path); } catch (Exception) { return null; }
                Register(doc, path, visible);
            }
            else if (visible && !_hidden.Contains(doc.GetType())) Active = doc;
            return doc;
        }

        internal static int TypeOf(string path)
        {
            switch (System.IO.Path.GetExtension(path ?? "").ToLowerInvariant())
            {
                case ".sldprt": case ".prtdot": return (int)swDocumentTypes_e.swDocPART;
                case ".sldasm": case ".asmdot": return (int)swDocumentTypes_e.swDocASSEMBLY;
                case ".slddrw": case ".drwdot": return (int)swDocumentTypes_e.swDocDRAWING;
                default: return (int)swDocumentTypes_e.swDocNONE;
            }
        }

        public object GetOpenDocSpec(string fileName) => new SwDocSpec { FileName = fileName, DocumentType = TypeOf(fileName) };

        public ModelDoc2 OpenDoc7(object spec)
        {
            var s = (SwDocSpec)spec;
            s.Error = 0;
            if (s.DocumentType == 0) { s.Error = (int)swFileLoadError_e.swInvalidFileTypeError; return null; }
            if (!File.Exists(s.FileName) && Find(s.FileName) == null) { s.Error = (int)swFileLoadError_e.swFileNotFoundError; return null; }
            var doc = Open(s.FileName, s.Visible);
            if (doc == null) s.Error = (int)swFileLoadError_e.swGenericError;
            return doc;
        }

        /// <summary>
        /// The type and options arguments are ignored and warnings is never set; the type comes
        /// from the file extension instead.
        /// </summary>
        public ModelDoc2 OpenDoc6(string fileName, int type, int options, string configuration, ref int errors, ref int warnings)
        {
            var spec = new SwDocSpec { FileName = fileName, DocumentType = TypeOf(fileName), Silent = true };
            var doc = OpenDoc7(spec);
            errors = spec.Error;
            if (doc != null && !string.IsNullOrEmpty(configuration)) doc.ShowConfiguration2(configuration);
            return doc;
        }

        /// <summary>
        /// Paper size, width and height are ignored.
        /// </summary>
        public object NewDocument(string templateName, int paperSize, double width, double height)
        {
            if (!File.Exists(templateName)) return null;
            var type = TypeOf(templateName);
            if (type == 0) return null;
            var doc = SwModel.Load(templateName);
            if (doc is SwDrawingModel d)
            {
                foreach (var s in d.Data.Sheets) { s.Views.Clear(); s.TemplateName = templateName; }
                if (d.Data.Sheets.Count == 0) d.Data.Sheets.Add(new SwSheet { Name = "图纸1", TemplateName = templateName });
            }
            return Register(doc, null, true);
        }

        public object GetOpenDocumentByName(string name) => Find(name);
        public object GetDocuments() => Documents.Count == 0 ? null : Documents.Cast<object>().ToArray();

        public object ActivateDoc2(string name, bool silent, ref int errors)
        {
            var doc = Find(name);
            if (doc == null) { errors = (int)swActivateDocError_e.swDocNotOpen; return null; }
            errors = 0;
            doc.Visible = true;
            Active = doc;
            return doc;
        }

        public object ActivateDoc(string name) { int e = 0; return ActivateDoc2(name, true, ref e); }

        public void CloseDoc(string name)
        {
            var doc = Find(name);
            if (doc == null) return;
            Documents.Remove(doc);
            if (Active == doc) Active = Documents.LastOrDefault(d => d.Visible);
        }

        public bool CloseAllDocuments(bool includeUnsaved)
        {
            foreach (var d in Documents.ToArray()) if (includeUnsaved || !d.Dirty) CloseDoc(d.Path ?? d.GetTitle());
            return true;
        }

        public void DocumentVisible(bool visible, int type) { if (visible) _hidden.Remove(type); else _hidden.Add(type); }

        public bool ReplaceReferencedDocument(string referencingDocument, string referencedDocument, string newReference)
        {
            var doc = Find(referencingDocument);
            var fromFile = doc == null;
            if (fromFile) { if (!File.Exists(referencingDocument)) return false; try { doc = SwModel.Load(referencingDocument); } catch (Exception) { return false; } doc.App = this; doc.Path = System.IO.Path.GetFullPath(referencingDocument); doc.Link(); }
            var changed = doc.ReplaceReference(referencedDocument, newReference);
            if (changed && fromFile) doc.WriteFile(doc.Path);
            return changed;
        }

        public object GetDocumentDependencies2(string document, bool traverse, bool searchflag, bool addReadOnlyInfo)
        {
            var result = new List<string>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            void Walk(string path)
            {
                SwModel doc;
                try { doc = Find(path) ?? (File.Exists(path) ? SwModel.Load(path) : null); } catch (Exception) { return; }
                if (doc == null) return;
                foreach (var r in doc.References())
                {
                    if (!seen.Add(r)) continue;
                    result.Add(System.IO.Path.GetFileName(r));
                    result.Add(r);
                    if (traverse) Walk(r);
                }
            }
            Walk(document);
            return result.Count == 0 ? null : result.ToArray();
        }

        /// <summary>
        /// An unset preference reads as an empty string, since no SOLIDWORKS defaults are held
        /// here.
        /// </summary>
        public string GetUserPreferenceStringValue(int userPreference) => StringPreferences.TryGetValue(userPreference, out var v) ? v : "";
        public bool SetUserPreferenceStringValue(int userPreference, string value) { StringPreferences[userPreference] = value; return true; }
        public bool SetUserPreferenceIntegerValue(int userPreference, int value) { IntegerPreferences[userPreference] = value; return true; }

        /// <summary>
        /// Only the close-all-except-active command does anything; any other ID still returns true
        /// without running a command.
        /// </summary>
        public bool RunCommand(int commandId, string newTitle)
        {
            if (commandId == (int)swCommands_e.swCommands_CloseAllExceptActive)
                foreach (var d in Documents.Where(d => d != Active && d.Visible).ToArray()) CloseDoc(d.Path ?? d.GetTitle());
            return true;
        }

        public object Frame() => _frame;
        public Frame IFrameObject() => _frame;
        public object GetMathUtility() => new SwMathUtility();

        /// <summary>
        /// Only PDF export data is offered; other types, such as 3D PDF, give null.
        /// </summary>
        public object GetExportFileData(int fileType) => fileType == (int)swExportDataFileType_e.swExportPdfData ? new SwExportPdfData() : null;

        public AttributeDef DefineAttribute(string name)
        {
            if (!_attrDefs.TryGetValue(name, out var def)) _attrDefs[name] = def = new SwAttributeDef { Name = name };
            return def;
        }
    }

    public class SwExportPdfData : ExportPdfData
    {
        public int Which { get; private set; } = 1;
        public string[] Sheets { get; private set; }
        public bool SetSheets(int which, object sheets) { Which = which; Sheets = sheets as string[]; return true; }
    }

    public class SwFrame : Frame
    {
        public string StatusBarText { get; private set; }
        public void SetStatusBarText(string text) => StatusBarText = text;
        /// <summary>
        /// Always 0 here, not the main window's handle as in SOLIDWORKS.
        /// </summary>
        public long GetHWndx64() => 0;
    }

    public class SwDocSpec : DocumentSpecification
    {
        public string FileName { get; set; }
        public int DocumentType { get; set; }
        public bool Silent { get; set; }
        public bool Visible { get; set; } = true;
        public int Error { get; set; }
    }
}
