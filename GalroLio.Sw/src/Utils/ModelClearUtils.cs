/*
 * Strips leftover content from a SolidWorks model: equations, suppressed features, suppressed or
 * unshared sketches and, in assemblies, suppressed components together with files they no longer
 * need. ClearModel is the entry point. For an assembly it first deletes suppressed components,
 * then cleans the assembly's own top features, then edits each distinct component file in context
 * and runs the same DeleteAll pass on it. Keep lists arrive as ExcelModelParameter groups keyed by
 * component file name, where an empty key means the top document. Sketches whose names start with
 * an entry of the lazily loaded SketchNamesToSkip set survive.
 */
using GalroLio.Controls.Models;
using MiniExcelLibs;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace GalroLio.Sw.Utils
{
    internal static class ModelClearUtils
    {
        /// <summary>
        /// Cache for SketchNamesToSkip; it stays null until the getter first runs, and from then on
        /// the same set is returned for the life of the AppDomain.
        /// </summary>
        private static HashSet<string> _sketchNamesToSkip;

        public static HashSet<string> SketchNamesToSkip
        {
            get
            {
                // Loading happens once, so edits to the spreadsheet after the first access are not
                // picked up.
                if (_sketchNamesToSkip == null)
                {
                    // 默认排除项（硬编码兜底）
                    var defaults = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "轮廓线", "展开边界", "折弯标记", "工艺孔"
                    };

                    // The spreadsheet is looked up in an Assets folder next to the executing
                    // assembly file, not next to the model.
                    var xlsxPath = Path.Combine(
                        Path.GetDirectoryName(typeof(ModelClearUtils).Assembly.Location),
                        "Assets",
                        "删除草图排除项.xlsx");

                    if (File.Exists(xlsxPath))
                    {
                        // Reading starts at A2, so row 1 is skipped as a header. Without a header
                        // row MiniExcel keys each cell by its column letter, which is why the
                        // lookup below uses "A".
                        var rows = MiniExcel.Query(xlsxPath, startCell: "A2").Cast<IDictionary<string, object>>();
                        // A sheet with no rows after A2 falls back to the defaults. If rows exist
                        // but every A cell is blank, the result is an empty set and no sketch is
                        // protected by name.
                        if (rows.Any())
                        {
                            // 仅从 A 列读名称
                            var set = new HashSet<string>();
                            foreach (var row in rows.Select(row => row["A"]?.ToString()).Where(s => !string.IsNullOrEmpty(s)))
                                set.Add(row);
                            _sketchNamesToSkip = set;
                        }
                        else
                        {
                            _sketchNamesToSkip = defaults;
                        }
                    }
                    else
                    {
                        _sketchNamesToSkip = defaults;
                    }
                }
                return _sketchNamesToSkip;
            }
        }

        /// <summary>
        /// Each bool switches one cleanup category on or off. Cancellation is only checked between
        /// components, so a single document's pass runs to completion once it has started.
        /// </summary>
        public static void ClearModel(this IModelDoc2 doc, IEnumerable<IGrouping<string, ExcelModelParameter>> undeletableItems, bool equation = true,
            bool suppressedComp = true, bool suppressedFeature = true, bool sketchNotUsed = true, ILogger logger = null, CancellationToken cancellationToken = default)
        {
            // Any non-assembly document is cleaned directly as one document, using the keep-list
            // group whose key is null or empty.
            if (doc.GetTypeEx() == swDocumentTypes_e.swDocASSEMBLY)
            {
                var topFolder = Path.GetDirectoryName(doc.GetPathName());

                if (suppressedComp)
                {
                    // This runs before the feature passes, so deleted components are not
                    // enumerated and edited afterwards.
                    DeleteSuppressedComps(doc, logger);
                }
                var assDoc = doc as IAssemblyDoc;

                //退出当前编辑的模型
                if (assDoc.GetEditTarget() != null)
                {
                    // Returns from any in-context edit so that the first feature pass acts on the
                    // top assembly itself.
                    assDoc.EditAssembly();
                }

                //先以装配体为单位删除，这样装配体去除某些对象后，其下关联的部件就会更新了，否则是无变化的
                DeleteAll(doc, doc, undeletableItems.FirstOrDefault(x => string.IsNullOrEmpty(x.Key)) ?? Enumerable.Empty<ExcelModelParameter>(), equation, suppressedFeature, sketchNotUsed, onlyTopFeatures: true, logger: logger);

                // GetComponents(false) returns components at every level, not only top-level ones,
                // so subassembly children are cleaned too.
                var comps = assDoc.GetComponents(false) as object[];
                // Instances are de-duplicated by file path, so a part inserted ten times is edited
                // and cleaned once, through the first instance in GetComponents order.
                var els = comps?.OfType<IComponent2>().GroupBy(p => p.GetPathName()).Select(p => p.First()).ToArray();
                if (els == null)
                {
                    // With no components the top-level pass is the only work done.
                    return;
                }

                logger?.Information("删除子项内容：方程式，压缩特征，未引用草图");

                foreach (var comp in els)
                {
                    //有时Edit后，退出的不是辅助文档，而是顶层文档，需要判断并重新进行编辑
                    cancellationToken.ThrowIfCancellationRequested();

                    if (assDoc.GetEditTarget() != null)
                    {
                        assDoc.EditAssembly();
                    }

                    var comp2 = new Component2Wrapper(comp, topFolder);
                    logger?.Information("删除组件" + comp2.FileName + "的子项内容");
                    // The component must be the only selected item, because EditPart2 and
                    // EditAssembly act on the current selection.
                    comp2.Component.Select2(false, 0);

                    if (comp2.DocumentType == swDocumentTypes_e.swDocPART)
                    {
                        int editErrors = 0;
                        // The arguments are silent mode and allow-read-only. Any non-zero value in
                        // editErrors is treated as failure, and the component is skipped.
                        assDoc.EditPart2(true, true, ref editErrors);
                        if (editErrors != 0)
                        {
                            logger?.Error($"无法编辑组件: {comp2.FileName}");
                            continue;
                            //编辑部件失败，原因是千差万别，后面也不太需要操作改部件了，就跳过算了
                        }
                    }
                    else if (comp2.DocumentType == swDocumentTypes_e.swDocASSEMBLY)
                    {
                        assDoc.EditAssembly();
                    }
                    else
                    {
                        logger?.Error($"不支持的类型: {comp2}");
                        continue;
                    }

                    // The edit target is checked by path. If entering edit mode landed on a
                    // different document, the component is logged and skipped, so the wrong file
                    // is not cleaned.
                    var editingDoc = assDoc.IGetEditTarget2();
                    if (editingDoc == null)
                    {
                        logger?.Error("无法编辑组件: " + comp2.FileName);
                    }
                    else if (editingDoc.GetPathName() != comp2.PathName)
                    {
                        logger?.Error("无法编辑组件：" + comp2.FileName);
                    }
                    else
                    {
                        // The keep list is the group whose key equals the component's file name,
                        // ignoring case. The top document is passed along so that selections can
                        // be cleared and deletions resolved in both documents.
                        DeleteAll(editingDoc, doc, undeletableItems.FirstOrDefault(x => comp2.FileName.Equals(x.Key, StringComparison.OrdinalIgnoreCase)) ?? Enumerable.Empty<ExcelModelParameter>(), equation, suppressedFeature, sketchNotUsed, logger: logger);
                    }
                }
                if (assDoc.GetEditTarget() != null)
                {
                    //该部件文档有删除动作，需要连带装配体的一起进行更新，在上一步已经Edit了Part后，这一步直接EditAssembly即可
                    assDoc.EditAssembly();
                }
            }
            else
            {
                DeleteAll(doc, doc, undeletableItems.FirstOrDefault(x => string.IsNullOrEmpty(x.Key)) ?? Enumerable.Empty<ExcelModelParameter>(), equation, suppressedFeature, sketchNotUsed, logger: logger);
            }
        }

        /// <summary>
        /// Equations are handled first, then features and sketches, and each stage is gated by its
        /// flag. The attribute lets .NET Framework catch blocks on this path see
        /// AccessViolationException raised through COM.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private static void DeleteAll(IModelDoc2 editingDoc, IModelDoc2 topDoc, IEnumerable<ExcelModelParameter> undeletableItems, bool equation, bool suppressedFeature, bool sketchNotUsed, bool onlyTopFeatures = false, ILogger logger = null)
        {
            // Used only as the prefix of log messages.
            var compName = Path.GetFileName(editingDoc.GetPathName());

            if (equation)
            {
                DeleteEquations(editingDoc, undeletableItems, compName, logger);
            }

            if (suppressedFeature || sketchNotUsed)
            {
                DeleteFeaturesAndSketches(editingDoc, topDoc, undeletableItems, suppressedFeature, sketchNotUsed, onlyTopFeatures, compName, logger);
            }
        }

        private static void DeleteEquations(IModelDoc2 editingDoc, IEnumerable<ExcelModelParameter> undeletableItems, string compName, ILogger logger)
        {
            var equationMgr = editingDoc.GetEquationMgr();
            // Turning off automatic rebuild stops every single deletion from triggering a rebuild
            // of the model.
            equationMgr.AutomaticRebuild = false;
            var equationCount = equationMgr.GetCount();
            var deleted = 0;
            // Iterating from the last index down means deleting index i never shifts an equation
            // that has not been visited yet. With three equations the order is 2, 1, 0.
            for (int i = equationCount - 1; i >= 0; i--)
            {
                try
                {
                    var equation = equationMgr.get_Equation(i);
                    if (string.IsNullOrEmpty(equation))
                    {
                        continue;
                    }

                    // The name is the trimmed text before the first '=', kept exactly as written,
                    // quotes included. The comparison below is exact and case-sensitive.
                    var paramName = equation.Split('=')[0].Trim();
                    if (undeletableItems.Any(p => p.ParameterType == "全局变量" && p.ParameterName == paramName))
                    {
                        continue;
                    }

                    equationMgr.Delete(i);
                    deleted++;
                }
                catch (Exception ex)
                {
                    // A failure on one index is logged, and the loop continues with the next lower
                    // index.
                    logger?.Warning($"{compName} 删除方程式[{i}]失败：{ex.Message}");
                }
            }
            if (deleted > 0)
            {
                logger?.Information($"{compName} 删除方程式{deleted}个");
            }
        }

        /// <summary>
        /// Compared against GetTypeName2. Features of these types are never deleted, even when they
        /// are suppressed.
        /// </summary>
        private static readonly HashSet<string> _featureTypesToSkip = new HashSet<string>
        {
            "TemplateFlatPattern", "FlatPattern",     // 平板型式
            "AmbientLight", "DirectionLight", "PointLight", "SpotLight", // 光源
        };

        /// <summary>
        /// 遍历特征，分离出草图和特征两批，然后逐个删除。
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private static void DeleteFeaturesAndSketches(IModelDoc2 editingDoc, IModelDoc2 topDoc, IEnumerable<ExcelModelParameter> undeletableItems,
            bool suppressedFeature, bool sketchNotUsed, bool onlyTopFeatures, string compName, ILogger logger)
        {
            // Both documents are cleared so a leftover selection in either one is not swept into a
            // later delete.
            topDoc.ClearSelection();
            editingDoc.ClearSelection();

            // The top-assembly pass looks only at top features. Component passes enumerate through
            // BendUtils.GetAllFeat.
            var features = onlyTopFeatures
                ? editingDoc.GetTopFeatures()
                : BendUtils.GetAllFeat(editingDoc);

            var sketchFeatures = new List<IFeature>();
            var normalFeatures = new List<IFeature>();
            // Worked out once per document; the check walks the features again through GetAllFeat.
            var isSheetMetal = IsSheetMetalDoc(editingDoc);

            foreach (IFeature feature in features)
            {
                // 必保留
                if (undeletableItems.Any(p => p.ParameterType == "特征" && p.ParameterName == feature.Name))
                    continue;

                // 跳过特定类型（平面型式、光源）
                string typeName;
                // A feature whose type cannot be read is skipped rather than ending the walk.
                try { typeName = feature.GetTypeName2(); }
                catch (COMException) { continue; }
                catch (AccessViolationException) { continue; }
                if (_featureTypesToSkip.Contains(typeName)) continue;

                // When sketchNotUsed is false, sketches fall through to the suppressedFeature
                // branch, so a suppressed sketch can still be deleted there as an ordinary
                // feature.
                if (typeName == "ProfileFeature" && sketchNotUsed)
                {
                    // 跳过白名单草图
                    if (SketchNamesToSkip.Any(feature.Name.StartsWith)) continue;

                    bool suppressed;
                    try { suppressed = feature.IsSuppressed(); }
                    catch { continue; }

                    // 压缩的草图直接删除
                    if (suppressed)
                    {
                        sketchFeatures.Add(feature);
                        continue;
                    }
                    // 未压缩的草图：未被共享才删除
                    try
                    {
                        // An unsuppressed sketch is queued only when IsShared returns false. The
                        // null check covers features that yield no sketch object.
                        var sk = (Sketch)feature.GetSpecificFeature2();
                        if (sk != null && !sk.IsShared())
                            sketchFeatures.Add(feature);
                    }
                    catch (COMException) { /* 特征已失效 */ }
                    catch (AccessViolationException) { /* 已损坏特征，跳过 */ }
                }
                else if (suppressedFeature)
                {
                    // 只处理已压缩的特征
                    bool suppressed;
                    try { suppressed = feature.IsSuppressed(); }
                    catch { continue; }
                    if (!suppressed) continue;

                    // 钣金件中与平板型式相关的压缩特征保留
                    if (isSheetMetal && IsRelatedToFlatPattern(feature))
                        continue;
                    normalFeatures.Add(feature);
                }
            }

            //逐个删除：先删特征，再删草图
            DeleteFeaturesOneByOne(editingDoc, topDoc, normalFeatures, compName, "特征", logger);
            // Both lists were built before any deletion. An item made invalid by an earlier delete
            // is caught by the Name read or the Select2 failure in the loop below.
            DeleteFeaturesOneByOne(editingDoc, topDoc, sketchFeatures, compName, "草图", logger);
        }

        /// <summary>
        /// 逐个选中并删除特征。标记 HandleProcessCorruptedStateExceptions，
        /// 以便捕获已损坏特征引起的 AccessViolationException。
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private static void DeleteFeaturesOneByOne(IModelDoc2 editingDoc, IModelDoc2 topDoc,
            List<IFeature> features, string compName, string featureKind, ILogger logger)
        {
            foreach (var feature in features)
            {
                try
                {
                    string name;
                    // Reading Name serves as a liveness check: a feature already removed by an
                    // earlier delete throws here and is skipped.
                    try { name = feature.Name; }
                    catch { continue; } // 特征已失效

                    // Both documents are cleared so Select2 with append false leaves exactly this
                    // feature selected.
                    editingDoc.ClearSelection();
                    topDoc.ClearSelection();
                    if (!feature.Select2(false, 0))
                    {
                        logger?.Warning($"{compName} 无法选中{featureKind}：{name}，跳过");
                        continue;
                    }
                    logger?.Information($"{compName} 删除{featureKind} {name}");

                    // During in-context editing the selection can end up in either the edited
                    // document or the top assembly, so whichever one holds it performs the delete.
                    // DeleteSelection(false) deletes without a confirmation prompt. If neither
                    // document holds a selection, nothing is deleted and nothing is logged.
                    if (editingDoc.ISelectionManager.GetSelectedObjectCount() > 0)
                        editingDoc.DeleteSelection(false);
                    else if (topDoc.ISelectionManager.GetSelectedObjectCount() > 0)
                        topDoc.DeleteSelection(false);
                }
                catch (AccessViolationException)
                {
                    logger?.Warning($"{compName} 删除{featureKind}时发生内存访问异常，已跳过");
                }
                catch (COMException ce)
                {
                    logger?.Warning($"{compName} 删除{featureKind}失败：{ce.Message}");
                }
                catch (Exception ex)
                {
                    logger?.Warning($"{compName} 删除{featureKind}失败：{ex.Message}");
                }
            }
        }

        /// <summary>
        /// 判断当前文档是否是钣金件：遍历特征看是否含钣金特征，含则视为钣金件。
        /// </summary>
        private static bool IsSheetMetalDoc(IModelDoc2 doc)
        {
            try
            {
                var feats = BendUtils.GetAllFeat(doc);
                // Returns true at the first feature of any of the three sheet-metal types. An
                // unreadable feature counts as a non-match, and a failure of the whole walk
                // returns false.
                return feats.Any(f =>
                {
                    try { var t = f.GetTypeName2(); return t == "SheetMetal" || t == "TemplateSheetMetal" || t == "SMBaseFlange"; }
                    catch { return false; }
                });
            }
            catch { return false; }
        }

        /// <summary>
        /// 判断一个特征是否与钣金平板型式相关。
        /// 命中条件（任一）：
        /// 1. 特征 TypeName 为 "TemplateFlatPattern" / "FlatPattern"
        /// 2. 特征名含 "平板型式"
        /// 在特征管理器中隐藏的特征不算。
        /// </summary>
        public static bool IsRelatedToFlatPattern(IFeature feature)
        {
            try
            {
                // The hidden check comes first, so a hidden FlatPattern feature returns false. Any
                // exception also ends in false.
                if (feature.GetUIState((int)swUIStates_e.swIsHiddenInFeatureMgr))
                    return false;

                var typeName = feature.GetTypeName2();
                if (typeName == "TemplateFlatPattern" || typeName == "FlatPattern")
                    return true;

                var name = feature.Name;
                if (name != null && name.Contains("平板型式"))
                    return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// 判断一个特征是否是展开相关的 UiBend 特征。
        /// 命中条件：TypeName == "UiBend"，或名字含 "展开"/"展平"；在特征管理器中隐藏的不算。
        /// </summary>
        public static bool IsUiBend(IFeature feature)
        {
            try
            {
                // A UiBend type, or a name containing either text, counts as a match only when the
                // feature is not hidden in the feature manager. Any exception returns false.
                if (feature.GetTypeName2().Equals("UiBend"))
                {
                    if (feature.GetUIState((int)swUIStates_e.swIsHiddenInFeatureMgr)) return false;
                    return true;
                }
                // 也接受名字含 "展开" 的特殊形式
                var name = feature.Name;
                if (name != null)
                {
                    if (name.Contains("展开") || name.Contains("展平"))
                    {
                        if (feature.GetUIState((int)swUIStates_e.swIsHiddenInFeatureMgr)) return false;
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Selects every suppressed component with append true, then deletes them all in one
        /// DeleteSelections call. It then removes from disk any file that no remaining component
        /// references.
        /// </summary>
        private static void DeleteSuppressedComps(IModelDoc2 doc, ILogger logger = null)
        {
            var assDoc = doc as IAssemblyDoc;
            var comps = assDoc.GetComponents(false) as object[];
            var els = comps?.OfType<IComponent2>().ToArray();
            if (els == null)
            {
                return;
            }

            logger?.Information("准备删除压缩组件");
            doc.ClearSelection();
            // Paths are compared ignoring case, so the logged count is the number of distinct
            // files, not instances. Three suppressed instances of one part count as 1.
            var deletedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var comp in els)
            {
                if (comp.GetSuppression2() == (int)swComponentSuppressionState_e.swComponentSuppressed)
                {
                    var compPath = comp.GetPathName();
                    logger?.Information("将要删除压缩组件：" + Path.GetFileName(compPath));
                    comp.Select2(true, 0);
                    deletedFiles.Add(compPath);
                }
            }
            if (deletedFiles.Count == 0)
            {
                logger?.Information("没有需要删除的压缩组件");
                // Returning here avoids calling DeleteSelections with an empty selection.
                return;  // 没有压缩组件，无需后续检查
            }
            assDoc.DeleteSelections(0);
            logger?.Information($"压缩组件删除完成！共删除 {deletedFiles.Count} 个");
            logger?.Information("准备删除未被引用文件");
            // Components are queried again after the deletion, so the list holds only files still
            // used by instances that were not suppressed.
            var remainingFiles = (assDoc.GetComponents(false) as object[])
                ?.OfType<IComponent2>().Select(c => c.GetPathName()).ToList();
            // If the components can no longer be read as an array, the method returns here and
            // removes no files from disk.
            if (remainingFiles == null) return;  // 无子组件
            //压缩组件引用的文件，不再被装配体引用的还需删掉
            foreach (var file in deletedFiles)
            {
                // A file is deleted only when no remaining component has the same path, ignoring
                // case. A part with one suppressed and one active instance is kept.
                if (remainingFiles.FindIndex(c => c.Equals(file, StringComparison.OrdinalIgnoreCase)) < 0)
                {
                    TryDeleteFileAndDrawing(file, logger);
                }
            }
            logger?.Information("未被引用文件删除完成！");
        }

        /// <summary>
        /// Deletes the file itself and then one drawing with the same base name. The drawing step
        /// runs only if the file existed, and it still runs when deleting the file failed.
        /// </summary>
        private static void TryDeleteFileAndDrawing(string filePath, ILogger logger)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                    logger?.Information("已删除文件：" + Path.GetFileName(filePath));
                }
                catch (Exception ex)
                {
                    logger?.Warning("删除文件失败：" + Path.GetFileName(filePath) + "，" + ex.Message);
                }
                foreach (var drwExt in new[] { ".SLDDRW", ".slddrw", ".Slddrw" })
                {
                    // Only the extension is replaced, so A.SLDPRT becomes A.SLDDRW in the same
                    // folder.
                    var drwPath = Path.ChangeExtension(filePath, drwExt);
                    if (File.Exists(drwPath))
                    {
                        try
                        {
                            File.Delete(drwPath);
                            logger?.Information("已删除工程图：" + Path.GetFileName(drwPath));
                        }
                        catch (Exception ex)
                        {
                            logger?.Warning("删除工程图失败：" + Path.GetFileName(drwPath) + "，" + ex.Message);
                        }
                        // The loop stops at the first variant that exists, so at most one drawing
                        // delete is attempted for each file.
                        break; // 只需删第一个找到的工程图（优先后缀）
                    }
                }
            }
        }
    }
}
