/*
 * Prepares SolidWorks models for parameter-driven updates and pushes results into them. For
 * sheet-metal parts it switches to a flat-pattern configuration and then a default one,
 * unsuppresses flat-pattern and bend features, rebuilds after changes, and finally restores the
 * previous configuration and active document. For assemblies it can refresh unfold and bounding
 * sizes, and it can open suppressed components in the background recursively, returning their
 * paths so CloseActiveSuppressedComps can close them afterwards. Parameter results are evaluated,
 * applied per component group and then used to set configuration or suppression state, each loop
 * honouring both the cancellation token and the progress cancel flag. The parameter context is
 * stored as a JSON attribute on the document, which the bend-table export later reads back to fill
 * an Excel template.
 */
using GalroLio.Client;
using GalroLio.Client.Models;
using GalroLio.Controls;
using GalroLio.Controls.Services;
using GalroLio.Controls.UIProperties;
using GalroLio.Controls.Utils;
using GalroLio.Controls.ViewModels;
using GalroLio.Sw.Controls;
using GalroLio.Sw.Properties;
using GalroLio.Sw.Utils;
using Microsoft.Extensions.DependencyInjection;
using MiniExcelLibs;
using MiniExcelLibs.OpenXml;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Xarial.XCad.SolidWorks;
using LogLevel = Serilog.Events.LogEventLevel;
using MessageBox = System.Windows.MessageBox;
using Sheet = GalroLio.Client.Models.Sheet;

namespace GalroLio.Sw
{
    public sealed partial class GalroLioAddin : SwAddInEx, IHostApplication, ISwTemplatesService
    {
        /// <summary>
        /// Needs one configuration whose name contains "FLAT-PATTERN" and another without it,
        /// otherwise it returns untouched; for names ["Default", "Default-FLAT-PATTERN"] the flat
        /// config is the second and the default is the first non-matching name in array order.
        /// </summary>
        private void UnsuppressFlatPatternsInFlatConfigs(IModelDoc2 compDoc, ILogger? logger)
        {
            string[] configNames = (string[])compDoc.GetConfigurationNames();
            string? flatPatternConfigName = configNames.FirstOrDefault(c => c.Contains("FLAT-PATTERN"));
            if (flatPatternConfigName == null)
                return;

            string? defaultConfigName = configNames.FirstOrDefault(c => !c.Contains("FLAT-PATTERN"));
            if (defaultConfigName == null)
                return;

            // 备份当前配置
            string docName = compDoc.GetTitle();
            // The active configuration is captured before any switching so the finally block can
            // put it back; if there is none, no restore happens.
            string? configName = compDoc.ConfigurationManager.ActiveConfiguration?.Name;
            bool modified = false;
            string docPath = compDoc.GetPathName();
            // Captured before anything is opened or activated, so the finally block closes the
            // document only if this method brought it to the front.
            bool wasActive = GetActiveDoc().Equals(docPath, StringComparison.OrdinalIgnoreCase);
            try
            {
                // Without a flat-pattern folder the document is opened (when not already open) and
                // activated before switching configuration.
                IFlatPatternFolder? flatPatternFolder = compDoc.FeatureManager.GetFlatPatternFolder() as IFlatPatternFolder;
                if (flatPatternFolder == null)
                {
                    if (!Application.Sw.HasOpened(docPath, out _))
                        Application.Sw.OpenDocEx(docPath);
                    Activate(docPath);
                }

                // An early return here still runs the finally block, so configuration restore and
                // closing happen on every exit path.
                if (!compDoc.ShowConfiguration2(flatPatternConfigName))
                {
                    logger?.Warning("无法切换到展开配置：" + docName + " - " + flatPatternConfigName);
                    return;
                }

                // The tree is enabled and rebuilt before GetAllFeat so the feature list reflects
                // the flat-pattern configuration just shown.
                compDoc.FeatureManager.EnableFeatureTreeWindow = true;
                compDoc.FeatureManager.EnableFeatureTree = true;

                RebuildFeatureManager(compDoc);

                var bendFeatures = compDoc.GetAllFeat().Where(ModelClearUtils.IsRelatedToFlatPattern).ToArray();
                foreach (var feat in bendFeatures)
                {
                    try
                    {
                        if (feat.IsSuppressed())
                        {
                            // Select by name with append set to true, then EditUnsuppress2 acts on
                            // that selection.
                            compDoc.Extension.SelectByID2(feat.Name, "BODYFEATURE", 0, 0, 0, true, 0, null, 0);
                            if (compDoc.EditUnsuppress2())
                            {
                                logger?.Information("解压缩平板型式：" + docName + ", 特征：" + feat.Name + ", 配置：" + flatPatternConfigName);
                                modified = true;
                            }
                        }

                        // Bend sub-features are selected together after clearing the selection, so
                        // one EditUnsuppress2 call handles them all; a failed select is only
                        // logged and the remaining ones are still selected.
                        var rollings = feat.GetAllSubFeatures().Where(ModelClearUtils.IsUiBend).ToArray();
                        compDoc.ClearSelection2(true);
                        foreach (var rolling in rollings)
                        {
                            try
                            {
                                compDoc.Extension.SelectByID2(rolling.Name, "BODYFEATURE", 0, 0, 0, true, 0, null, 0);
                            }
                            catch (Exception ex)
                            {
                                logger?.Warning("处理平板型式特征失败：" + docName + ", 特征：" + rolling.Name + ", " + ex.Message);
                            }
                        }
                        // Unsuppress is attempted only when at least one bend was actually
                        // selected, and the selection is cleared afterwards so it cannot leak into
                        // the next feature.
                        if (compDoc.ISelectionManager.GetSelectedObjectCount() > 0)
                        {
                            if (compDoc.EditUnsuppress2())
                            {
                                logger?.Information("解压缩展平特征：" + docName + ", 配置：" + flatPatternConfigName);
                                modified = true;
                            }
                            compDoc.ClearSelection2(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger?.Warning("处理平板型式特征失败：" + docName + ", 特征：" + feat.Name + ", " + ex.Message);
                    }
                    // modified stays true once set, so after the first change a rebuild follows
                    // every remaining feature in this loop.
                    if (modified)
                        RebuildFeatureManager(compDoc);
                }

                // Second pass in the default configuration touches only bend sub-features, not the
                // parent feature, and uses EditUnsuppressDependent2, which also unsuppresses
                // features that depend on the selection.
                if (!compDoc.ShowConfiguration2(defaultConfigName))
                {
                    logger?.Warning("无法切换到默认配置：" + docName + " - " + defaultConfigName);
                    return;
                }
                // Rebuild after switching so the feature list below comes from the default
                // configuration.
                RebuildFeatureManager(compDoc);

                var defaultConfigBendFeatures = compDoc.GetAllFeat().Where(ModelClearUtils.IsRelatedToFlatPattern).ToArray();
                foreach (var feat in defaultConfigBendFeatures)
                {
                    try
                    {
                        var rollings = feat.GetAllSubFeatures().Where(ModelClearUtils.IsUiBend).ToArray();
                        compDoc.ClearSelection2(true);
                        foreach (var rolling in rollings)
                        {
                            try
                            {
                                compDoc.Extension.SelectByID2(rolling.Name, "BODYFEATURE", 0, 0, 0, true, 0, null, 0);
                            }
                            catch (Exception ex)
                            {
                                logger?.Warning("处理平板型式特征失败：" + docName + ", 特征：" + rolling.Name + ", " + ex.Message);
                            }
                        }
                        if (compDoc.ISelectionManager.GetSelectedObjectCount() > 0)
                        {
                            if (compDoc.EditUnsuppressDependent2())
                            {
                                logger?.Information("解压缩展平特征：" + docName + ", 配置：" + defaultConfigName);
                                modified = true;
                            }
                            compDoc.ClearSelection2(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger?.Warning("处理平板型式特征失败：" + docName + ", 特征：" + feat.Name + ", 配置：" + defaultConfigName + ", " + ex.Message);
                    }
                }
            }
            finally
            {
                // 恢复之前的配置
                if (configName != null)
                {
                    // Switches back only when the active configuration differs, avoiding a
                    // needless configuration change.
                    if (compDoc.ConfigurationManager.ActiveConfiguration?.Name != configName)
                    {
                        compDoc.ShowConfiguration2(configName);
                    }
                }
                // A final rebuild after restoring, so the model shown reflects the unsuppressed
                // features.
                if (modified)
                    RebuildFeatureManager(compDoc);
                // The document is closed only when it was not active at the start and is active
                // now, leaving documents the user already had in front open.
                string activeDoc = GetActiveDoc();
                // 关闭打开（之前就是活动文档的不关）
                if (!wasActive && activeDoc.Equals(docPath, StringComparison.OrdinalIgnoreCase))
                    CloseDoc(docPath);
            }
        }

        /// <summary>
        /// Shared rebuild step: ForceRebuild3(false) rebuilds all features rather than only
        /// top-level ones, then the feature tree and graphics are refreshed so later feature
        /// queries and the display match.
        /// </summary>
        private static void RebuildFeatureManager(IModelDoc2 compDoc)
        {
            compDoc.ForceRebuild3(false);
            compDoc.FeatureManager.UpdateFeatureTree();
            compDoc.GraphicsRedraw2();
        }

        /// <summary>
        /// Does nothing unless the settings view model is registered and IsRefreshUnfoldSize is
        /// true; a missing service yields null, which also returns. Only assemblies are handled,
        /// and any exception is logged rather than rethrown.
        /// </summary>
        private void RefreshUnfoldBoundingSize(IModelDoc2 doc, ILogger? logger)
        {
            try
            {
                var autoUpdate = GalroLioIoc.Default.GetService<SettingsViewModel>()?.IsRefreshUnfoldSize;
                if (autoUpdate != true)
                {
                    return;
                }
                if (doc is not IAssemblyDoc)
                {
                    logger?.Warning("无法更新展开尺寸~");
                    return;
                }
                var comparer = new ComponentEqualityComparer();
                // Keeps non-virtual components whose model has custom property "零件类别" equal to
                // "钣金件", deduplicated by ComponentEqualityComparer so shared parts are refreshed
                // once.
                var comps = doc.GetAllComp(false, false)
                    .Where(c => !c.IsVirtual && c?.IGetModelDoc()?.IsSheetMetalPartByKeyValue("零件类别", "钣金件") == true)
                    .Distinct(comparer);
                foreach (var comp in comps)
                {
                    // Bounding size is refreshed before unfold size for each component.
                    RefreshBoundingSize(comp);
                    RefreshUnfoldSize(comp.IGetModelDoc());
                }
                logger?.Information("已更新所有钣金件展开尺寸和外形尺寸！");
            }
            catch (Exception ex)
            {
                logger?.Error(ex, "更新展开尺寸和外形尺寸错误");
            }
        }

        /// <summary>
        /// Closes every path collected by SilentOpenSuppressedComponent, in the order they were
        /// opened (parents before their children).
        /// </summary>
        private void CloseActiveSuppressedComps(List<string> openedDocs)
        {
            foreach (var item in openedDocs)
            {
                Application.Sw.CloseDoc(item);
            }
        }

        /// <summary>
        /// Only assemblies are scanned; each suppressed component whose file exists is opened in
        /// the background and recorded, and opened sub-assemblies are scanned recursively with
        /// their paths appended. Distinct applies only within one level.
        /// </summary>
        private void SilentOpenSuppressedComponent(IModelDoc2 doc, out List<string> openedDocs)
        {
            openedDocs = [];
            if (doc.GetTypeEx() != swDocumentTypes_e.swDocASSEMBLY)
            {
                return;
            }
            var referenceComps = doc.GetAllComp(false, true).Where(c => c.GetSuppression() == (int)swComponentSuppressionState_e.swComponentSuppressed)
                .Select(c => c.GetPathName()).Distinct().Where(File.Exists);
            foreach (var referenceComp in referenceComps)
            {
                var refDoc = Application.Sw.OpenDocBackground(referenceComp);
                if (refDoc != null)
                {
                    openedDocs.Add(referenceComp);
                }
                if (refDoc != null && refDoc.GetTypeEx() == swDocumentTypes_e.swDocASSEMBLY)
                {
                    SilentOpenSuppressedComponent(refDoc, out var childList);
                    openedDocs.AddRange(childList);
                }
            }
        }

        /// <summary>
        /// Evaluates each expression through the context and stores it in Value. A cancelled token
        /// throws OperationCanceledException, while the progress cancel flag returns quietly and
        /// leaves later values unchanged.
        /// </summary>
        private void SolveParametersForComponent(IProgressExtend? progressExtend, IEnumerable<ExpressionResult> parametersForComponent, SwParameterUpdaterContext context, ILogger? logger, CancellationToken cancellationToken)
        {
            foreach (var p in parametersForComponent)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (progressExtend?.IsCancel == true)
                    return;
                logger?.Information("更新 " + p.ModelParameter.Expression + " 中...");
                p.Value = context.GetValueOfSpecifiedComponent(p.ModelParameter.Expression);
            }
        }

        private static void UpdateParameterGroup(IProgressExtend? progressExtend, IEnumerable<ExpressionResult> parameters, SwParameterUpdaterContext context, ILogger? logger, CancellationToken cancellationToken)
        {
            logger?.Information("更新参数中...");
            // Grouping by ComponentName hands UpdateGroup all parameters of one component at once.
            foreach (var group in parameters.GroupBy(p => p.ModelParameter.ComponentName))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (progressExtend?.IsCancel == true)
                    return;
                context.UpdateGroup(group);
            }
        }

        private static void UpdateSuppressedState(IProgressExtend? progressExtend, IEnumerable<ExpressionResult> parameters, SwParameterUpdaterContext context, ILogger? logger, CancellationToken cancellationToken)
        {
            logger?.Information("更新配置和压缩状态中...");
            // Groups are passed on only if they contain a parameter of type "零件" or "配置".
            foreach (var group in parameters.GroupBy(p => p.ModelParameter.ComponentName))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // break rather than return, so the completion message is still logged after a
                // progress cancel.
                if (progressExtend?.IsCancel == true)
                    break;
                if (group.Any(p => p.ModelParameter.ParameterType == "零件" || p.ModelParameter.ParameterType == "配置"))
                    context.UpdateConfigOrSuppressedState(group);
            }
            logger?.Information("配置和压缩状态更新完成！");
        }

        private void WriteParametersToSw(IModelDoc2 doc, SwTemplateModelDataItem templateModelDataItem, ParameterContext parameterContext)
        {
            // Only inputs with a non-null Id are stored; ToDictionary throws if two inputs share
            // an Id.
            GarnoDorModelDataContext dataContext = new()
            {
                SwTemplateModelDataItem = templateModelDataItem,
                ExcelInputParameter = parameterContext.ExcelInputParameters,
                ExcelModelParameter = parameterContext.ModelParameters,
                ExcelConfigParameter = parameterContext.ExcelConfigParameter,
                Inputs = parameterContext.InputParameters.Where(p => p.Id != null).ToDictionary(p => p.Id!, p => p.GetValue()),
            };
            // The JSON snapshot is stored as a document attribute under the platform name, the
            // same name ExportBendTable checks and reads back.
            doc.AppendAttribute(Application.Sw, "电气柜智能研发设计平台", JsonSerializer.Serialize(dataContext));
        }

        /// <summary>
        /// Adds a directory to a semicolon-separated SolidWorks path preference. An empty list or
        /// overwrite replaces it entirely, and an exact case-sensitive match returns true without
        /// writing. Otherwise the directory is appended, for example "A;B" plus "C" gives "A;B;C",
        /// and the result of SetUserPreferenceStringValue is returned.
        /// </summary>
        private static bool AddDirectoryToSW(ISldWorks app, string templateDirectory, swUserPreferenceStringValue_e item, bool overwrite = false)
        {
            var locations = app.GetUserPreferenceStringValue((int)item);
            if (string.IsNullOrEmpty(locations) | overwrite)
            {
                locations = templateDirectory;
            }
            else
            {
                var directories = locations.Split(';').ToList();
                for (var i = 0; i < directories.Count; i++)
                {
                    if (directories[i] == templateDirectory)
                    {
                        return true;
                    }
                }

                directories.Add(templateDirectory);

                locations = directories.Count == 1 ? directories[0] : directories.Aggregate((s1, s2) => s1 + ";" + s2);
            }

            return app.SetUserPreferenceStringValue((int)item, locations);
        }

        /// <summary>
        /// 将文件拖拽到SW程序里，执行相应的脚本
        /// </summary>
        public void DropFileTo(string fileName)
        {
            if (_paneElementHost == null)
                return;
            // Starts a file-drop drag from the task pane host with a copy effect; the resulting
            // effect is discarded.
            _ = _paneElementHost.DoDragDrop(new System.Windows.Forms.DataObject(System.Windows.Forms.DataFormats.FileDrop, fileName), System.Windows.Forms.DragDropEffects.Copy);
        }

        /// <summary>
        /// Writes each entry as a text property into the document-level custom properties (empty
        /// configuration name), replacing existing values; a null dictionary or no active document
        /// does nothing.
        /// </summary>
        public void WritePropertiesToActiveDoc(IReadOnlyDictionary<string, string?> dictionary)
        {
            if (dictionary == null) return;
            var doc = Application.Sw.IActiveDoc2;
            if (doc == null) return;
            var manager = doc.Extension.get_CustomPropertyManager("");
            foreach (var item in dictionary)
            {
                manager.Add3(item.Key, (int)swCustomInfoType_e.swCustomInfoText, item.Value, (int)swCustomPropertyAddOption_e.swCustomPropertyReplaceValue);
            }
        }

        [Obsolete]
        private async void ExportBendTable()
        {
            string? templatePath = null;
            try
            {
                var doc = Application.Sw.IActiveDoc2;
                if (doc == null)
                {
                    MessageBoxUtils.ShowWarning("未打开文档！", "电气柜智能研发设计平台");
                    return;
                }
                // The model must carry the attribute written by WriteParametersToSw and contain a
                // sheet whose file name includes "简易折弯"; each missing step shows a warning and
                // stops.
                if (!SwAttributeUtils.Exist(doc, "电气柜智能研发设计平台"))
                {
                    MessageBoxUtils.ShowWarning("当前不是电气柜智能研发设计平台模型，无法导出简易折弯表！", "电气柜智能研发设计平台");
                    return;
                }
                GarnoDorModelDataContext? dataContext = SwAttributeUtils.ReadAttribute<GarnoDorModelDataContext>(doc, "电气柜智能研发设计平台");
                if (dataContext == null)
                {
                    MessageBoxUtils.ShowWarning("无法读取电气柜智能研发设计平台 数据，找不到关联id！", "电气柜智能研发设计平台");
                    return;
                }
                IReadOnlyList<Sheet>? sheets = dataContext?.SwTemplateModelDataItem?.SheetList;
                if (sheets == null)
                {
                    MessageBoxUtils.ShowWarning("当前模型没有配置参数模板！", "电气柜智能研发设计平台");
                    return;
                }
                Sheet? sheet = sheets.FirstOrDefault(s => s.FileName.Contains("简易折弯"));
                if (sheet == null)
                {
                    MessageBoxUtils.ShowWarning("当前模型没有配置简易折弯表模板！", "电气柜智能研发设计平台");
                    return;
                }
                var docPath = doc.GetPathName();
                // For a document "Box.SLDASM" this gives "Box_简易折弯生产通知单.xlsx" and template copy
                // "Box_简易折弯生产通知单__Temp__.xlsx", both in the document's folder.
                var fileName = Path.GetFileNameWithoutExtension(docPath) + "_简易折弯生产通知单" + ".xlsx";
                var templateName = Path.GetFileNameWithoutExtension(fileName) + "__Temp__" + Path.GetExtension(fileName);
                var dir = Path.GetDirectoryName(docPath);
                var filePath = Path.Combine(dir, fileName);
                // filePath is replaced by whatever CheckIsOverwrite returns, before the template
                // is downloaded.
                filePath = FilePathHelper.CheckIsOverwrite(filePath);
                var galroLioClient = Services.GetService<GalroLioClient>()!;
                await galroLioClient.DownloadSldExcel(sheet.FileVaultStoreName, dir, templateName);
                templatePath = Path.Combine(dir, templateName);

                // Inputs read back from JSON arrive as JsonElement: strings stay strings, numbers
                // become double, true and false become "是" and "否", other kinds stay as the
                // element, and non-JsonElement values pass through.
                var dictionary = dataContext!.Inputs.ToDictionary(p => p.Key, p =>
                {
                    if (p.Value is not JsonElement valueEle)
                    {
                        return p.Value;
                    }
                    return valueEle.ValueKind switch
                    {
                        JsonValueKind.String => valueEle.GetString()!,
                        JsonValueKind.Number => valueEle.GetDouble(),
                        JsonValueKind.True => "是",
                        JsonValueKind.False => "否",
                        _ => (object?)p.Value,
                    };
                });
                AddCustomerInfo(doc, dictionary, galroLioClient.LoginData?.Info?.DisplayName, docPath);
                var enterprise = galroLioClient.LoginData?.Info?.EnterpriseInfo;
                if (enterprise != null)
                {
                    AddEnterpriseInfo(dictionary, enterprise);
                }
                // Bend-part data is added to the dictionary and the parts to drop are removed from
                // the template copy before MiniExcel renders it; the copy is then deleted and
                // formulas in the output are refreshed before opening it.
                AddPartsInfoOfBend(Application.Documents.Active, dictionary, templatePath, out var toDeleteParts);
                DeleteParts(templatePath, toDeleteParts);
                MiniExcel.SaveAsByTemplate(filePath, templatePath, dictionary);
                File.Delete(templatePath);
                RefreshFormula(filePath);

                Process.Start(filePath);
            }
            catch (Exception ex)
            {
                if (templatePath != null) File.Delete(templatePath);   // 出错时不留下模板副本
                MessageBoxUtils.ShowError(ex, "电气柜智能研发设计平台");
            }
        }
    }
}
