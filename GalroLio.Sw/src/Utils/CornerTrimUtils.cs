/*
 * Computes a corner relief diameter from the add-in settings and writes it into a named global
 * variable in the equations of sheet metal parts. UpdateCornerReliefForAssembly is the entry point
 * for both parts and assemblies. A part goes straight to UpdateCornerReliefGlobalVar. An assembly
 * has each qualifying sheet metal model passed to that same method, once per file.
 * UpdateCornerReliefGlobalVar reads the settings from GalroLioIoc, derives the diameter and hands
 * it to UpdateGlobalVariable, which edits the matching equation in place.
 */
using GalroLio.Controls;
using GalroLio.Controls.ViewModels;
using Serilog;
using Serilog.Events;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xarial.XCad.Base;
using Xarial.XCad.Documents;
using Xarial.XCad.SolidWorks;

namespace GalroLio.Sw.Utils
{
    /// <summary>
    /// 边角剪裁辅助工具：负责更新全局变量
    /// </summary>
    internal static class CornerTrimUtils
    {
        /// <summary>
        /// The equation's left side holds this name in double quotes, so matching compares against
        /// the quoted form.
        /// </summary>
        private const string GlobalVarName = "工艺孔";

        /// <summary>
        /// A null document throws, but a document that is not sheet metal returns silently with no
        /// change.
        /// </summary>
        public static void UpdateCornerReliefGlobalVar(IModelDoc2 doc, ILogger logger = null, CancellationToken cancellationToken = default)
        {
            if (doc == null)
                throw new ArgumentNullException(nameof(doc));
            if (!doc.IsSheetMetalPart())
                return;

            var settings = GalroLioIoc.Default.GetService<SettingsViewModel>();
            if (settings == null)
            {
                logger?.Error("无法获取设置信息");
                return;
            }

            double cornerReliefDiameterMm;
            // Any option other than these two returns without touching the equations.
            switch (settings.FlangeDrawingHoleOptions)
            {
                case FlangeDrawingHoleOptions.FixedDiameter:
                    cornerReliefDiameterMm = settings.CornerReliefFixedDiameter;
                    logger?.Information($"边角剪裁使用固定直径: {cornerReliefDiameterMm}mm");
                    break;
                case FlangeDrawingHoleOptions.ThicknessRelative:
                    if (!doc.TryGetSheetMetalThickness(out var thickness))
                    {
                        logger?.Warning("无法获取钣金厚度，跳过边角剪裁全局变量更新");
                        return;
                    }

                    // For example, a thickness of 2 with a ratio of 1.5 gives a diameter of 3.
                    cornerReliefDiameterMm = thickness * settings.CornerReliefThicknessRatio;
                    logger?.Information($"边角剪裁使用厚度倍数: {settings.CornerReliefThicknessRatio}, 厚度: {thickness}mm, 直径: {cornerReliefDiameterMm}mm");
                    break;
                default:
                    return;
            }

            // Cancellation is checked only after the diameter is known and before any equation is
            // written.
            if (cancellationToken.IsCancellationRequested)
                return;

            UpdateGlobalVariable(doc, cornerReliefDiameterMm, logger);
        }

        /// <summary>
        /// 更新零件或装配体中各钣金件的工艺孔全局变量
        /// </summary>
        public static void UpdateCornerReliefForAssembly(IModelDoc2 doc, ILogger logger = null, CancellationToken cancellationToken = default)
        {
            if (doc == null)
                throw new ArgumentNullException(nameof(doc));

            // Document types other than part or assembly, such as drawings, do nothing.
            var docType = doc.GetTypeEx();
            if (docType == swDocumentTypes_e.swDocPART)
            {
                UpdateCornerReliefGlobalVar(doc, logger, cancellationToken);
            }
            else if (docType == swDocumentTypes_e.swDocASSEMBLY)
            {
                var settings = GalroLioIoc.Default.GetService<SettingsViewModel>();
                if (settings == null)
                    return;

                // Repeats the option check so that an assembly whose option yields no diameter
                // skips the whole component scan.
                if (settings.FlangeDrawingHoleOptions != FlangeDrawingHoleOptions.FixedDiameter
                    && settings.FlangeDrawingHoleOptions != FlangeDrawingHoleOptions.ThicknessRelative)
                    return;

                logger?.Information("开始更新钣金件工艺孔全局变量...");

                // Virtual components are excluded, and each remaining model must pass both the
                // property-based check and IsSheetMetalPart.
                var sheetMetalParts = doc.GetAllComp(false, false)
                    .Where(c =>
                    {
                        if (c.IsVirtual) return false;
                        var model = c.IGetModelDoc();
                        return model != null && model.IsSheetMetalPartByKeyValue("零件类别", "钣金件") && model.IsSheetMetalPart();
                    })
                    .ToArray();

                // Several component instances can share one file, and this set, compared
                // case-insensitively, makes each file update only once.
                var processedPaths = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (var comp in sheetMetalParts)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    var model = comp.IGetModelDoc();
                    if (model == null)
                        continue;

                    var docPath = model.GetPathName();
                    if (!processedPaths.Add(docPath))
                        continue;

                    // A failure in one component is logged and the loop goes on with the next
                    // component.
                    try
                    {
                        UpdateCornerReliefGlobalVar(model, logger, cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        logger?.Error(ex, $"处理组件 {Path.GetFileName(docPath)} 时出错");
                    }
                }

                logger?.Information("工艺孔全局变量更新完成！");
            }
        }

        private static void UpdateGlobalVariable(IModelDoc2 doc, double diameterMm, ILogger logger)
        {
            try
            {
                var equationMgr = doc.GetEquationMgr();
                int eqCount = equationMgr.GetCount();
                string targetName = $"\"{GlobalVarName}\"";

                for (int j = 0; j < eqCount; j++)
                {
                    if (equationMgr.get_GlobalVariable(j))
                    {
                        // The text is split on '=', for example "\"name\"=3'mm" gives the pieces
                        // "\"name\"" and "3'mm".
                        string[] eqParts = equationMgr.get_Equation(j).Split('=');
                        if (eqParts[0].Trim() == targetName)
                        {
                            // With "3'mm" the apostrophe split yields exactly two pieces, so "mm"
                            // is kept as the unit. With no apostrophe, or with more than one, the
                            // unit is empty.
                            string unit = eqParts.Length > 1 && eqParts[1].Split('\'') is { Length: 2 } units ? units[1] : string.Empty;
                            string newEq = $"\"{GlobalVarName}\"={diameterMm}'{unit}";
                            equationMgr.set_Equation(j, newEq);

                            // Rereads the equation to confirm the write was accepted. The outcome
                            // only decides which message is logged.
                            if (equationMgr.get_Equation(j) == newEq)
                            {
                                logger?.Information($"已更新全局变量 \"{GlobalVarName}\" = {diameterMm}mm");
                            }
                            else
                            {
                                logger?.Warning($"更新全局变量 \"{GlobalVarName}\" 失败");
                            }
                            // Runs after both success and failure, and the early return means only
                            // the first matching global variable is handled.
                            equationMgr.AutomaticRebuild = true;
                            return;
                        }
                    }
                }

                logger?.Debug($"未找到全局变量 \"{GlobalVarName}\"，跳过");
            }
            catch (Exception ex)
            {
                // Exceptions are logged as warnings and not rethrown, so callers never see them.
                logger?.Warning($"更新全局变量时出错: {ex.Message}");
            }
        }

    }
}
