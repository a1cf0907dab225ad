/*
 * Creates drawings for the sheet-metal parts of the active assembly and, when not in batch mode,
 * also for its subassemblies. Load reads the project custom properties once and then fills Items.
 * In batch mode it adds every sheet-metal part of the top assembly. Otherwise it adds each
 * distinct subassembly followed by its own sheet-metal parts, merging repeats into Count. Each row
 * looks for existing drawings that reference its model and starts selected only when none is
 * found. Create then builds a drawing for each selected row from the template chosen by the
 * settings, injecting the stored properties and count. It closes and deletes the drawing when a
 * step fails.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalroLio.Controls;
using GalroLio.Controls.ViewModels;
using GalroLio.Sw.DrawingBuilder;
using GalroLio.Sw.Utils;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace GalroLio.Sw.ViewModels
{
    public sealed partial class BatchDrawingItem : ObservableObject
    {
        public BatchDrawingItem(IModelDoc2 doc, string filePathName, string category, List<string> existDrawings)
        {
            Doc = doc;
            FilePathName = filePathName;
            Category = category;
            ExistDrawings = existDrawings;
            // Rows start selected only when no existing drawing references their model.
            _isSelected = !IsDrawingExist;
        }

        public IModelDoc2 Doc { get; }

        public string FilePathName { get; }

        public string Name => Path.GetFileNameWithoutExtension(FilePathName);

        public string Category { get; }

        public List<string> ExistDrawings { get; }

        public bool IsDrawingExist => ExistDrawings.Count > 0;

        /// <summary>
        /// Load overwrites this with the number of component instances. AddParts adds to it when
        /// the same part turns up under another subassembly.
        /// </summary>
        public int Count { get; set; } = 1;

        [ObservableProperty]
        private bool _isSelected;

        [ObservableProperty]
        private bool _finished;

        [ObservableProperty]
        private string _errorMsg;
    }

    public sealed partial class SheetMetalBatchDrawingViewModel : ObservableObject
    {
        private const string SheetMetalCategory = "钣金件";
        private const string AssemblyCategory = "装配体";
        private readonly ISldWorks _app;
        private readonly ILogger _logger;
        /// <summary>
        /// Starts empty, so Create still passes a dictionary if Load never succeeded.
        /// </summary>
        private Dictionary<string, string> _projectProperties = new Dictionary<string, string>();

        public SheetMetalBatchDrawingViewModel(ISldWorks app, ILogger logger, bool isBatch)
        {
            _app = app;
            _logger = logger;
            IsBatch = isBatch;
        }

        /// <summary>
        /// true: 总装配体下全部钣金件；false: 各子装配体及其钣金件
        /// </summary>
        public bool IsBatch { get; }

        public ObservableCollection<BatchDrawingItem> Items { get; } = new();

        /// <summary>
        /// 读取当前装配体的零件列表
        /// </summary>
        public void Load()
        {
            Items.Clear();
            var doc = _app.IActiveDoc2;
            if (doc == null || doc.GetTypeEx() != swDocumentTypes_e.swDocASSEMBLY)
            {
                throw new InvalidOperationException("请先打开装配体！");
            }
            // 创建工程图时会关闭其他文档，项目属性在此读取一次
            _projectProperties = doc.GetProjectCustomProperties();
            if (IsBatch)
            {
                // Batch mode takes parts straight from the top assembly and adds no assembly rows.
                AddParts(doc.GetAllComp(false, false));
                return;
            }
            // Grouping by path, ignoring case, gives one row per subassembly file. For example,
            // three instances of the same subassembly give one row with Count 3.
            var subs = doc.GetAllComp(true).Where(c => c.IGetModelDoc()?.GetTypeEx() == swDocumentTypes_e.swDocASSEMBLY)
                .GroupBy(c => c.GetPathName(), StringComparer.OrdinalIgnoreCase);
            foreach (var sub in subs)
            {
                var subDoc = sub.First().IGetModelDoc();
                var item = ReadActiveDoc(_app, subDoc, true, AssemblyCategory);
                item.Count = sub.Count();
                Items.Add(item);
                // Each subassembly's parts are listed after its own row.
                AddParts(subDoc.GetAllComp(false, false));
            }
        }

        private void AddParts(IEnumerable<IComponent2> comps)
        {
            // Virtual components are excluded. Components whose model doc is null are also
            // dropped, because the null-conditional yields null rather than true.
            var parts = comps.Where(c => !c.IsVirtual && c.IGetModelDoc()?.IsSheetMetalPart() == true)
                .GroupBy(c => c.GetPathName(), StringComparer.OrdinalIgnoreCase);
            foreach (var part in parts)
            {
                // A part already listed from an earlier subassembly only gains count. For example,
                // 2 instances under one subassembly and 3 under another give a single row with
                // Count 5.
                var exist = Items.FirstOrDefault(p => string.Equals(p.FilePathName, part.Key, StringComparison.OrdinalIgnoreCase));
                if (exist != null)
                {
                    exist.Count += part.Count();
                    continue;
                }
                var item = ReadActiveDoc(_app, part.First().IGetModelDoc(), true, SheetMetalCategory);
                item.Count = part.Count();
                Items.Add(item);
            }
        }

        /// <summary>
        /// 为选中的零件创建工程图，逐个标记完成或记录错误
        /// </summary>
        [RelayCommand]
        public void Create()
        {
            // When settings is null the template is null, File.Exists(null) is false, and every
            // selected row fails with the missing-template message.
            var settings = GalroLioIoc.Default.GetService<SettingsViewModel>();
            foreach (var item in Items.Where(p => p.IsSelected))
            {
                // Declared outside the try so the catch can close and delete a half-built drawing.
                DrawingBuilder.DrawingBuilder builder = null;
                string path = null;
                try
                {
                    // 与 DrawingUpdater 替换图纸格式时所用的模板相同
                    var template = settings == null ? null : DrawingUpdater.GetSuitableDrawingTemplateFile(settings, item.Doc);
                    if (!File.Exists(template))
                    {
                        throw new FileNotFoundException("没找到工程图模板，请先设置模板！", template);
                    }
                    // The drawing goes next to the model, named after the model with unusable
                    // characters replaced.
                    path = SolveName(Path.GetDirectoryName(item.FilePathName), item.Name, ".SLDDRW");
                    if (item.Category == AssemblyCategory)
                    {
                        var normal = new NormalDrawingBuilder(_app, item.Doc);
                        builder = normal;
                        // The order of the chain is fixed: create from the template, then inject
                        // properties and count, then create the views.
                        normal.CreateDrawingByTemplate(template, path).InjectCustomProperties(_projectProperties, item.Count).CreateViews();
                    }
                    else
                    {
                        var sheetMetal = new SheetMetalDrawingBuilder(_app, item.Doc);
                        builder = sheetMetal;
                        sheetMetal.CreateDrawingByTemplate(template, path).InjectCustomProperties(_projectProperties, item.Count).CreateViews();
                        // A flange error is turned into an exception so it goes through the same
                        // cleanup as any other failure.
                        if (sheetMetal.FlangCreateError)
                        {
                            throw new InvalidOperationException(sheetMetal.ErrorMsg);
                        }
                    }
                    builder.Close();
                    item.ErrorMsg = null;
                    item.Finished = true;
                    _logger?.Information("创建工程图：" + path);
                }
                catch (Exception ex)
                {
                    _logger?.Error(ex, "创建工程图失败：" + item.FilePathName);
                    item.ErrorMsg = ex.Message;
                    // 创建失败的工程图关闭并删除
                    builder?.Close();
                    // builder is still null when the failure comes before construction, for
                    // example a missing template, so nothing is closed or deleted.
                    builder?.Delete(path);
                }
            }
        }

        /// <summary>
        /// 读取文档信息及已关联的工程图
        /// </summary>
        public static BatchDrawingItem ReadActiveDoc(ISldWorks app, IModelDoc2 doc, bool findDrawings, string category)
        {
            var path = doc.GetPathName();
            var drawings = new List<string>();
            // The search runs only when findDrawings is set, the path is non-empty and its folder
            // exists. Otherwise the list stays empty and the row starts selected.
            if (findDrawings && !string.IsNullOrEmpty(path) && Directory.Exists(Path.GetDirectoryName(path)))
            {
                // Keeps the .slddrw files in the model's folder whose dependency list contains the
                // model path. Drawings whose name matches the model's name sort first, since false
                // orders before true. For Bracket.sldprt, Bracket.SLDDRW comes before
                // Frame.slddrw.
                drawings = Directory.GetFiles(Path.GetDirectoryName(path))
                    .Where(p => string.Equals(Path.GetExtension(p), ".slddrw", StringComparison.OrdinalIgnoreCase) && !Path.GetFileName(p).StartsWith("~$"))
                    .Where(p => (app.GetDocumentDependencies2(p, true, true, true) as string[])?.Any(d => string.Equals(d, path, StringComparison.OrdinalIgnoreCase)) == true)
                    .OrderBy(p => !string.Equals(Path.GetFileNameWithoutExtension(p), Path.GetFileNameWithoutExtension(path), StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }
            return new BatchDrawingItem(doc, path, category, drawings);
        }

        /// <summary>
        /// 目录、名称、扩展名组成文件路径，名称中不能用于文件名的字符替换为 _
        /// </summary>
        public static string SolveName(string dir, string name, string ext)
        {
            // Characters below 32 and each of \ / : * ? " < > | become '_'. For example, "A/B:1"
            // becomes "A_B_1".
            var chars = name.Select(c => c < 32 || "\\/:*?\"<>|".IndexOf(c) >= 0 ? '_' : c).ToArray();
            return Path.Combine(dir, new string(chars) + ext);
        }
    }
}
