/*
 * Builds a folder tree of the .slddrw drawings under a directory and updates the selected ones.
 * Load recurses through subfolders in path order and keeps only folders with a drawing somewhere
 * below them. For each drawing it records one entry of its dependency list as the main reference.
 * Update flattens the tree, opens each selected drawing node, checks that it is a drawing and
 * passes it to DrawingUpdater.UpdateDrawing with InjectCusProperties and the node's count. It
 * marks each node Finished or sets its ErrorMsg.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalroLio.Sw.Utils;
using Serilog;
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace GalroLio.Sw.Views
{
    public sealed partial class DrawingUpdaterViewModel : ObservableObject
    {
        private readonly ISldWorks _app;
        private readonly string _directory;
        private readonly ILogger _logger;

        public DrawingUpdaterViewModel(ISldWorks app, string directory, ILogger logger)
        {
            _app = app;
            _directory = directory;
            _logger = logger;
        }

        /// <summary>
        /// Set by the caller and passed unchanged to every UpdateDrawing call.
        /// </summary>
        public Dictionary<string, string> InjectCusProperties { get; set; }

        public ObservableCollection<DrawingItemNode> Nodes { get; } = new();

        /// <summary>
        /// 读取目录（含子目录）下的工程图
        /// </summary>
        public void Load()
        {
            Nodes.Clear();
            var root = LoadFolder(_directory, null);
            // root is null when no drawing exists anywhere under the directory, leaving Nodes
            // empty.
            if (root != null)
            {
                Nodes.Add(root);
            }
        }

        private DrawingItemNode LoadFolder(string dir, DrawingItemNode parent)
        {
            // The folder node is created first so that child nodes can be given it as their
            // parent.
            var folder = new DrawingItemNode(Path.GetFileName(dir), dir, null, true, parent);
            foreach (var sub in Directory.GetDirectories(dir).OrderBy(p => p))
            {
                var child = LoadFolder(sub, folder);
                if (child != null)
                {
                    folder.Children.Add(child);
                }
            }
            var drawings = Directory.GetFiles(dir)
                .Where(p => string.Equals(Path.GetExtension(p), ".slddrw", StringComparison.OrdinalIgnoreCase) && !Path.GetFileName(p).StartsWith("~$"))
                .OrderBy(p => p);
            foreach (var drawing in drawings)
            {
                var refDocs = _app.GetDocumentDependencies2(drawing, false, true, false) as string[];
                // Takes the entry at index 1 as the main reference; with fewer than two entries it
                // is null.
                var mainRef = refDocs != null && refDocs.Length >= 2 ? refDocs[1] : null;
                folder.Children.Add(new DrawingItemNode(Path.GetFileNameWithoutExtension(drawing), drawing, mainRef, false, folder));
            }
            // Pruning: a folder with no drawings and no kept subfolders returns null and is left
            // out of its parent.
            return folder.Children.Count > 0 ? folder : null;
        }

        /// <summary>
        /// 更新选中的工程图，逐个标记完成或记录错误
        /// </summary>
        [RelayCommand]
        public void Update()
        {
            var nodes = Nodes.SelectMany(p => p.GetAllItemNode()).ToList();
            // Only non-folder nodes that are not IsEmpty and whose IsSelected is exactly true are
            // updated.
            foreach (var node in nodes.Where(p => !p.IsFolder && !p.IsEmpty && p.IsSelected == true))
            {
                try
                {
                    // UpdateDrawing 遇到不是工程图的文档时直接返回，这里先打开并检查
                    var doc = _app.OpenDocEx(node.PathName);
                    // A null result from OpenDocEx also fails this type test and ends up in the
                    // catch.
                    if (doc is not IDrawingDoc)
                    {
                        throw new InvalidOperationException("无法打开工程图：" + node.PathName);
                    }
                    DrawingUpdater.UpdateDrawing(_app, null, doc, false, true, InjectCusProperties, node.Count, null, _logger);
                    node.ErrorMsg = null;
                    node.Finished = true;
                }
                catch (Exception ex)
                {
                    // Errors are caught per node, so one failure does not stop the remaining
                    // drawings.
                    _logger?.Error(ex, "更新工程图失败：" + node.PathName);
                    node.ErrorMsg = ex.Message;
                }
            }
        }
    }
}
