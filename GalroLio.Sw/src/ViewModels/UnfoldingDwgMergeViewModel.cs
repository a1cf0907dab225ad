/*
 * Takes .sldprt files, exports each sheet-metal part's flat pattern to a DWG next to the part,
 * then merges all exported DWGs into one output. Items are FoldItems, supplied by the CreateItem
 * override. Merge sets each item's Thickness and Material before ExportFoldDwg names the file from
 * the item's string form. Parts that are not sheet metal, or whose thickness cannot be read, are
 * skipped with a warning. The merge fails as a whole only when nothing was exported.
 */
using ACadSharp.IO;
using GalroLio.Controls.Utils;
using GalroLio.Sw.Utils;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FoldItem = GalroLio.Sw.GalroLioAddin.FoldItem;

namespace GalroLio.Sw.ViewModels
{
    public sealed class UnfoldingDwgMergeViewModel : MergeViewModel
    {
        private readonly ISldWorks _app;
        private readonly ILogger _logger;

        public UnfoldingDwgMergeViewModel(ISldWorks app, string dir, ILogger logger) : base(dir, ".sldprt")
        {
            _app = app;
            _logger = logger;
        }

        protected override MergeItem CreateItem(string file) => new FoldItem(file);

        /// <summary>
        /// 导出各钣金件的展开DWG并合并
        /// </summary>
        public override void Merge(string outputPath)
        {
            var files = new List<string>();
            // The cast relies on the items coming from CreateItem, which returns FoldItem here.
            foreach (FoldItem item in Items)
            {
                var opened = _app.HasOpened(item.FilePathName, out var doc);
                if (!opened)
                {
                    doc = _app.OpenDocEx(item.FilePathName);
                }
                try
                {
                    if (doc == null || !doc.IsSheetMetalPart() || !doc.TryGetSheetMetalThickness(out var thickness))
                    {
                        _logger?.Warning("不是钣金零件，跳过：" + item.FilePathName);
                        // continue inside the try still runs the finally, so a skipped document
                        // opened here is closed.
                        continue;
                    }
                    item.Thickness = thickness;
                    item.Material = ((IPartDoc)doc).GetMaterialPropertyName2("", out _);
                    // Takes the first configuration whose name contains "FLAT-PATTERN",
                    // remembering the active one so it can be restored after the export.
                    var flat = ((string[])doc.GetConfigurationNames()).FirstOrDefault(c => c.Contains("FLAT-PATTERN"));
                    var active = doc.ConfigurationManager.ActiveConfiguration?.Name;
                    if (flat != null)
                    {
                        doc.ShowConfiguration2(flat);
                        doc.ForceRebuild3(false);
                    }
                    files.Add(ExportFoldDwg(_app, item, doc));
                    // The original configuration is restored only when a flat configuration was
                    // shown and the active name was known.
                    if (flat != null && active != null)
                    {
                        doc.ShowConfiguration2(active);
                    }
                    _logger?.Information("导出展开DWG：" + files.Last());
                }
                finally
                {
                    if (!opened && doc != null)
                    {
                        _app.CloseDoc(doc.GetPathName());
                    }
                }
            }
            // Throwing here means no empty output DWG is written.
            if (files.Count == 0)
            {
                throw new InvalidOperationException("没有可导出展开图的钣金零件！");
            }
            DwgWriter.Write(outputPath, DwgMergeUtils.Merge(files));
        }

        /// <summary>
        /// 导出零件的钣金展开图，文件名为 FoldItem 的描述，返回DWG路径
        /// </summary>
        public static string ExportFoldDwg(ISldWorks app, FoldItem foldItem, IModelDoc2 doc)
        {
            // The output is the part's folder plus the FoldItem's string form plus ".dwg".
            var destPath = Path.Combine(Path.GetDirectoryName(foldItem.FilePathName), foldItem + ".dwg");
            // A false result becomes an exception. In Merge this exception ends the whole loop,
            // after the finally has closed the current document.
            var ok = ((IPartDoc)doc).ExportToDWG2(destPath, foldItem.FilePathName, (int)swExportToDWG_e.swExportToDWG_ExportSheetMetal, true, null, false, false, 1, null);
            if (!ok)
            {
                throw new InvalidOperationException("导出展开DWG失败：" + destPath);
            }
            return destPath;
        }
    }
}
