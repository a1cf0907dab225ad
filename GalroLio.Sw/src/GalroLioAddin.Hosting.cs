using GalroLio.Client;
using GalroLio.Client.Models;
using GalroLio.Controls;
using GalroLio.Controls.Utils;
using GalroLio.Controls.ViewModels;
using GalroLio.Sw.Controls;
using GalroLio.Sw.Models;
using GalroLio.Sw.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using MiniExcelLibs;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Xarial.XCad.SolidWorks;
using Xarial.XCad.UI.Commands.Structures;
using Path = System.IO.Path;

namespace GalroLio.Sw
{
    public sealed partial class GalroLioAddin : SwAddInEx, IHostApplication, Controls.ISwTemplatesService
    {
        /// <summary>
        /// ToString gives name_material_厚thickness_1件. For example, Panel.SLDPRT in Steel at 1.5
        /// becomes "Panel_Steel_厚1.5_1件".
        /// </summary>
        public class FoldItem : MergeItem
        {
            public FoldItem(string filePathName) : base(filePathName) { }
            public string Material { get; set; }
            public double Thickness { get; set; }
            public override string ToString() => $"{System.IO.Path.GetFileNameWithoutExtension(this.FilePathName)}_{Material}_厚{Thickness}_1件";
        }
        static Serilog.Core.Logger ConfigLogger()
        {
            // The logger is static and created once; later calls return the same instance.
            if (_logger is not null) return _logger;
            // With daily rolling, Serilog inserts the date before the extension, producing
            // log-<yyyyMMdd>.txt files in this folder.
            string logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalroLio", "log-.txt");
            string dir = Path.GetDirectoryName(logFilePath);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            _logger = new LoggerConfiguration()
                .WriteTo.File(logFilePath, rollingInterval: RollingInterval.Day)
                .CreateLogger();
            return _logger;
        }
        public override void OnDisconnect()
        {
            try
            {
                _pane?.Close();
                _pane?.Dispose();
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "OnDisconnect 发生异常！");
                MessageBoxUtils.ShowError(ex);
            }
        }

        /// <summary>
        /// This only resolves assemblies found as &lt;simple name&gt;.dll in the add-in folder;
        /// version and culture are ignored. Returning null lets the load fail as usual.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var asm = new AssemblyName(args.Name);

            var fileName = Path.Combine(Path.GetDirectoryName( typeof(GalroLioAddin).Assembly.Location), asm.Name + ".dll");

            if (File.Exists(fileName))
                return Assembly.LoadFrom(fileName);
            return null;
        }
        /// <summary>
        /// The owner is the SOLIDWORKS main frame, so dialogs stay above it. The handle is zero
        /// until OnConnect assigns it.
        /// </summary>
        public void SetParent(Window window)
        {
            var wih = new WindowInteropHelper(window);
            wih.Owner = _swWindowHandle;
        }
        public GalroLioAddin()
        {
        }
        /// <summary>
        /// The enabled state is evaluated per resolve. UpdateDrawing needs an admin library view
        /// model, and BendTable and BomLocal need an active assembly.
        /// </summary>
        private void CommandStateResolveHandler(Commands c, CommandState s)
        {
            s.Enabled = c switch
            {
                Commands.UpdateDrawing => (_pane?.Control.ModelLibrary.DataContext as ModelLibraryViewModel)?.IsAdmin == true,
                Commands.BendTable => this.Application.Sw.IActiveDoc2 is IAssemblyDoc,
                Commands.BomLocal => this.Application.Sw.IActiveDoc2 is IAssemblyDoc,
                _ => true
            };
        }

        async Task Export2ExcelAsync(Commands cmd, CommandActionArgs a)
        {
            try
            {
                var swmodel = this.Application.Sw.IActiveDoc2;
                if (swmodel == null)
                {
                    MessageBoxUtils.ShowWarning("未打开文档！");
                    return;
                }
                if (!SwAttributeUtils.Exist(swmodel))
                {
                    MessageBoxUtils.ShowWarning("当前不是电气柜智能研发设计平台模型，无法导出Bom！");
                    return;
                }
                var data = SwAttributeUtils.ReadAttribute<GarnoDorModelDataContext>(swmodel);
                if (data == null)
                {
                    MessageBoxUtils.ShowWarning("无法读取电气柜智能研发设计平台 数据，找不到关联id！");
                    return;
                }

                // Templates whose file name contains 简易折弯 are excluded from the selection.
                var sheets = data?.SwTemplateModelDataItem?.SheetList?.Where(s => !s.FileName.Contains("简易折弯")).ToList();
                if (sheets == null)
                {
                    MessageBoxUtils.ShowWarning("当前模型没有配置参数模板！");
                    return;
                }
                var selectWindow = new SheetTemplateSelectWindow(new SheetTemplateSelectViewModel(sheets));
                this.SetParent(selectWindow);
                var v = selectWindow.ShowDialog();
                // Both Cancel (false) and closing without a result (null) abort the export.
                if (v.GetValueOrDefault() == false) return;
                var sheet = selectWindow.SelectedSheet;
                var saveFileDialog = new SaveFileDialog()
                {
                    Title = "选择保存位置！",
                    InitialDirectory = Path.GetDirectoryName(swmodel.GetPathName()),
                    FileName = $"{Path.GetFileNameWithoutExtension(swmodel.GetPathName())}-{Path.GetFileNameWithoutExtension(sheet.FileName)}",
                    AddExtension = true,
                    DefaultExt = Path.GetExtension(sheet.FileName), // Default file extension
                    OverwritePrompt = false,
                };
                v = saveFileDialog.ShowDialog();
                if (v.GetValueOrDefault() == false) return;

                var saveFilePath = saveFileDialog.FileName;

                saveFilePath = FilePathHelper.CheckIsOverwrite(saveFilePath);

                var client = this.Services.GetService<GalroLioClient>();

                var dir = Path.GetDirectoryName(saveFilePath);

                // For a sheet file named Bom.xlsx this gives Bom__Temp__.xlsx in the save folder.
                // An existing file with that name is reused instead of downloaded again.
                var tempFileName = $"{Path.GetFileNameWithoutExtension(sheet.FileName)}__Temp__{Path.GetExtension(sheet.FileName)}";

                var tempFilePath = Path.Combine(dir, tempFileName);

                if (!System.IO.File.Exists(tempFilePath))
                {
                    await client.DownloadSldExcel(sheet.FileVaultStoreName, dir, tempFileName);
                }

                // JsonElement values are unwrapped: strings stay strings, numbers become double,
                // true and false become 是 and 否, and other kinds pass through unchanged. Duplicate
                // keys in Inputs make ToDictionary throw.
                var dict = data.Inputs.ToDictionary(p => p.Key, p =>
                {
                    if (p.Value is JsonElement je)
                    {
                        object value;
                        switch (je.ValueKind)
                        {
                            case JsonValueKind.String:
                                value = je.GetString();
                                break;
                            case JsonValueKind.Number:
                                value = je.GetDouble();
                                break;
                            case JsonValueKind.True:
                                value = "是";
                                break;
                            case JsonValueKind.False:
                                value = "否";
                                break;
                            default:
                                value = p.Value;
                                break;
                        }
                        return value;
                    }
                    return p.Value;
                });
                // These fixed keys overwrite any input with the same name.
                dict["today"] = DateTime.Now.ToString("d");
                dict["modelName"] = Path.GetFileName(swmodel.GetPathName());
                dict["displayName"] = client.LoginData?.Info?.DisplayName;
                var cpm = swmodel.Extension.get_CustomPropertyManager("");

                // Only non-empty custom properties are copied, and they overwrite earlier keys.
                // 交货日期 is reformatted to a short date only when it parses.
                foreach (var p in ProductCustomerManager.Properties)
                {
                    var propValue = cpm.Get(p.field);
                    if (!string.IsNullOrEmpty(propValue))
                    {
                        if (p.field == "交货日期")
                        {
                            if (DateTime.TryParse(propValue, out var d))
                            {
                                propValue = d.ToString("d");
                            }
                        }
                        dict[p.tag] = propValue;
                    }
                }
                var enpinfo = client.LoginData?.Info?.EnterpriseInfo;
                if (enpinfo != null)
                {
                    AddEnterpriseInfo(dict, enpinfo);
                }
                MiniExcel.SaveAsByTemplate(saveFilePath, tempFilePath, dict);
                // The downloaded template is deleted only when IsAdmin() returns false. With no
                // LoginData the comparison is false too, so the temp file is kept.
                if (client.LoginData?.IsAdmin() == false)
                {
                    System.IO.File.Delete(tempFilePath);
                }
                Process.Start(saveFilePath);
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex);
            }
        }

        public bool CheckVersion(out string msg)
        {
            // Major must be greater than 27; a value of 27 or lower is rejected.
            if ((int)this.Application.Version.Major > 27)
            {
                msg = "满足要求：" + this.Application.Version.DisplayName;
                return true;
            }
            msg = "当前Solidworks版本为" + this.Application.Version.DisplayName + ", Solidworks版本过低，不满足要求，请使用Solidworks2020及以后的新版本！";
            return false;
        }

        public IReadOnlyList<SwTemplateFolder> GetPartTemplates()
        {
            return GetTemplateFolder(swDocTemplateTypes_e.swDocTemplateTypePART);
        }

        public IReadOnlyList<SwTemplateFolder> GetAssemblyTemplates()
        {
            return GetTemplateFolder(swDocTemplateTypes_e.swDocTemplateTypeASSEMBLY);
        }

        public IReadOnlyList<SwTemplateFolder> GetDrawingTemplates()
        {
            return GetTemplateFolder(swDocTemplateTypes_e.swDocTemplateTypeDRAWING);
        }

        private List<SwTemplateFolder> GetTemplateFolder(swDocTemplateTypes_e swDocTemplateType)
        {
            // The template locations setting is split on ';'. A folder is added only if it has
            // items, but its child folders are always added.
            var locations = this.Application.Sw.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swFileLocationsDocumentTemplates);
            var folders = locations.Split(';');
            List<SwTemplateFolder> items = new List<SwTemplateFolder>();
            foreach (var item in folders)
            {

                var folder = new SwTemplateFolder(item, swDocTemplateType);
                if (folder.Items.Any())
                    items.Add(folder);

                foreach (var childFolder in folder.GetChildren(swDocTemplateType))
                {
                    items.Add(childFolder);
                }
            }

            return items;
        }
    }
}
