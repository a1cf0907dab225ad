/*
 * Builds BOM data and drawing commands for the SolidWorks add-in. The BOM path reads a named
 * BOMConfig from the config file beside the add-in and filters the assembly's components by custom
 * properties. It collects one row per part file into inputs["items"], summing quantities, and when
 * the Excel template has a 缩略图 header cell it writes part thumbnails into the template file below
 * that header. The other commands act on the active SolidWorks document. They check its type, then
 * open converter or batch-drawing windows, create or update the top assembly drawing, or add and
 * arrange dimensions in drawing views, showing errors in message boxes.
 */
using GalroLio.Controls;
using GalroLio.Controls.Services;
using GalroLio.Controls.Utils;
using GalroLio.Controls.ViewModels;
using GalroLio.Sw.Controls;
using GalroLio.Sw.Utils;
using GalroLio.Sw.ViewModels;
using GalroLio.Sw.Views;
using Microsoft.Extensions.DependencyInjection;
using MiniExcelLibs;
using MiniExcelLibs.Attributes;
using MiniExcelLibs.OpenXml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Linq;
using System.Xml.XPath;
using Xarial.XCad.Base.Attributes;
using Xarial.XCad.SolidWorks;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
namespace GalroLio.Sw
{
    [Guid("6877AF96-14FA-4D34-986B-633320B01AA1"), ComVisible(true)]
    [Title("电气柜智能研发设计平台")]
    [Icon(typeof(Properties.Icons), nameof(Properties.Icons.logo128))]
    public sealed partial class GalroLioAddin : SwAddInEx, IHostApplication, ISwTemplatesService
    {
        #region BOM

        private void AddPartsInfo(Xarial.XCad.SolidWorks.Documents.ISwDocument active, string selectedConfigName, Dictionary<string, object> inputs, string template, bool isRefreshUnfoldSize)
        {
            // The config file is resolved next to the add-in assembly under Assets/BOM;
            // GetSheetList reads the same file.
            var configPath = Path.Combine(Path.GetDirectoryName(typeof(GalroLioAddin).Assembly.Location), "Assets", "BOM", "BOMConfig.config");
            XDocument docmt = XDocument.Load(configPath);
            // All three queries select only the BOMConfig whose Name equals selectedConfigName,
            // and filters come only from Filters groups marked IsEnable='True'. Filter pairs with
            // an empty property or value are dropped, so they never match empty values.
            var filterNodes = docmt.XPathSelectElements($"//BOMConfig[@Name='{selectedConfigName}']/Filters[@IsEnable='True']/Filter");
            var asmNodes = docmt.XPathSelectElements($"//BOMConfig[@Name='{selectedConfigName}']/AsmPropertiees/AsmProperty").Select(xe => xe.Attribute("SWProperty").Value.Trim()).Where(s => !string.IsNullOrEmpty(s));
            // BOM item names keep their config order; names starting with { are treated as
            // placeholders in AddPartInfo rather than read as properties.
            var propNames = docmt.XPathSelectElements($"//BOMConfig[@Name='{selectedConfigName}']/BOMItems/BOMItem").Select(xe => xe.Attribute("SWProperty").Value.Trim()).Where(s => !string.IsNullOrEmpty(s));
            //过滤条件
            var filter = filterNodes.Select(xe => (Property: xe?.Attribute("SWProperty").Value.Trim(), Value: xe?.Attribute("Value").Value.Trim()))
                .Where(x => !string.IsNullOrEmpty(x.Property) && !string.IsNullOrEmpty(x.Value));
            //这里只向下遍历，不向上
            var components = active.Model.GetAllComp(false, true).Select(c => c.IGetModelDoc()).Where(
                d => !filter.Any() || filter.Any(x => d?.GetCustomInfoValue("", x.Property) == x.Value));   // 没有启用的过滤条件时全部列出
            //循环输出各个零件的属性

            var thumbnailHeader = MiniExcel.Query(template).Cast<IDictionary<string, object>>()
                               .Select((value, index) => (value, index)).FirstOrDefault(d=>d.value.Values.Contains("缩略图"));
            // Filters are ORed: a component is kept when any one enabled filter's property value
            // matches. MiniExcel reads the template without a header row, so each row is keyed by
            // column letter, and the first row holding 缩略图 marks the thumbnail column. If no such
            // row exists, the default tuple has a null value and index 0, so isNeedInsert is
            // false. Example: the header in the third row (index 2) under column C gives
            // insertBeginRow 3 and the reference C4, whose zero-based Col is 2.
            int insertBeginRow = thumbnailHeader.index + 1;
            int columnIndex = 0;
            var isNeedInsert = thumbnailHeader.value != null;
            if (isNeedInsert)
            {
                var thumbnailColumn = thumbnailHeader.value.FirstOrDefault(dv => dv.Value?.ToString() == "缩略图").Key;
                columnIndex = new CellReference($"{thumbnailColumn}{insertBeginRow + 1}").Col;
            }
            // Assembly-level properties go straight into inputs, keyed by property name, before
            // any part rows are built.
            AddAsmInfo(asmNodes, active.Model.Extension.CustomPropertyManager[""], inputs);
            List<Dictionary<string, object>> items = new List<Dictionary<string, object>>();
            // inputs must hold a quantity entry convertible to int; every part's count is
            // multiplied by it.
            var count = Convert.ToInt32(inputs["quantity"]);
            var thumbnailLocation = new List<(int, int, int, int, string path)>();
            foreach (var pi in components)
            {
                // Properties are read from the file-level manager (empty configuration name);
                // components with no model document are skipped.
                if (pi == null) continue;
                var pm = pi.Extension.CustomPropertyManager[""];
                //更新拆弯展开尺寸和尺寸包络
                AddPartInfo(items, count, propNames, pm, pi, thumbnailLocation, (columnIndex, insertBeginRow, isNeedInsert), isRefreshUnfoldSize);
            }
            // Thumbnails are written only after every row has its location, so the template file
            // is read and rewritten once.
            if (isNeedInsert)
            {
                InsertThumbnail(thumbnailLocation, template);
            }
            inputs["items"] = items;
        }

        /// <summary>
        /// Opens the template workbook, anchors a 256x256 thumbnail of each listed file in the
        /// first sheet, and overwrites the template with the result. Failures are shown as a
        /// warning and not rethrown, so AddPartsInfo still stores the items without images.
        /// </summary>
        private void InsertThumbnail(List<(int startColumn, int startRow,int widthIndex,int heightIndex,string path)> thumbnailLocation, string templatePath)
        {
            IWorkbook workbook = null;
            try
            {
                workbook = WorkbookFactory.Create(new MemoryStream(File.ReadAllBytes(templatePath)));   // 不占用文件，下面才能重写它
                ISheet sheet = workbook.GetSheetAt(0);
                foreach (var location in thumbnailLocation)
                {
                    int anchorStartColumn = location.startColumn;
                    int anchorStartRow = location.startRow;
                    int anchorWidthIndex = location.widthIndex;
                    int anchorHeightIndex = location.heightIndex;
                    // The thumbnail comes from the Windows shell for the part file path and is
                    // added to the workbook as BMP picture data.
                    byte[] imgData = Utils.WindowsThumbnailProvider.GetThumbnailToByte(location.path, 256, 256, ThumbnailOptions.None);
                        int pictureIndex = workbook.AddPicture(imgData, PictureType.BMP);
                        IDrawing drawing = sheet.CreateDrawingPatriarch();

                        // The anchor runs from cell corner (startColumn, startRow) to (widthIndex,
                        // heightIndex), zero-based and with no offsets; AddPartInfo makes it two
                        // columns wide and one row high.
                        XSSFClientAnchor anchor = new XSSFClientAnchor(0, 0, 0, 0, anchorStartColumn, anchorStartRow, anchorWidthIndex, anchorHeightIndex);

                    IPicture picture = drawing.CreatePicture(anchor, pictureIndex);
                }
                // File.Create truncates the template, so the whole workbook with the new pictures
                // replaces the original file.
                using (FileStream fs = File.Create(templatePath))
                {
                    workbook.Write(fs);
                }
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowWarning("插入缩略图失败：" + ex.Message, Title);
            }
            finally
            {
                // workbook stays null if loading threw, so Close runs only on a workbook that was
                // created.
                workbook?.Close();
            }
        }

        /// <summary>
        /// Adds one BOM row for doc to parts, or merges it into an existing row with the same file
        /// name. Merging is keyed on the Name entry, which is set only when bomItems contains a
        /// {Quantity} item; without one, every occurrence becomes its own row.
        /// </summary>
        private void AddPartInfo(List<Dictionary<string, object>> parts, int quantity, IEnumerable<string> bomItems, SolidWorks.Interop.sldworks.CustomPropertyManager pm
            , SolidWorks.Interop.sldworks.ModelDoc2 doc
            ,List<(int,int,int,int,string)> thumbnailLocation
            , (int beginColumn, int beginRow,bool isNeedInsert) startThumbnailAddress,bool isRefreshUnfoldSize)
        {
            var row = new Dictionary<string, object>();
            var fileName = Path.GetFileName(doc.GetPathName());
            var existDic = parts.FirstOrDefault(dic => dic.TryGetValue("Name", out var name) && name?.ToString() == fileName);
            if (existDic != null)
            {
                // Each further occurrence adds quantity, matching the 1 × quantity given to the
                // first. Example: a part appearing three times with quantity 2 ends with 数量 6.
                // Merged occurrences add no thumbnail and no new 序号.
                existDic["数量"] = (int)existDic["数量"] + quantity;
                return;
            }
            // Only parts whose 零件类别 property equals 钣金件 get their unfold and bounding sizes
            // refreshed. This happens once per file, before the BOM properties are read.
            if (isRefreshUnfoldSize)
            {
                var ItemClass = "零件类别";
                var sheetMetalName = "钣金件";
                if (pm.Get(ItemClass) == sheetMetalName)
                {
                    RefreshUnfoldSize(doc);
                    RefreshBoundingSize(doc);
                }
            }
            foreach (var item in bomItems)
            {
                if (string.IsNullOrEmpty(item)) continue;
                if (!item.StartsWith("{"))
                {
                    // Get2's second output is the resolved value, and that is what the row stores.
                    pm.Get2(item, out _, out string value);
                    row[item] = value;
                }
                else if (item.Contains("{Quantity}"))
                {
                    // A {Quantity} placeholder adds the Name key used for merging and a starting
                    // count of 1; other brace placeholders add nothing.
                    row["Name"] = fileName;
                    row["数量"] = 1;
                }
            }
            if (startThumbnailAddress.isNeedInsert)
            {

                var startColumnIndex = startThumbnailAddress.beginColumn;
                // Each new row takes the next template row below the header. Example: with
                // beginRow 3 and two parts already listed, the anchor spans rows 5 to 6 and
                // columns startColumn to startColumn + 2.
                var beginRow = parts.Count() + startThumbnailAddress.beginRow;
                var endColumnIndex = startColumnIndex + 2;
                var endRow = beginRow + 1;
                thumbnailLocation.Add((startColumnIndex,beginRow,endColumnIndex,endRow,doc.GetPathName()));
            }
            if (row.TryGetValue("数量", out object existQue))
            {
                // Scales the starting count of 1 by quantity; the cast relies on the int set
                // above.
                row["数量"] = (int)existQue * quantity;
            }
            // 序号 numbers the rows from 1 in insertion order.
            row["序号"] = parts.Count() + 1;
            parts.Add(row);
        }
        /// <summary>
        /// Copies each named assembly property's resolved value into inputs, overwriting any entry
        /// with the same key; empty names are skipped.
        /// </summary>
        private void AddAsmInfo(IEnumerable<string> asmProperties, SolidWorks.Interop.sldworks.CustomPropertyManager pm, Dictionary<string, object> inputs)
        {
            foreach (var item in asmProperties)
            {
                if (string.IsNullOrEmpty(item)) continue;
                pm.Get2(item, out _, out string value);
                inputs[item] = value;
            }
        }
        #endregion

        /// <summary>
        /// Lists every BOMConfig in the config file as a Sheet, with the template path resolved
        /// relative to the config's folder. CanRefreshUnfoldSize is true only for the exact text
        /// True. Any failure, including a missing TempPath that makes Path.Combine throw, is
        /// rethrown as one exception carrying the config path and the original error.
        /// </summary>
        private IReadOnlyList<Client.Models.Sheet> GetSheetList()
        {
            var configPath = Path.Combine(Path.GetDirectoryName(typeof(GalroLioAddin).Assembly.Location), "Assets", "BOM", "BOMConfig.config");
            try
            {                              
                return XDocument.Load(configPath).
                    XPathSelectElements("//BOMConfig").Select(xe => new Client.Models.Sheet
                    {
                        FileName = xe.Attribute("Name")?.Value,
                        TemplatePath = Path.Combine(Path.GetDirectoryName(configPath), xe.Attribute("TempPath")?.Value),
                        CanRefreshUnfoldSize = xe.Attribute("CanRefreshUnfoldSize")?.Value == "True"

                    }).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception($"未能正确读取BOM配置文件【{configPath}】：{ex}");
            }

        }


        /// <summary>
        /// 批量转换
        /// </summary>
        private void BatchConvert()
        {
            try
            {
                // The converter window is modal, so this command returns only after it closes.
                var window = new Views.DrawingConverter(new ViewModels.DrawingConverterViewModel(Application.Sw, _logger));
                SetParent(window);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                _logger?.Error("错误：" + ex.Message);
                MessageBoxUtils.ShowError(ex, "电气柜智能研发设计平台");
            }
        }


        #region 公司信息
        /// <summary>
        /// Copies five enterprise fields into inputs under fixed keys; enterpriseInfo must not be
        /// null.
        /// </summary>
        private void AddEnterpriseInfo(Dictionary<string, object> inputs, Client.Models.EnterpriseInfo enterpriseInfo)
        {
            inputs["companyName"] = enterpriseInfo.CompanyName;
            inputs["address"] = enterpriseInfo.Address;
            inputs["telephoneNumber"] = enterpriseInfo.TelephoneNumber;
            inputs["email"] = enterpriseInfo.Email;
            inputs["contact"] = enterpriseInfo.Contact;
        }
        #endregion

        /// <summary>
        /// 从总装配体生成电气柜汇总工程图
        /// </summary>
        public void AssemblyDrawing()
        {
            try
            {
                var swModel = Application.Sw.IActiveDoc2;
                if (swModel == null)
                {
                    MessageBoxUtils.ShowWarning("需要打开文档！", "电气柜智能研发设计平台");
                    return;
                }

                if (swModel.GetTypeEx() != SolidWorks.Interop.swconst.swDocumentTypes_e.swDocASSEMBLY)
                {
                    MessageBoxUtils.ShowWarning("当前不是装配体！", "电气柜智能研发设计平台");
                    return;
                }

                // Project custom properties are read once and passed either to the update of an
                // existing drawing or to the new one.
                Dictionary<string, string> projectCusPropertyValues = swModel.GetProjectCustomProperties();

                string currentModelPath = swModel.GetPathName();
                string drawingCdrPath = DrawingUpdater.FindReferenceDrawing(Application.Sw, currentModelPath);
                if (File.Exists(drawingCdrPath))
                {
                    // Any answer but Yes keeps the existing drawing: it is refreshed with the
                    // project properties and activated, and no new drawing is built.
                    var dr = MessageBox.Show($"总配体工程图已经存在，是否需要覆盖已有工程图？", "电气柜智能研发设计平台", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (dr != MessageBoxResult.Yes)
                    {
                        DrawingUpdater.UpdateDrawing(Application.Sw, drawingCdrPath, null, false, false, projectCusPropertyValues);
                        Application.Sw.ActivateDoc(Path.GetFileName(drawingCdrPath));
                        return;
                    }
                }

                var settingsVm = GalroLioIoc.Default.GetService<SettingsViewModel>();
                // The template from settings is used only when that file exists; otherwise the
                // bundled gb_a3.drwdot beside the add-in is used.
                string templatePath = File.Exists(settingsVm.TopAssemblyDrawingTemplateFile) ?
                       settingsVm.TopAssemblyDrawingTemplateFile : Path.Combine(Path.GetDirectoryName(typeof(GalroLioAddin).Assembly.Location), "Assets", "DrawingTemplates", "gb_a3.drwdot");

                // The new drawing goes in the assembly's folder, based on the assembly's name with
                // the .SLDDRW extension, and SolveName picks the final name.
                string newDrawingPath = SheetMetalBatchDrawingViewModel.SolveName(Path.GetDirectoryName(currentModelPath),
                    Path.GetFileNameWithoutExtension(currentModelPath), ".SLDDRW");
                var builder = new DrawingBuilder.NormalDrawingBuilder(Application.Sw, swModel);
                // The builder steps run in order: create the drawing from the template, inject the
                // project properties, then create the views.
                builder.CreateDrawingByTemplate(templatePath, newDrawingPath).InjectCustomProperties(projectCusPropertyValues, 1).CreateViews();
            }
            catch (Exception ex)
            {
                _logger?.Error($"错误：{ex}");
                MessageBoxUtils.ShowError(ex, "电气柜智能研发设计平台");
            }
        }
        #region 参考图处理
        /// <summary>
        /// 更新当前工程图参考的单个模型
        /// </summary>
        private void UpdateDrawing()
        {
            var swModel = Application.Sw.IActiveDoc2;
            if (swModel == null)
            {
                MessageBoxUtils.ShowWarning("需要打开文档！", "电气柜智能研发设计平台");
                return;
            }
            var openFile = swModel.GetPathName();
            if (string.IsNullOrEmpty(openFile))
            {
                MessageBoxUtils.ShowWarning("需要打开一个保存的文档！", "电气柜智能研发设计平台");
                return;
            }
            if (swModel.GetTypeEx() != SolidWorks.Interop.swconst.swDocumentTypes_e.swDocASSEMBLY)
            {
                MessageBoxUtils.ShowWarning("需要打开总装配体文档！", "电气柜智能研发设计平台");
                return;
            }
            try
            {
                var directoryName = Path.GetDirectoryName(openFile);
                // The view model loads the drawings found under the assembly's folder and receives
                // the project properties to inject.
                var vm = new Views.DrawingUpdaterViewModel(Application.Sw, directoryName, _logger)
                {
                    InjectCusProperties = swModel.GetProjectCustomProperties()
                };
                vm.Load();

                if (swModel.GetTypeEx() == SolidWorks.Interop.swconst.swDocumentTypes_e.swDocASSEMBLY)
                {
                    // GetComponents(false) returns components at all levels, so nested ones are
                    // counted too. Grouping the paths gives the instance count per file. Example:
                    // a part used twice at the top and once in a subassembly counts 3.
                    var comps = (((SolidWorks.Interop.sldworks.IAssemblyDoc)swModel).GetComponents(false) as object[])?.Cast<SolidWorks.Interop.sldworks.IComponent2>().Select(p => p.GetPathName()).Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
                    if (comps != null)
                    {
                        var dict = comps.GroupBy(p => p).ToDictionary(p => p.Key, p => p.Count());
                        var viewmodels = vm.Nodes?.SelectMany(p => p.GetAllItemNode())?.Where(p => !p.IsFolder && !p.IsEmpty)?.ToList();
                        if (viewmodels != null)
                        {
                            foreach (var viewModel in viewmodels)
                            {
                                // For each drawing node, the second entry of its dependency array
                                // is looked up as a component path. A match sets the node's count,
                                // and nodes without one are left unchanged.
                                var refDocs = Application.Sw.GetDocumentDependencies2(viewModel.PathName, false, true, false) as string[];
                                if (refDocs != null && refDocs.Length >= 2)
                                {
                                    if (dict.TryGetValue(refDocs[1], out var value))
                                    {
                                        viewModel.Count = value;
                                    }
                                }
                            }
                        }
                    }
                }
                var window = new Views.DrawingUpdaterView(vm);
                SetParent(window);
                // Show opens the updater modeless, unlike the dialogs of the other commands.
                window.Show();
            }
            catch (Exception ex)
            {
                _logger?.Error("错误：" + ex.Message);
                MessageBoxUtils.ShowWarning(ex.Message, "电气柜智能研发设计平台");
            }
        }
        #endregion
 
        /// <summary>
        /// 批量创建钣金零件的2D图
        /// </summary>
        private void BatchDrawing()
        {
            try
            {
                // The final true argument is the only difference from SubAssemblyDrawing, which
                // passes false.
                var window = new Views.SheetMetalBatchDrawingWindow(new ViewModels.SheetMetalBatchDrawingViewModel(Application.Sw, _logger, true));
                SetParent(window);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                _logger?.Error("错误：" + ex.Message);
                MessageBoxUtils.ShowWarning(ex.Message, "电气柜智能研发设计平台");
            }
        }

        /// <summary>
        /// 对箱体及其子零件创建2D图
        /// </summary>
        private void SubAssemblyDrawing()
        {
            try
            {
                var window = new Views.SheetMetalBatchDrawingWindow(new ViewModels.SheetMetalBatchDrawingViewModel(Application.Sw, _logger, false));
                SetParent(window);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                _logger?.Error($"错误：{ex}");
                MessageBoxUtils.ShowError(ex, "电气柜智能研发设计平台");
            }
        }

        /// <summary>
        /// Adds box annotations to each view on the current sheet of the active drawing, skipping
        /// views whose orientation name or view name contains 轴.
        /// </summary>
        private void AddDrawingSheetDimension()
        {
            var swModel = Application.Sw.IActiveDoc2;
            var dwgDoc = swModel as SolidWorks.Interop.sldworks.IDrawingDoc;
            //获取当前的工程图视图
            if (dwgDoc == null)
            {
                MessageBoxUtils.ShowWarning("请打开一个工程图", "电气柜智能研发设计平台");
                return;
            }
            try
            {
                var curSheet = dwgDoc.GetCurrentSheet() as SolidWorks.Interop.sldworks.ISheet;
                if (curSheet == null)
                {
                    MessageBoxUtils.ShowWarning("当前工程图未能找到图纸", "电气柜智能研发设计平台");
                    return;
                }
                // A sheet with no views gives a null array, which becomes an empty sequence, so
                // the loop does nothing.
                var views = (curSheet.GetViews() as object[])?.Cast<SolidWorks.Interop.sldworks.IView>() ?? Array.Empty<SolidWorks.Interop.sldworks.IView>();
                foreach (SolidWorks.Interop.sldworks.IView view in views)
                {
                    if (view.GetOrientationName().Contains("轴") || view.GetName2().Contains("轴")) continue;
                    DrawingBuilder.SheetMetalDrawingBuilder.AddBoxAnnotation(swModel, view, true);
                }
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex, "电气柜智能研发设计平台");
            }
        }

        /// <summary>
        /// Adds a box annotation to the view the user selected; if the first selected object is not
        /// a view, it only sets a status bar hint and returns.
        /// </summary>
        private void AddOutlineDimension()
        {
            var swModel = Application.Sw.IActiveDoc2;
            if (!(swModel is SolidWorks.Interop.sldworks.IDrawingDoc))
            {
                MessageBoxUtils.ShowWarning("请打开一个工程图", "电气柜智能研发设计平台");
                return;
            }
            //获取当前的工程图视图
            try
            {
                // Index 1 is the first selected object, and mark -1 accepts any selection mark.
                var view = swModel.ISelectionManager.GetSelectedObject6(1, -1) as SolidWorks.Interop.sldworks.IView;
                if (view == null)
                {
                    (Application.Sw.Frame() as SolidWorks.Interop.sldworks.IFrame)?.SetStatusBarText("请选中一个要标注的视图！");
                    return;
                }
                DrawingBuilder.SheetMetalDrawingBuilder.AddBoxAnnotation(swModel, view, true);
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex, "电气柜智能研发设计平台");
            }
        }
        /// <summary>
        /// 自动标注间距为表面到实体距离 0.006M
        /// </summary>
        private void AutoArrangeDimensions()
        {
            var swModel = Application.Sw.IActiveDoc2;
            var dwgDoc = swModel as SolidWorks.Interop.sldworks.IDrawingDoc;
            //获取当前的工程图视图
            if (dwgDoc == null)
            {
                MessageBoxUtils.ShowWarning("请打开一个工程图", "电气柜智能研发设计平台");
                return;
            }
            try
            {
                var sheetNames = (dwgDoc.GetSheetNames() as object[])?.Cast<string>().ToArray();
                if (sheetNames == null || sheetNames.Length <= 0) return;
                // Selection is cleared first so that only the dimensions selected below take part
                // in the arrange step.
                swModel.ClearSelection();
                bool hasDefinition = false;
                for (int i = 0; i < sheetNames.Length; i++)
                {
                    var curSheet = dwgDoc.get_Sheet(sheetNames[i]) as SolidWorks.Interop.sldworks.ISheet;
                    var views = (curSheet.GetViews() as object[])?.Cast<SolidWorks.Interop.sldworks.IView>().ToArray();
                    if (views == null) continue;
                    foreach (var view in views)
                    {
                        //右上角用于展示侧面到正面的距离等的描述视图 会生成其他类型的标注所以不能暴力选择全部图元
                        var annos = view.GetAnnotations() as object[];
                        if(annos != null)
                        {
                            var dimTypes = annos.OfType<SolidWorks.Interop.sldworks.Annotation>().Where(ann => ann.GetType() == (int)SolidWorks.Interop.swconst.swAnnotationType_e.swDisplayDimension);
                            foreach (var dimType in dimTypes)
                            {
                                if (dimType == null) continue;
                                // Select3 with true appends, so dimensions from all views on all
                                // sheets build one combined selection.
                                dimType.Select3(true, null);
                                hasDefinition = true;
                            }
                        }

                    }
                }
                // AlignDimensions runs only when at least one dimension was selected; 0.006 is the
                // spacing in metres, the SolidWorks API unit.
                if(hasDefinition)
                    swModel.Extension.AlignDimensions((int)SolidWorks.Interop.swconst.swAlignDimensionType_e.swAlignDimensionType_AutoArrange, 0.006);
                // The selection is cleared and the graphics redrawn whether or not anything was
                // arranged.
                swModel.ClearSelection2(true);
                swModel.GraphicsRedraw2();
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex, "电气柜智能研发设计平台");
            }
        }
    }
}
