/*
 * Hosts the add-in's startup and ribbon command handlers inside SOLIDWORKS. OnConnect builds the
 * dependency-injection container and hands it to GalroLioIoc, creates the task pane, and registers
 * the command group. CommandClickHandler then routes each click to a handler method. Most handlers
 * read the active document from Application.Sw, check its type, show a warning and return early if
 * it doesn't fit, and otherwise delegate to drawing builders, view models or utilities, showing
 * exceptions in an error box. Several handlers read the singleton SettingsViewModel for the
 * drawing template and bend table.
 */
using GalroLio.Client;
using GalroLio.Sw.Controls;
using GalroLio.Sw.DrawingBuilder;
using GalroLio.Sw.Utils;
using GalroLio.Sw.ViewModels;
using GalroLio.Sw.Views;
using Microsoft.Extensions.DependencyInjection;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms.Integration;
using Xarial.XCad.SolidWorks;
using Xarial.XCad.SolidWorks.UI;
using Xarial.XCad.UI.Commands;
using Serilog;
using GalroLio.Controls;
using GalroLio.Controls.Utils;
using GalroLio.Controls.ViewModels;
using ILogger = Serilog.ILogger;
using Commands = GalroLio.Sw.Commands;

namespace GalroLio.Sw
{
    /// <summary>
    /// SOLIDWORKS add-in
    /// </summary>
    public sealed partial class GalroLioAddin : SwAddInEx, GalroLio.Controls.IHostApplication, ISwTemplatesService
    {
        /// <summary>
        /// Runs once, before the type is first used, so the assembly-resolve handler is hooked
        /// before any instance is created and stays hooked for the life of the AppDomain.
        /// </summary>
        static GalroLioAddin()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Root provider built in OnConnect. It is assigned only while null, so a repeated connect
        /// keeps the first container and its singletons.
        /// </summary>
        public IServiceProvider Services { get; private set; }

        /// <summary>
        /// The order matters. Services must exist before the task pane view model is resolved and
        /// before settings are read through GalroLioIoc, and the pane must exist before GetHost.
        /// Any exception skips every remaining step and is only shown in an error box. For example,
        /// if the pane fails to build, the command group is never added.
        /// </summary>
        public override void OnConnect()
        {
            try
            {
                var logger = ConfigLogger();

                var serviceCollection = new ServiceCollection();
                // The add-in registers itself under two interfaces, so consumers of either get
                // this same instance.
                serviceCollection.AddSingleton<ISwTemplatesService>(this);
                serviceCollection.AddSingleton<ILogger>(logger);
                serviceCollection.AddSingleton<IHostApplication>(this);
                // Registered as a singleton, so every resolution from this provider returns one
                // shared settings object.
                serviceCollection.AddSingleton<SettingsViewModel>();
                serviceCollection.AddGalroLioServices();

                // When a provider already exists, the collection built above is discarded,
                // including the newly configured logger registration.
                if (Services == null)
                {
                    Services = serviceCollection.BuildServiceProvider();
                    GalroLioIoc.Default.ConfigureServices(Services);
                }

                if (_pane == null)
                {
                    // Created only once, so a repeated connect reuses the existing pane.
                    _pane = CreateTaskPane<TaskpanePage>();
                }

                // Must follow pane creation, because GetHost reads a field of _pane and silently
                // returns when it is null.
                GetHost(); //get host for panel

                // Microsoft's GetService returns null for an unregistered type, and that null
                // would be passed straight to InitVM.
                _pane.Control.InitVM(Services.GetService<ModelLibraryViewModel>());

                // Commands is aliased to GalroLio.Sw.Commands, so each enum value becomes a ribbon
                // button. Clicks arrive in CommandClickHandler with the clicked value.
                var group = CommandManager.AddCommandGroup<Commands>();
                group.CommandClick += CommandClickHandler;
                group.CommandStateResolve += CommandStateResolveHandler;

                // The frame's 64-bit window handle is kept in a field for other members of the
                // class.
                _swWindowHandle = new IntPtr(Application.Sw.IFrameObject().GetHWndx64());
                // Stored in a static, so the math extension methods have a math utility to work
                // with after connect.
                MathUtilityExtension.MathUtility = Application.Sw.GetMathUtility() as IMathUtility;

                // A null result is tolerated: Load is skipped and the fallback below is guarded.
                var settings = GalroLioIoc.Default.GetService<SettingsViewModel>();
                settings?.Load();
                // If settings is null, BendFile reads as null and File.Exists(null) is false, so
                // the settings != null test is what prevents a null dereference. The fallback
                // applies to both a blank path and a path to a missing file.
                if (!File.Exists(settings?.BendFile) && settings != null)
                {
                    // Points to the bend table shipped in Assets/Tables beside the add-in
                    // assembly. It is only assigned in memory here, not saved.
                    settings.BendFile = Path.Combine(Path.GetDirectoryName(typeof(GalroLioAddin).Assembly.Location), "Assets", "Tables", "俊鹏六贵折弯系数表.xlsx");
                }
                AutoUpdaterUtils.StartAsync(GalroLioIoc.Default.GetService<GalroLioClient>(), _logger);
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex);
            }
        }

        /// <summary>
        /// 添加折弯标记线
        /// </summary>
        private void AddBendMarkLine()
        {
            // Checked outside the try, so these early warnings are not mixed with error reporting.
            ModelDoc2 activeDoc = Application.Sw.IActiveDoc2;

            if (activeDoc == null)
            {
                MessageBoxUtils.ShowWarning("当前没打开文档", "电气柜智能研发设计平台");
                return;
            }

            // The pattern match both rejects parts and assemblies and gives a typed drawing for
            // the sheet lookup.
            if (!(activeDoc is IDrawingDoc drawingDoc))
            {
                MessageBoxUtils.ShowWarning("请打开一个工程图", "电气柜智能研发设计平台");
                return;
            }

            try
            {
                // 添加当前的sheet和所有的视图
                if (!(drawingDoc.GetCurrentSheet() is ISheet sheet))
                {
                    MessageBoxUtils.ShowWarning("请打开一个工程图", "电气柜智能研发设计平台");
                    return;
                }
                
                List<string> errors = new List<string>();
                // A null view array becomes an empty sequence, so a sheet without views ends
                // quietly with no errors. Only the current sheet is scanned, not the other sheets.
                foreach (var view in (sheet.GetViews() as object[])?.Cast<IView>() ?? [])
                {
                    if (view.IsFlatPatternView())
                    {
                        // Failures are appended to the shared errors list instead of thrown, so
                        // one bad flat-pattern view doesn't stop the remaining views.
                        DrawingUpdater.CreateBendMarkLine(Application.Sw, activeDoc, view, true, true, errors);
                    }
                }
                // All collected messages are joined into one exception, one per line. The catch
                // below turns it into a single error box after every view has been processed.
                if (errors.Any())
                {
                    throw new Exception("折弯标记错误: " + string.Join(Environment.NewLine, errors));
                }
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex);
            }
        }

        /// <summary>
        /// 打开保存目录
        /// </summary>
        private void OpenWorkingFolder()
        {
            try
            {
                var activeDoc = Application.Sw.IActiveDoc2;
                if (activeDoc == null)
                {
                    MessageBoxUtils.ShowWarning("没打开文档!", "电气柜智能研发设计平台");
                    return;
                }

                // An empty path means the document has never been saved, so there is no folder to
                // open.
                var path = activeDoc.GetPathName();

                if (string.IsNullOrEmpty(path))
                {
                    MessageBoxUtils.ShowWarning("当前文档未保存！", "电气柜智能研发设计平台");
                    return;
                }

                // Opens the document's folder with the document itself selected.
                ShellUtils.OpenFolderAndSelectFiles(Path.GetDirectoryName(path), new List<string>() { path });
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex);
            }
        }

        /// <summary>
        /// 保存PDF文档
        /// </summary>
        private void SavePDF()
        {
            // Only the PDF flag is set. enablePart keeps its default of true, so a part is
            // exported through its drawing. The three wrappers below differ only in which flag
            // they set.
            SavePartOrDrawingTo_PDF_DWG_DXF_JPG(pdf: true);
        }

        /// <summary>
        /// 保存DWG文档
        /// </summary>
        private void SaveDWG()
        {
            SavePartOrDrawingTo_PDF_DWG_DXF_JPG(dwg: true);
        }

        /// <summary>
        /// 保存DXF文档
        /// </summary>
        private void SaveDXF()
        {
            SavePartOrDrawingTo_PDF_DWG_DXF_JPG(dxf: true);
        }

        /// <summary>
        /// 保存JPG文档
        /// </summary>
        private void SaveJPG()
        {
            SavePartOrDrawingTo_PDF_DWG_DXF_JPG(jpg: true);
        }

        /// <summary>
        /// 钣金件生成工程图
        /// </summary>
        private void SheetMetalDrawing()
        {
            // There is no catch in this method, so exceptions from reading the part or building
            // the drawing propagate out of CommandClickHandler.
            var app = Application.Sw;

            ModelDoc2 activeDoc = app.IActiveDoc2;
            if (activeDoc == null)
            {
                MessageBoxUtils.ShowWarning("当前没打开文档", "电气柜智能研发设计平台");
                return;
            }

            // Assemblies and drawings are rejected here. Only part documents continue.
            if (activeDoc.GetTypeEx() == swDocumentTypes_e.swDocPART)
            {
                var node = SheetMetalBatchDrawingViewModel.ReadActiveDoc(Application.Sw, activeDoc, true, "钣金件");
                var template = GalroLioIoc.Default.GetService<SettingsViewModel>().DrawingTemplateFile;
                // The template is checked before the sheet-metal test, so a non-sheet-metal part
                // without a template gets the template warning first.
                if (!File.Exists(template))
                {
                    MessageBoxUtils.ShowWarning("没找到工程图模板，请先设置模板！", "电气柜智能研发设计平台");
                    return;
                }
                // The drawing sits beside the part with the .SLDDRW extension. The final name
                // comes from SolveName given the part's folder and base name.
                string pathname = SheetMetalBatchDrawingViewModel.SolveName(Path.GetDirectoryName(node.FilePathName), Path.GetFileNameWithoutExtension(node.FilePathName), ".SLDDRW");

                if (activeDoc.IsSheetMetalPart())
                {
                    var builder = new SheetMetalDrawingBuilder(Application.Sw, activeDoc);
                    // Chained calls: the drawing is created from the template first, and then the
                    // views are added to it.
                    builder.CreateDrawingByTemplate(template, pathname).CreateViews();
                }
                else
                {
                    MessageBoxUtils.ShowWarning("当前打开的不是钣金零件！", "电气柜智能研发设计平台");
                }
            }
            else
            {
                MessageBoxUtils.ShowWarning("当前打开的不是零件！", "电气柜智能研发设计平台");
            }
        }

        /// <summary>
        /// The format flags select the outputs. enablePart false is used only by the recursive
        /// call, to stop a part from being turned into a drawing again. Example: a part with an
        /// existing drawing opens that drawing and calls itself with enablePart false. The active
        /// document is now a drawing, so it falls through to the drawing export, and the drawing is
        /// closed afterwards. If a part were still active, neither branch would run, so the
        /// recursion never loops.
        /// </summary>
        private void SavePartOrDrawingTo_PDF_DWG_DXF_JPG(bool pdf = false, bool dwg = false, bool dxf = false, bool jpg = false, bool enablePart = true)
        {
            try
            {
                var activeDoc = Application.Sw.IActiveDoc2;

                if (activeDoc == null)
                {
                    MessageBoxUtils.ShowWarning("当前没打开文档", "电气柜智能研发设计平台");
                    return;
                }
                var documentType = activeDoc.GetTypeEx();
                if (documentType == swDocumentTypes_e.swDocPART && enablePart)
                {
                    // 1. 先读取当前文档的信息, 需要知道是不是钣金零件和关联工程图是不是已经存在
                    var node = SheetMetalBatchDrawingViewModel.ReadActiveDoc(Application.Sw, activeDoc, true, "钣金件");
                    // Only the first existing drawing (index 0) is opened and exported.
                    if (node.IsDrawingExist)
                    {
                        Application.Sw.OpenDocEx(node.ExistDrawings[0]);
                        SavePartOrDrawingTo_PDF_DWG_DXF_JPG(pdf, dwg, dxf, jpg, false);
                        // Closes whatever is active after the export, which is the drawing opened
                        // above.
                        var doc = Application.Sw.IActiveDoc2;
                        if (doc != null)
                        {
                            Application.Sw.CloseDoc(doc.GetPathName());
                        }
                    }
                    else
                    {
                        var template = GalroLioIoc.Default.GetService<SettingsViewModel>().DrawingTemplateFile;
                        // An empty path is tested before File.Exists.
                        if (string.IsNullOrEmpty(template) || !File.Exists(template))
                        {
                            MessageBoxUtils.ShowWarning("没找到工程图模板，请先设置模板！", "电气柜智能研发设计平台");
                            return;
                        }
                        string path = Path.ChangeExtension(node.FilePathName, ".SLDDRW");
                        // The path returned by CheckIsOverwrite replaces the plain one. That same
                        // path is used to create the drawing and, on failure, to delete it.
                        path = FilePathHelper.CheckIsOverwrite(path);
                        if (activeDoc.IsSheetMetalPart())
                        {
                            var builder = new SheetMetalDrawingBuilder(Application.Sw, activeDoc);
                            builder.CreateDrawingByTemplate(template, path).CreateViews();

                            // When the flat view could not be built, export is skipped with a
                            // warning, and the new drawing is then closed and deleted so no
                            // incomplete file remains.
                            if (builder.FlangCreateError)
                            {
                                MessageBoxUtils.ShowWarning("无法创建展开视图！", "电气柜智能研发设计平台");
                            }
                            else
                            {
                                // Export takes dwg before pdf, the reverse of this method's
                                // parameter order. Swapping the arguments would swap the two
                                // formats.
                                builder.Export(true, dwg, pdf, dxf, jpg, false, null, true, null);
                            }

                            // Close runs before Delete, so the drawing is no longer open in
                            // SOLIDWORKS when its file is removed.
                            builder.Close();
                            if (builder.FlangCreateError)
                            {
                                builder.Delete(path);
                            }
                        }
                        else
                        {
                            var builder = new NormalDrawingBuilder(Application.Sw, activeDoc);
                            // Non-sheet-metal parts get a plain drawing with no flat-view check.
                            // The drawing is exported and closed but always kept.
                            builder.CreateDrawingByTemplate(template, path).CreateViews().Export(true, dwg, pdf, dxf, jpg, false, null, false, null);
                            builder.Close();
                        }
                    }
                }
                else if (documentType != swDocumentTypes_e.swDocPART || enablePart)
                {
                    if (documentType == swDocumentTypes_e.swDocDRAWING)
                    {
                        // An open drawing is exported as it stands, with the same format-flag
                        // order as the builder calls.
                        DrawingBuilder.DrawingBuilder.Export(Application.Sw, activeDoc, true, dwg, pdf, dxf, jpg);
                    }
                    else
                    {
                        MessageBoxUtils.ShowWarning("当前打开的不是零件或者工程图！", "电气柜智能研发设计平台");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex);
            }
        }

        /// <summary>
        /// 保存STP文档
        /// </summary>
        private void SaveSTP()
        {
            try
            {
                var activeDoc = Application.Sw.IActiveDoc2;

                if (activeDoc == null)
                {
                    MessageBoxUtils.ShowWarning("当前没打开文档", "电气柜智能研发设计平台");
                    return;
                }

                // Only drawings are refused, so both parts and assemblies reach the export.
                if (activeDoc is IDrawingDoc doc) 
                {
                    MessageBoxUtils.ShowWarning("当前打开的是工程图！无法转换stp文件", "电气柜智能研发设计平台");
                    return;
                }

                // The format flags are all false. Only the boolean after them is set.
                DrawingBuilder.DrawingBuilder.Export(Application.Sw, activeDoc, true, false, false, false, false, true);

            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex);
            }
        }

        /// <summary>
        /// 保存EPRT文档
        /// </summary>
        private void SaveEPRT()
        {
            try
            {
                var activeDoc = Application.Sw.IActiveDoc2;

                if (activeDoc == null)
                {
                    MessageBoxUtils.ShowWarning("当前没打开文档", "电气柜智能研发设计平台");
                    return;
                }

                // Unlike SaveSTP, only parts are accepted here.
                if (activeDoc.GetTypeEx() != swDocumentTypes_e.swDocPART)
                {
                    MessageBoxUtils.ShowWarning("当前打开的不是零件！无法转换EPRT文件", "电气柜智能研发设计平台");
                    return;
                }

                // It differs from SaveSTP and SaveEASM only in which trailing flag is true: here
                // it is the last of the eight booleans.
                DrawingBuilder.DrawingBuilder.Export(Application.Sw, activeDoc, true, false, false, false, false, false, false, true);

            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex);
            }
        }


        /// <summary>
        /// 保存EASM文档
        /// </summary>
        private void SaveEASM()
        {
            try
            {
                var activeDoc = Application.Sw.IActiveDoc2;

                if (activeDoc == null)
                {
                    MessageBoxUtils.ShowWarning("当前没打开文档", "电气柜智能研发设计平台");
                    return;
                }

                // Only assemblies are accepted, the counterpart of the part check in SaveEPRT.
                if (activeDoc.GetTypeEx() != swDocumentTypes_e.swDocASSEMBLY)
                {
                    MessageBoxUtils.ShowWarning("当前打开的不是装配体！无法转换EASM文件", "电气柜智能研发设计平台");
                    return;
                }

                // The seventh boolean is set, one place before the flag SaveEPRT uses.
                DrawingBuilder.DrawingBuilder.Export(Application.Sw, activeDoc, true, false, false, false, false, false, true);

            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex);
            }
        }

        /// <summary>
        /// 导出展开DWG
        /// </summary>
        private void FoldAsDWG(bool showMessageBox = false)
        {
            try
            {
                var activeDoc = Application.Sw.IActiveDoc2;

                // Both a missing document and a non-part document give the same warning.
                if (activeDoc == null || activeDoc.GetTypeEx() != swDocumentTypes_e.swDocPART)
                {
                    MessageBoxUtils.ShowWarning("当前没打开零件！", "电气柜智能研发设计平台");
                    return;
                }

                FoldItem foldItem = new FoldItem(activeDoc.GetPathName())
                {
                    Material = (activeDoc as IPartDoc).GetMaterialPropertyName2("", out string dataName),
                };
                // A readable thickness is the sheet-metal test here. Otherwise the exception
                // reaches the outer catch and is shown with the file name.
                if (activeDoc.TryGetSheetMetalThickness(out double thickness))
                {
                    foldItem.Thickness = thickness;
                }
                else
                {
                    throw new NotSupportedException(foldItem.FileName + " 未能读取钣金零件厚度，请检查当前零件是不是钣金零件！");
                }
                // Takes the first configuration whose name contains the text FLAT-PATTERN, matched
                // case-sensitively. A part without one stops with a warning.
                string setting = ((string[])activeDoc.GetConfigurationNames()).FirstOrDefault(c => c.Contains("FLAT-PATTERN"));
                if (setting == null)
                {
                    MessageBoxUtils.ShowWarning(foldItem.FileName + " 没有展开配置，无法导出展开DWG！", "电气柜智能研发设计平台");
                    return;
                }
                // The current configuration name is saved so it can be restored after the export.
                // It may be null when there is no active configuration.
                string activeconfig = activeDoc.ConfigurationManager.ActiveConfiguration?.Name;
                string destpath;
                // The finally switches back to the saved configuration even when the export
                // throws, and the exception still reaches the outer catch.
                try
                {
                    // Activating and rebuilding the flat configuration before exporting brings its
                    // geometry and feature tree up to date.
                    activeDoc.ShowConfiguration2(setting);
                    activeDoc.ForceRebuild3(false);
                    activeDoc.FeatureManager.UpdateFeatureTree();
                    activeDoc.GraphicsRedraw2();
                    destpath = UnfoldingDwgMergeViewModel.ExportFoldDwg(Application.Sw, foldItem, activeDoc);
                }
                finally
                {
                    activeDoc.ShowConfiguration2(activeconfig);
                }
                if (showMessageBox && MessageBox.Show("导出完成, 是否在资源管理器中显示？" + Environment.NewLine + destpath, "导出成功", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    ShellUtils.OpenFolderAndSelectFiles(Path.GetDirectoryName(destpath), new List<string>() { destpath });
                }
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex);
            }
        }

        /// <summary>
        /// 关闭所有文档
        /// </summary>
        private void CloseAll()
        {
            try
            {
                // A null document list makes docModified null, which is treated below as no
                // modified documents. Any one document with its save flag set is enough to ask.
                bool? docModified = (Application.Sw.GetDocuments() as object[])?.OfType<IModelDoc2>().Any(p => p.GetSaveFlag());
                bool includeUnsaved = false;
                if ((docModified ?? false) && MessageBox.Show("当前存在未保存的文档，是否关闭？", "电气柜智能研发设计平台", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    includeUnsaved = true;
                }
                // Answering No, or having nothing unsaved, passes false. The SOLIDWORKS call then
                // leaves documents with unsaved changes open.
                Application.Sw.CloseAllDocuments(includeUnsaved);
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex);
            }
        }

        /// <summary>
        /// 合并生成DWG
        /// </summary>
        public void DwgMerge()
        {
            try
            {
                var activeDoc = Application.Sw.IActiveDoc2;

                // With no active document, or one never saved, the window starts with an empty
                // directory.
                string activeDocPath = activeDoc?.GetPathName();
                string currentDir = string.Empty;
                if (!string.IsNullOrEmpty(activeDocPath))
                {
                    currentDir = Path.GetDirectoryName(activeDocPath);
                }

                // The window is modal and parented to SOLIDWORKS, and it blocks until closed.
                // PdfMerge and UnFoldingDwgMerge follow the same pattern.
                var win = new DwgMergeWindow(new ViewModels.DwgMergeViewModel(currentDir));
                SetParent(win);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex);
            }
        }
        /// <summary>
        /// 合并生成PDF
        /// </summary>
        public void PdfMerge()
        {
            try
            {
                var activeDoc = Application.Sw.IActiveDoc2;
                string activeDocPath = activeDoc?.GetPathName();
                string currentDir = string.Empty;
                if (!string.IsNullOrEmpty(activeDocPath))
                {
                    currentDir = Path.GetDirectoryName(activeDocPath);
                }

                // Only the view model type differs from DwgMerge.
                var win = new PdfMergeWindow(new ViewModels.PdfMergeViewModel(currentDir));
                SetParent(win);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex);
            }
        }

        /// <summary>
        /// 合并展开DWG
        /// </summary>
        public void UnFoldingDwgMerge()
        {
            try
            {
                var activeDoc = Application.Sw.IActiveDoc2;
                string activeDocPath = activeDoc?.GetPathName();
                string currentDir = string.Empty;
                if (!string.IsNullOrEmpty(activeDocPath))
                {
                    currentDir = Path.GetDirectoryName(activeDocPath);
                }

                // This view model also receives the application and the add-in logger.
                var win = new UnfoldingDwgMergeWindow(new UnfoldingDwgMergeViewModel(Application.Sw, currentDir, _logger));
                SetParent(win);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex);
            }
        }

        /// <summary>
        /// 关闭所有打开的所有文件夹窗口。
        /// </summary>
        private void CloseAllFolder()
        {
            try
            {
                // Failures from the shell call are shown in an error box, like the other handlers.
                ShellUtils.CloseAllExplorerWindows();
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex);
            }
        }

        /// <summary>
        /// One branch per enum value. A value with no branch does nothing. No branch catches
        /// exceptions, so handlers without their own try let errors propagate out of here.
        /// </summary>
        private void CommandClickHandler(Commands spec)
        {
            if (spec == Commands.OpenWikiLink)
            {
                OpenWorkingFolder();
            }
            else if (spec == Commands.AlignDimension)
            {
                AutoArrangeDimensions();
            }
            else if (spec == Commands.OutlineDimension)
            {
                AddOutlineDimension();
            }
            else if (spec == Commands.DrawingSheetDimension)
            {
                AddDrawingSheetDimension();
            }
            else if (spec == Commands.CreateBendMarkLine)
            {
                AddBendMarkLine();
            }
            else if (spec == Commands.SaveDWG)
            {
                SaveDWG();
            }
            else if (spec == Commands.SavePDF)
            {
                SavePDF();
            }
            else if (spec == Commands.SaveDXF)
            {
                SaveDXF();
            }
            else if (spec == Commands.SaveJPG)
            {
                SaveJPG();
            }
            else if (spec == Commands.SaveStp)
            {
                SaveSTP();
            }
            else if (spec == Commands.SaveEASM)
            {
                SaveEASM();
            }
            else if (spec == Commands.SaveEPRT)
            {
                SaveEPRT();
            }
            else if (spec == Commands.FoldAsDWG)
            {
                FoldAsDWG();
            }
            else if (spec == Commands.BomLocal)
            {
                ExportBomLocal();
            }
            else if (spec == Commands.BendTable)
            {
                ExportSimpleBendTableAsync();
            }
            else if (spec == Commands.RefreshUnfoldSize)
            {
                // Passes the xCAD active-document wrapper rather than the raw IActiveDoc2 used by
                // the other handlers.
                RefreshUnfoldSizeAll(Application.Documents.Active);
            }
            else if (spec == Commands.UpdateDrawing)
            {
                UpdateDrawing();
            }
            else if (spec == Commands.BatchConvert)
            {
                BatchConvert();
            }
            else if (spec == Commands.SheetMetalDrawing)
            {
                SheetMetalDrawing();
            }
            else if (spec == Commands.AssemblyDrawing)
            {
                AssemblyDrawing();
            }
            else if (spec == Commands.BatchDrawing)
            {
                BatchDrawing();
            }
            else if (spec == Commands.SubAssemblyDrawing)
            {
                SubAssemblyDrawing();
            }
            else if (spec == Commands.CloseAll)
            {
                CloseAll();
            }
            else if (spec == Commands.DwgMerge)
            {
                DwgMerge();
            }
            else if (spec == Commands.PdfMerge)
            {
                PdfMerge();
            }
            else if (spec == Commands.FoldingDwgMerge)
            {
                UnFoldingDwgMerge();
            }
            else if (spec == Commands.Settings)
            {
                OpenSettings();
            }
            else if (spec == Commands.CloseAllFolder)
            {
                CloseAllFolder();
            }
            else if (spec == Commands.SheetMetalUpdater)
            {
                UpdateSheetMetal();
            }
            else if (spec == Commands.ReportTools)
            {
                ShowReportTools();
            }
        }

        /// <summary>
        /// 显示报表工具
        /// </summary>
        private void ShowReportTools()
        {
            // Report files are looked up in Assets/Reports beside the add-in assembly. There is no
            // catch, so failures propagate out of the click handler.
            var reportsDir = Path.Combine(Path.GetDirectoryName(typeof(GalroLioAddin).Assembly.Location), "Assets", "Reports");
            var reportTools = new Views.ReportTools(reportsDir);
            SetParent(reportTools);
            reportTools.ShowDialog();
        }

        /// <summary>
        /// 批量设置钣金展开长度
        /// </summary>
        private void UpdateSheetMetal()
        {
            var doc = Application.Sw.IActiveDoc2;
            if (doc == null)
            {
                MessageBoxUtils.ShowWarning("请先打开文档!");
                return;
            }
            // Declared outside the try so the catch and finally can reach it.
            LoggerWindow win = null;
            try
            {
                // Log files go to a GalroLio\log folder under the user's roaming application data.
                win = new LoggerWindow("更新钣金折弯参数", "通过设置的折弯表来更新参数！", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalroLio", "log"));
                win.IsWorking = true;
                SetParent(win);
                // Show instead of ShowDialog, so the call returns and UpdateBend runs with the
                // window already visible.
                win.Show();
                // UpdateBend writes its progress to the window's logger and receives the window
                // view model's token.
                BendUtils.UpdateBend(doc, win.Logger, win.ViewModel.Token);
            }
            catch (Exception ex)
            {
                // Failures are written to the window's log rather than shown in a message box.
                if (win != null)
                {
                    win.Logger?.Error($"导出失败：{ex}");
                }
            }
            finally
            {
                // Runs after success or failure, clearing the working state and then asking the
                // window's view model to close.
                if (win != null)
                {
                    win.IsWorking = false;
                }
                if (win != null)
                {
                    win.ViewModel.NeedToClose();
                }
            }
        }

        /// <summary>
        /// 打开设置窗口
        /// </summary>
        private void OpenSettings()
        {
            try
            {
                // The window edits the shared singleton, so saved changes are what the export and
                // drawing commands read next.
                var win = new Views.SettingsWindow(GalroLioIoc.Default.GetService<SettingsViewModel>());
                SetParent(win);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex);
            }
        }

        /// <summary>
        /// Enables drag-and-drop on the task pane by reaching its hosting control through
        /// reflection.
        /// </summary>
        private void GetHost()
        {
            if (_pane == null)
            {
                return;
            }

            // 通过反射访问 _pane 的内部 TaskPaneHost
            var fieldInfo = _pane.GetType().GetField("m_WinCtrl", BindingFlags.NonPublic | BindingFlags.Instance);
            if (fieldInfo == null)
            {
                return;
            }

            // If the field holds something other than an ElementHost, the cast yields null and
            // nothing is changed. A non-null result is kept in _paneElementHost.
            _paneElementHost = fieldInfo?.GetValue(_pane) as ElementHost;
            if (_paneElementHost != null)
            {
                _paneElementHost.AllowDrop = true; // 确保启用拖放
            }
        }
    }
}
