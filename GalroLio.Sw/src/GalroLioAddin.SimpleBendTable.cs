/*
 * Exports a simple bend drawing from the active SolidWorks model. The add-in first checks that the
 * model carries the platform attribute and reads its stored data context. It then makes sure a
 * bend configuration workbook exists beside the model, downloading it from the server when absent,
 * and merges the model's inputs with customer and enterprise details. After loading the bend data,
 * it runs an AutoCAD script that writes the DWG. A logger window reports progress and supplies the
 * cancellation token. Component2Wrapper snapshots a component's document, path, key, suppression
 * state and file type, and GarnoDorModelDataContext is the shape read from the model attribute.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;

using NPOI.OpenXmlFormats.Dml;
using NPOI.SS.Formula.Functions;

using RALColorPicker;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using GalroLio.Client;
using GalroLio.Client.Models;
using GalroLio.Controls.Utils;
using GalroLio.Controls.ViewModels;
using GalroLio.Controls.Models;
using GalroLio.Controls.Services;
using GalroLio.CADUtils;
using GalroLio.CADUtils.Exchange;
using GalroLio.Sw;
using GalroLio.Sw.Controls;
using GalroLio.Sw.Properties;
using GalroLio.Sw.Utils;
using GalroLio.Controls;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

using Xarial.XCad.Base;
using Xarial.XCad.Base.Attributes;
using Xarial.XCad.Documents;
using Xarial.XCad.SolidWorks;
using Xarial.XCad.SolidWorks.Documents;
using Xarial.XCad.SolidWorks.UI;

using static Serilog.Log;
using Xarial.XCad.SwDocumentManager;
using SolidWorks.Interop.swdocumentmgr;

namespace GalroLio.Sw
{
    public sealed partial class GalroLioAddin : SwAddInEx, IHostApplication, ISwTemplatesService
    {
        /// <summary>
        /// 导出简易折弯表  
        /// </summary>
        /// <returns></returns>
        private async Task ExportSimpleBendTableAsync()
        {
            // Declared outside the try so the catch and finally blocks can log to and close it; it
            // stays null if the method fails before the window is created, which is why those
            // blocks use null-conditional access.
            LoggerWindow window = null;
            try
            {
                var doc = Application.Sw.IActiveDoc2;
                if (doc is null)
                {
                    MessageBoxUtils.ShowWarning("未打开文档！", "电气柜智能研发设计平台");
                    return;
                }

                if (!SwAttributeUtils.Exist(doc, "电气柜智能研发设计平台"))
                {
                    MessageBoxUtils.ShowWarning("当前不是电气柜智能研发设计平台模型，无法导出简易折弯表！", "电气柜智能研发设计平台");
                    return;
                }

                var modelDataContext = SwAttributeUtils.ReadAttribute<GarnoDorModelDataContext>(doc, "电气柜智能研发设计平台");
                if (modelDataContext == null)
                {
                    MessageBoxUtils.ShowWarning("无法读取电气柜智能研发设计平台数据，找不到关联id！", "电气柜智能研发设计平台");
                    return;
                }

                // The master template DWG is resolved from the add-in assembly's folder, not from
                // the model's folder.
                var bendTableDwgPath = Path.Combine(Path.GetDirectoryName(typeof(GalroLioAddin).Assembly.Location), @"Assets\SimpleBendTable\简易折弯图.dwg");
                if (!File.Exists(bendTableDwgPath))
                {
                    MessageBoxUtils.ShowWarning($"未找到简易折弯图总库！", "电气柜智能研发设计平台");
                    return;
                }


                // The window opens only after the basic checks pass, so those earlier failures are
                // reported through message boxes instead. Later early returns still reach the
                // finally block, which closes the window.
                window = new LoggerWindow("导出简易折弯表") { IsWorking = true };
                SetParent(window);
                window.Show();
                var token = window.ViewModel.Token;

                var modelPath = doc.GetPathName();
                var modelDir = Path.GetDirectoryName(modelPath);
                // Both output names derive from the model path; for example, C:\work\Cab.SLDASM
                // gives C:\work\Cab_简易折弯配置.xlsx and C:\work\Cab_简易折弯图.dwg in the same folder.
                var bendTableExcelPath = Path.Combine(modelDir, Path.GetFileNameWithoutExtension(modelPath) + "_简易折弯配置.xlsx");
                var outputPath = Path.Combine(modelDir, Path.GetFileNameWithoutExtension(modelPath) + "_简易折弯图.dwg");


                // Later steps use whatever path the helper returns, not the name built above.
                outputPath = FilePathHelper.CheckIsOverwrite(outputPath);

                var client = Services?.GetService<GalroLioClient>();
                if (client is null)
                {
                    throw new Exception("未能获取服务对象AutoPVClient");
                }

                // A workbook already beside the model is reused as is. Only when it is missing is
                // the first template sheet whose file name contains 简易折弯 downloaded under the
                // expected workbook name.
                if (!File.Exists(bendTableExcelPath))
                {
                    var sheetList = modelDataContext?.SwTemplateModelDataItem?.SheetList;
                    if (sheetList == null)
                    {
                        MessageBoxUtils.ShowWarning("当前模型没有配置参数模板！", "电气柜智能研发设计平台");
                        return;
                    }

                    var sheetItem = sheetList.FirstOrDefault(s => s.FileName.Contains("简易折弯"));
                    if (sheetItem == null)
                    {
                        MessageBoxUtils.ShowWarning("当前模型没有配置简易折弯表模板！", "电气柜智能研发设计平台");
                        return;
                    }

                    window.Logger?.Information("下载配置文件...");
                    await client.DownloadSldExcel(sheetItem.FileVaultStoreName, modelDir, Path.GetFileName(bendTableExcelPath), token);
                    // Stops here if the user cancelled during the download; the
                    // OperationCanceledException is handled below as a warning.
                    token.ThrowIfCancellationRequested();
                    window.Logger?.Information("已下载：" + bendTableExcelPath);
                }

                // Values held as JsonElement are turned into plain values: strings stay strings,
                // numbers become double, true and false become 是 and 否. Other JSON kinds, such as
                // objects, arrays and null, stay JsonElement, and values of any other type pass
                // through unchanged. A null Inputs throws here and is logged as a failure.
                var inputParameters = modelDataContext.Inputs.ToDictionary(p => p.Key, p => (p.Value is JsonElement jsonElement) ? (
                          jsonElement.ValueKind switch
                          {
                              JsonValueKind.String => jsonElement.GetString(),
                              JsonValueKind.Number => jsonElement.GetDouble(),
                              JsonValueKind.True => "是",
                              JsonValueKind.False => "否",
                              _ => p.Value,
                          }
                          )
                          : p.Value);

                // Customer and enterprise details go into the same dictionary before the data is
                // loaded. Enterprise details are added only when the login carries them.
                AddCustomerInfo(doc, inputParameters, client.LoginData?.Info?.DisplayName, modelPath);
                var info = client.LoginData?.Info?.EnterpriseInfo;
                if (info is not null)
                    AddEnterpriseInfo(inputParameters, info);

                window.Logger?.Information($"加载数据...");
                var parameter = new SimpleBendTableData { TemplatePath = bendTableDwgPath, OutputPath = outputPath };
                // The logger window owns this modal question, and the answer decides whether
                // InitBendTableData updates flat lengths.
                var isUpdateFlatLength = MessageBox.Show(window, "是否进行更新展开尺寸？", "更新展开尺寸？", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                await InitBendTableData(bendTableExcelPath, parameter, inputParameters, doc, window.Logger, isUpdateFlatLength, token);
                // The workbook is deleted only when login data exists and IsAdmin returns false; a
                // null LoginData yields null rather than false, so the file is kept. This applies
                // even to a workbook that was already beside the model.
                if (client.LoginData?.IsAdmin() == false)
                {
                    File.Delete(bendTableExcelPath);
                }


                window.Logger?.Information($"数据加载完成，正在执行AutoCAD出图命令...");

                // 获取 AutoCAD 安装路径
                var autocadInfo = AutoCADInfo.GetInstalledAutoCADVersions().FirstOrDefault();
                if (autocadInfo == null)
                    throw new KeyNotFoundException("没找到可以运行的AutoCAD！");

                var csParameter = new SimpleBendParameter(parameter);
                // The builder runs the LGZWB command and collects problems in Errors instead of
                // throwing, so they are joined here into one exception.
                var script = new AutoCADScriptBuilder<SimpleBendParameter>(autocadInfo.InstallPath, csParameter)
                    .Action("LGZWB");
                if (script.Errors.Any())
                    throw new Exception(string.Join(Environment.NewLine, script.Errors));

                // Success is judged by the output path the script reports back, which is checked
                // on disk.
                var resultPath = script.Data.OutputPath;
                if (!File.Exists(resultPath))
                {
                    throw new FileNotFoundException($"导出文件不存在：{resultPath}");
                }
                window.Logger?.Information($"导出完成：{resultPath}");
                ShellUtils.OpenFolderAndSelectFiles(Path.GetDirectoryName(resultPath), new List<string>(1) { resultPath });

            }
            catch (OperationCanceledException)
            {
                window?.Logger?.Warning("被取消操作！");
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, goes to the logger; nothing
                // is rethrown to the caller.
                window?.Logger?.Error($"导出失败：{ex}");
            }
            finally
            {
                // Marks the window idle before asking it to close, whether the export succeeded,
                // was cancelled or failed.
                if (window != null)
                    window.IsWorking = false;
                window?.ViewModel.NeedToClose();
            }
        }
    }

    /// <summary>
    /// Values are captured once in the constructor, so later changes to the component are not
    /// reflected. FileName holds the key produced by SwParameterUpdaterContext, not the raw file
    /// name. Construction throws NotSupportedException for paths that are not part, assembly or
    /// drawing files.
    /// </summary>
    internal sealed class Component2Wrapper
    {
        public IComponent2 Component { get; }

        public IModelDoc2 Doc { get; }

        public string WorkDir { get; }
        public swDocumentTypes_e DocumentType { get; }
        public swComponentSuppressionState_e SuppressionState { get; }
        public bool IsVirtual { get; }
        public string PathName { get; }
        public string FileName { get; }
        public string AttributeValue { get; }

        /// <summary>
        /// Instance
        /// </summary>
        /// <param name="component"></param>
        public Component2Wrapper(IComponent2 component, string workDir)
        {
            this.Component = component;
            Doc = component.IGetModelDoc();
            WorkDir = workDir;
            IsVirtual = component.IsVirtual;
            PathName = component.GetPathName();
            FileName = SwParameterUpdaterContext.GetSwCompKey(Path.GetFileName(PathName));
            SuppressionState = (swComponentSuppressionState_e)component.GetSuppression();
            DocumentType = GetSldFileType(PathName);
        }

        public override string ToString()
        {
            return $"{nameof(Component2Wrapper)}: {{{DocumentType} : {PathName}}}";
        }

        /// <summary>
        /// Matching ignores case through ToLower; for example, Box.SLDPRT gives .sldprt and maps to
        /// a part. A path with no extension gives an empty string and throws, as does Box.step.
        /// </summary>
        public static swDocumentTypes_e GetSldFileType(string toolFile)
        {
            var ext = Path.GetExtension(toolFile).ToLower();
            return ext switch
            {
                ".sldprt" => swDocumentTypes_e.swDocPART,
                ".sldasm" => swDocumentTypes_e.swDocASSEMBLY,
                ".slddrw" => swDocumentTypes_e.swDocDRAWING,
                _ => throw new NotSupportedException("不支持的文档类型: " + toolFile),
            };
        }
    }
    /// <summary>
    /// Read from the model attribute by the export routine. The export uses Inputs as its parameter
    /// dictionary and handles values stored as JsonElement.
    /// </summary>
    public sealed class GarnoDorModelDataContext
    {
        public SwTemplateModelDataItem? SwTemplateModelDataItem { get; set; }
        public IReadOnlyList<ExcelInputParameter>? ExcelInputParameter { get; set; }
        public IReadOnlyList<ExcelModelParameter>? ExcelModelParameter { get; set; }
        public ExcelConfigParameter? ExcelConfigParameter { get; set; }
        public Dictionary<string, object> Inputs { get; set; }
    }
}
