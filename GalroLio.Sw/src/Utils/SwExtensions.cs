/*
 * Extension helpers over the SOLIDWORKS API for several jobs: listing components and features,
 * checking sheet metal, writing custom properties, unpacking view and sheet arrays into OutLine
 * and SheetProperties, opening documents silently or hidden, and running work on the active
 * document with command state held. GetDocType infers the document type from the file extension.
 * OpenDocEx, OpenInvisibleDoc and the assembly filter in GetAllComp all share it. The feature
 * walks are lazy iterators, so the tree is read only as the caller enumerates.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xarial.XCad.SolidWorks.Documents;

namespace GalroLio.Sw.Utils
{
    /// <summary>SOLIDWORKS 对象的扩展方法</summary>
    public static class SwExtensions
    {
        /// <summary>
        /// Casts the API's integer document type to the enum.
        /// </summary>
        public static swDocumentTypes_e GetTypeEx(this IModelDoc2 doc) => (swDocumentTypes_e)doc.GetType();

        public static IEnumerable<IComponent2> GetAllComp(this IModelDoc2 doc, bool topLevelOnly, bool includeAssemblies = true)
        {
            // Parts and drawings yield no components instead of throwing.
            if (doc is not IAssemblyDoc assDoc)
                return Enumerable.Empty<IComponent2>();
            // A null component array counts as empty; with topLevelOnly false, nested components
            // are returned too.
            return ((assDoc.GetComponents(topLevelOnly) as object[]) ?? []).OfType<IComponent2>()
                .Where(c => includeAssemblies || GetDocType(c.GetPathName()) != swDocumentTypes_e.swDocASSEMBLY);
        }

        /// <summary>
        /// This overload always includes subassemblies.
        /// </summary>
        public static IEnumerable<IComponent2> GetAllComp(this ISwDocument doc, bool topLevelOnly) => doc.Model.GetAllComp(topLevelOnly);

        public static IEnumerable<IFeature> GetTopFeatures(this IModelDoc2 doc)
        {
            // Follows the feature chain from FirstFeature through GetNextFeature until it returns
            // null.
            for (var feat = (IFeature)doc.FirstFeature(); feat != null; feat = (IFeature)feat.GetNextFeature())
                yield return feat;
        }

        public static IEnumerable<IFeature> GetAllSubFeatures(this IFeature feature)
        {
            // Depth-first, pre-order: each subfeature is yielded before its own subfeatures,
            // giving for example A, A1, A2, B.
            for (var feat = (IFeature)feature.GetFirstSubFeature(); feat != null; feat = (IFeature)feat.GetNextSubFeature())
            {
                yield return feat;
                foreach (var sub in feat.GetAllSubFeatures())
                    yield return sub;
            }
        }

        /// <summary>
        /// The first three reference planes in tree order, or fewer if the document has fewer.
        /// </summary>
        public static IEnumerable<IFeature> GetWorldRefPlaneFeat(this IModelDoc2 doc) => doc.GetTopFeatures().Where(f => f.GetTypeName2() == "RefPlane").Take(3);

        /// <summary>
        /// Matches the name exactly, case-sensitive; returns null when there is no match.
        /// </summary>
        public static IFeature FindFeat(this IModelDoc2 doc, string name) => doc.GetAllFeat().FirstOrDefault(f => f.Name == name);

        public static IFeature GetFlatPatternFeature(this IModelDoc2 doc) => doc.GetAllFeat().FirstOrDefault(f => f.GetTypeName2() == "FlatPattern");

        public static bool IsSheetMetalPart(this IModelDoc2 doc) => doc is IPartDoc && doc.GetAllFeat().Any(f => f.GetTypeName2() == "SheetMetal");

        /// <summary>
        /// Reads from the document-level manager (empty configuration name) and compares with exact
        /// string equality; a null doc gives false.
        /// </summary>
        public static bool IsSheetMetalPartByKeyValue(this IModelDoc2 doc, string key, string value)
            => doc != null && doc.Extension.get_CustomPropertyManager("").Get(key) == value;

        /// <summary>钣金厚度，单位mm</summary>
        public static bool TryGetSheetMetalThickness(this IModelDoc2 doc, out double thickness)
        {
            thickness = 0;
            if (doc is not IPartDoc)
                return false;
            // Uses the definition of the first SheetMetal feature; the API gives thickness in
            // meters.
            var data = doc.GetAllFeat().Where(f => f.GetTypeName2() == "SheetMetal").Select(f => f.GetDefinition()).OfType<ISheetMetalFeatureData>().FirstOrDefault();
            if (data == null)
                return false;
            // Converts meters to mm, rounded to three decimals, e.g. 0.0015 becomes 1.5.
            thickness = Math.Round(data.Thickness * 1000, 3);
            return true;
        }

        public static void AddCustomProperties(this IModelDoc2 doc, Dictionary<string, string> properties)
        {
            var mgr = doc.Extension.get_CustomPropertyManager("");
            foreach (var p in properties)
                mgr.Add3(p.Key, (int)swCustomInfoType_e.swCustomInfoText, p.Value ?? "", (int)swCustomPropertyAddOption_e.swCustomPropertyReplaceValue);
        }

        public static string Get(this ICustomPropertyManager mgr, string name) => mgr.GetValue(name);

        /// <summary>
        /// A view counts as flat when its orientation name is 平板型式 or its configuration name
        /// contains FLAT-PATTERN (case-sensitive); a null configuration counts as empty.
        /// </summary>
        public static bool IsFlatPatternView(this IView view)
            => view.GetOrientationName() == "平板型式" || (view.ReferencedConfiguration ?? "").Contains("FLAT-PATTERN");

        public static OutLine GetOutLineEx(this IView view)
        {
            var o = (double[])view.GetOutline();
            // The GetOutline array order is xmin, ymin, xmax, ymax.
            return new OutLine(o[0], o[1], o[2], o[3]);
        }

        public static SheetProperties GetPropertiesEx(this ISheet sheet)
        {
            var p = (double[])sheet.GetProperties2();
            // The array order is paper size, template, the two scale values, the first-angle flag
            // (nonzero means true), width and height.
            return new SheetProperties((int)p[0], (int)p[1], p[2], p[3], p[4] != 0, p[5], p[6]);
        }

        public static bool HasOpened(this ISldWorks app, string path, out IModelDoc2 doc)
        {
            // Looks the document up by the given name; when it is not open, doc is null and the
            // result is false.
            doc = app.GetOpenDocumentByName(path) as IModelDoc2;
            return doc != null;
        }

        public static IModelDoc2 OpenDocEx(this ISldWorks app, string path)
        {
            int errors = 0, warnings = 0;
            // Unknown extensions pass swDocNONE; errors and warnings are discarded, so a failure
            // shows only as a null return.
            return app.OpenDoc6(path, (int)GetDocType(path), (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);
        }

        public static IModelDoc2 OpenInvisibleDoc(this ISldWorks app, string path)
        {
            var type = (int)GetDocType(path);
            // Hides new documents of this type only for this open; the finally block restores
            // visibility even if the open throws.
            app.DocumentVisible(false, type);
            try
            {
                return app.OpenDocEx(path);
            }
            finally
            {
                app.DocumentVisible(true, type);
            }
        }

        /// <summary>
        /// An already open document is reused as it is, visible or not, and is not opened again.
        /// </summary>
        public static IModelDoc2 OpenDocBackground(this ISldWorks app, string path) => app.HasOpened(path, out var doc) ? doc : app.OpenInvisibleDoc(path);

        /// <summary>在活动文档上执行API操作，期间锁定命令状态，可选暂停特征树刷新</summary>
        public static void WithApiDocState(this ISldWorks app, Action<IModelDoc2> action, bool suspendFeatureTree = false)
        {
            var doc = app.IActiveDoc2 ?? throw new InvalidOperationException("未打开文档！");
            // Saves the previous flag and restores it afterwards instead of clearing it, so a
            // nested call keeps the outer call's locked state.
            var commandInProgress = app.CommandInProgress;
            app.CommandInProgress = true;
            if (suspendFeatureTree)
            {
                // Both the tree and its window are disabled during the action; afterwards they are
                // set back to enabled whatever their earlier state was.
                doc.FeatureManager.EnableFeatureTree = false;
                doc.FeatureManager.EnableFeatureTreeWindow = false;
            }
            try
            {
                action(doc);
            }
            finally
            {
                if (suspendFeatureTree)
                {
                    doc.FeatureManager.EnableFeatureTree = true;
                    doc.FeatureManager.EnableFeatureTreeWindow = true;
                }
                app.CommandInProgress = commandInProgress;
            }
        }

        /// <summary>
        /// Lowercasing makes the match case-insensitive, and template extensions map to their
        /// document types; a null path gives swDocNONE.
        /// </summary>
        private static swDocumentTypes_e GetDocType(string path) => Path.GetExtension(path ?? "").ToLowerInvariant() switch
        {
            ".sldprt" or ".prtdot" => swDocumentTypes_e.swDocPART,
            ".sldasm" or ".asmdot" => swDocumentTypes_e.swDocASSEMBLY,
            ".slddrw" or ".drwdot" => swDocumentTypes_e.swDocDRAWING,
            _ => swDocumentTypes_e.swDocNONE,
        };
    }

    public sealed class ComponentEqualityComparer : IEqualityComparer<IComponent2>
    {
        /// <summary>
        /// Two components are equal when their file paths match ignoring case, so two instances of
        /// one file compare equal; two null paths also match.
        /// </summary>
        public bool Equals(IComponent2 x, IComponent2 y) => string.Equals(x?.GetPathName(), y?.GetPathName(), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Paths are upper-cased before hashing, so paths that differ only in case hash alike, in
        /// line with Equals.
        /// </summary>
        public int GetHashCode(IComponent2 obj) => (obj?.GetPathName() ?? "").ToUpperInvariant().GetHashCode();
    }
}
