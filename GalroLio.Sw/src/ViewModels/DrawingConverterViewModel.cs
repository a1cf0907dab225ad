/*
 * Keeps a list of SOLIDWORKS drawing, part and assembly files and exports each one to the formats
 * switched on by the boolean flags. AddFiles filters the incoming paths, and Convert walks Items
 * in order. For each item, Convert opens the document unless it is already open, calls
 * DrawingBuilder.Export with the flags narrowed by document type, and records Finished or ErrorMsg
 * on the item. It closes only the documents it opened itself. ConvertItem is the per-file row; its
 * Finished and ErrorMsg raise change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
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
    public sealed partial class ConvertItem : ObservableObject
    {
        public ConvertItem(string filePathName)
        {
            FilePathName = filePathName;
        }

        public string FilePathName { get; }

        public string FileName => Path.GetFileName(FilePathName);

        [ObservableProperty]
        private bool _finished;

        [ObservableProperty]
        private string _errorMsg;
    }

    public sealed partial class DrawingConverterViewModel : ObservableObject
    {
        /// <summary>
        /// Kept in lowercase because AddFiles lowercases each extension before matching, so
        /// "A.SLDDRW" and "a.slddrw" both pass.
        /// </summary>
        private static readonly string[] Extensions = [".slddrw", ".sldprt", ".sldasm"];
        private readonly ISldWorks _app;
        private readonly ILogger _logger;

        public DrawingConverterViewModel(ISldWorks app, ILogger logger)
        {
            _app = app;
            _logger = logger;
        }

        public ObservableCollection<ConvertItem> Items { get; } = new();

        [ObservableProperty]
        private ConvertItem _selectedItem;

        /// <summary>
        /// Export flags: Dwg and Pdf start true and the rest false. Convert applies Dwg, Pdf, Dxf
        /// and Jpg only to drawings, Stp to any non-drawing, Easm only to assemblies and Eprt only
        /// to parts.
        /// </summary>
        [ObservableProperty]
        private bool _dwg = true;

        [ObservableProperty]
        private bool _pdf = true;

        [ObservableProperty]
        private bool _dxf;

        [ObservableProperty]
        private bool _jpg;

        [ObservableProperty]
        private bool _stp;

        [ObservableProperty]
        private bool _easm;

        [ObservableProperty]
        private bool _eprt;

        public void AddFiles(IEnumerable<string> files)
        {
            foreach (var file in files)
            {
                // Files with other extensions, and files whose name starts with "~$", are dropped
                // silently.
                if (!Extensions.Contains(Path.GetExtension(file).ToLowerInvariant()) || Path.GetFileName(file).StartsWith("~$"))
                    continue;
                // Duplicates are compared ignoring case, so "C:\A.SLDPRT" and "c:\a.sldprt" give
                // one row.
                if (Items.Any(p => string.Equals(p.FilePathName, file, StringComparison.OrdinalIgnoreCase)))
                    continue;
                Items.Add(new ConvertItem(file));
            }
        }

        [RelayCommand]
        private void Remove(ConvertItem item) => Items.Remove(item);

        [RelayCommand]
        private void Clear() => Items.Clear();

        /// <summary>
        /// 逐个打开文件，按其类型导出所选格式，标记完成或记录错误
        /// </summary>
        [RelayCommand]
        public void Convert()
        {
            foreach (var item in Items)
            {
                // opened is true when HasOpened finds the file already open and hands it back in
                // doc. The finally block relies on this to leave such documents open.
                var opened = _app.HasOpened(item.FilePathName, out var doc);
                try
                {
                    if (!opened)
                    {
                        doc = _app.OpenDocEx(item.FilePathName);
                    }
                    // A failed open becomes an exception, so the catch records its message on the
                    // item instead of passing null to Export.
                    if (doc == null)
                    {
                        throw new FileNotFoundException("无法打开文件：" + item.FilePathName);
                    }
                    var type = doc.GetTypeEx();
                    var isDrawing = type == swDocumentTypes_e.swDocDRAWING;
                    // Example: for a part with every flag set, only the Stp and Eprt arguments end
                    // up true.
                    DrawingBuilder.DrawingBuilder.Export(_app, doc, true, Dwg && isDrawing, Pdf && isDrawing, Dxf && isDrawing, Jpg && isDrawing,
                        Stp && !isDrawing, Easm && type == swDocumentTypes_e.swDocASSEMBLY, Eprt && type == swDocumentTypes_e.swDocPART);
                    // Clearing ErrorMsg means a successful rerun wipes the message left by an
                    // earlier failure.
                    item.ErrorMsg = null;
                    item.Finished = true;
                    _logger?.Information("转换完成：" + item.FilePathName);
                }
                catch (Exception ex)
                {
                    // The exception is swallowed per item, so one bad file does not stop the rest
                    // of the list.
                    _logger?.Error(ex, "转换失败：" + item.FilePathName);
                    item.ErrorMsg = ex.Message;
                }
                finally
                {
                    // Closes by the document's own path, only when this loop opened it and the
                    // open succeeded.
                    if (!opened && doc != null)
                    {
                        _app.CloseDoc(doc.GetPathName());
                    }
                }
            }
        }
    }
}
