/*
 * Base class for drawing generators: it creates a drawing from a template, writes custom
 * properties, exports copies and closes the drawing. _drawingDoc is protected and stays null until
 * it is set, for example to the result of CreateDrawing. The instance Export and Close methods
 * work on that drawing and do nothing while it is null. Close clears the field, so calling it
 * twice does no harm. The static Export turns each enabled format flag into a file with the
 * source's name and that format's extension, beside the source or in outputDir.
 */
using GalroLio.Sw.Utils;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.IO;

namespace GalroLio.Sw.DrawingBuilder
{
    /// <summary>工程图生成器基类：按模板创建工程图、写入属性、导出、关闭</summary>
    public class DrawingBuilder
    {
        protected readonly ISldWorks _swApp;
        protected readonly IModelDoc2 _doc;
        protected readonly ILogger _logger;
        /// <summary>
        /// The drawing this builder manages; it is null until assigned and becomes null again after
        /// Close.
        /// </summary>
        protected IModelDoc2 _drawingDoc;

        public DrawingBuilder(ISldWorks swApp, IModelDoc2 doc, ILogger logger = null)
        {
            _swApp = swApp;
            _doc = doc;
            _logger = logger;
        }

        protected static IModelDoc2 CreateDrawing(ISldWorks swApp, string templatePathName, string savePathName)
        {
            // If NewDocument returns null this throws, so callers never get a null drawing.
            var drawing = swApp.NewDocument(templatePathName, (int)swDwgPaperSizes_e.swDwgPapersUserDefined, 0, 0) as IModelDoc2
                ?? throw new InvalidOperationException("无法根据模板创建工程图：" + templatePathName);
            // With an empty savePathName the drawing stays unsaved: its path is empty, and Close
            // falls back to the title.
            if (!string.IsNullOrEmpty(savePathName))
            {
                int errors = 0, warnings = 0;
                if (!drawing.Extension.SaveAs(savePathName, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent, null, ref errors, ref warnings))
                {
                    // The failed drawing has no path, so it is closed by title before the
                    // exception is thrown.
                    swApp.CloseDoc(drawing.GetTitle());
                    throw new IOException($"工程图保存失败：{savePathName}，错误码{errors}");
                }
            }
            return drawing;
        }

        public static void AddCustomProperties(IModelDoc2 doc, Dictionary<string, string> customProperties) => doc.AddCustomProperties(customProperties);

        /// <summary>
        /// Copies the input map so the caller's dictionary stays unchanged, then sets or replaces
        /// 数量 with the count, e.g. 3 becomes "3".
        /// </summary>
        public static void AddCustomPropertiesWithCount(IModelDoc2 doc, Dictionary<string, string> customProperties, int count)
            => doc.AddCustomProperties(new Dictionary<string, string>(customProperties) { ["数量"] = count.ToString() });

        /// <summary>导出文档到同目录（或指定目录）的同名文件；overwrite为false时保留已有文件</summary>
        public static IReadOnlyList<string> Export(ISldWorks swApp, IModelDoc2 doc, bool overwrite, bool dwg, bool pdf, bool dxf, bool jpg, bool stp = false, bool easm = false, bool eprt = false, string outputDir = null)
        {
            var source = doc.GetPathName();
            if (string.IsNullOrEmpty(source))
                throw new InvalidOperationException("当前文档未保存，无法导出！");
            var files = new List<string>();
            // The tuple order is both the export order and the order of the returned list; the stp
            // flag writes a .STEP extension.
            foreach (var (enabled, extension) in new[] { (dwg, ".DWG"), (pdf, ".PDF"), (dxf, ".DXF"), (jpg, ".JPG"), (stp, ".STEP"), (easm, ".EASM"), (eprt, ".EPRT") })
            {
                // The output name is the source name with the format's extension, e.g.
                // C:\a\Box.SLDDRW becomes C:\a\Box.PDF, or outputDir\Box.PDF when outputDir is
                // given.
                var file = Path.Combine(outputDir ?? Path.GetDirectoryName(source), Path.GetFileNameWithoutExtension(source) + extension);
                // When overwrite is false, an existing file is kept and that format is skipped.
                if (!enabled || (!overwrite && File.Exists(file)))
                    continue;
                // If the target exists but is locked, a numbered name such as Box(1).PDF is used,
                // so the returned path can differ from the one computed above.
                file = FilePathHelper.CheckIsOverwrite(file);
                object exportData = null;
                // Only PDF gets export data, set to include all sheets; the other formats pass
                // null.
                if (extension == ".PDF" && swApp.GetExportFileData((int)swExportDataFileType_e.swExportPdfData) is IExportPdfData pdfData)
                {
                    pdfData.SetSheets((int)swExportDataSheetsToExport_e.swExportData_ExportAllSheets, null);
                    exportData = pdfData;
                }
                int errors = 0, warnings = 0;
                // The Copy option writes a copy without moving the open document to the new file.
                // A failure throws with the error code and stops the remaining formats.
                if (!doc.Extension.SaveAs(file, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)(swSaveAsOptions_e.swSaveAsOptions_Silent | swSaveAsOptions_e.swSaveAsOptions_Copy), exportData, ref errors, ref warnings))
                    throw new IOException($"导出失败：{file}，错误码{errors}");
                files.Add(file);
            }
            return files;
        }

        /// <summary>导出生成的工程图；stp时另导出模型的STEP</summary>
        public DrawingBuilder Export(bool overwrite, bool dwg, bool pdf, bool dxf, bool jpg, bool stp, string outputDir, bool rebuild, Action<string> onExported)
        {
            if (_drawingDoc == null)
                return this;
            // ForceRebuild3(false) rebuilds all levels, not only the top level.
            if (rebuild)
                _drawingDoc.ForceRebuild3(false);
            // Drawing formats only; stp is left false here because the STEP file comes from the
            // model, not from the drawing.
            var files = new List<string>(Export(_swApp, _drawingDoc, overwrite, dwg, pdf, dxf, jpg, outputDir: outputDir));
            // The model's STEP file goes to the same outputDir but takes the model's file name,
            // not the drawing's.
            if (stp)
                files.AddRange(Export(_swApp, _doc, overwrite, false, false, false, false, true, outputDir: outputDir));
            // Logging and the callback run only after every export has succeeded, because an
            // exception above skips this loop.
            foreach (var file in files)
            {
                _logger?.Information("已导出：" + file);
                onExported?.Invoke(file);
            }
            return this;
        }

        public void Close()
        {
            if (_drawingDoc == null)
                return;
            var name = _drawingDoc.GetPathName();
            // Closes by path when the drawing was saved, otherwise by title, and then drops the
            // reference.
            _swApp.CloseDoc(string.IsNullOrEmpty(name) ? _drawingDoc.GetTitle() : name);
            _drawingDoc = null;
        }

        public void Delete(string pathName)
        {
            if (File.Exists(pathName))
                File.Delete(pathName);
        }
    }
}
