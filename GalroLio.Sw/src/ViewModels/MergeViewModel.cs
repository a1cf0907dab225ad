/*
 * Base for the merge tools. It holds an ordered list of files with one fixed extension. The list
 * is filled at construction from a directory, sorted by path, and extended through AddFiles. The
 * user reorders it with MoveUp and MoveDown, and subclasses implement Merge, reading Items in that
 * order. CreateItem lets a subclass supply its own item type.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalroLio.Sw.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace GalroLio.Sw.ViewModels
{
    public abstract partial class MergeViewModel : ObservableObject
    {
        protected MergeViewModel(string dir, string extension)
        {
            Dir = dir;
            Extension = extension;
            // A null, empty or missing directory just leaves the list empty.
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
            {
                AddFiles(Directory.GetFiles(dir).OrderBy(p => p));
            }
        }

        public string Dir { get; }

        public string Extension { get; }

        public ObservableCollection<MergeItem> Items { get; } = new();

        [ObservableProperty]
        private MergeItem _selectedItem;

        public void AddFiles(IEnumerable<string> files)
        {
            foreach (var file in files)
            {
                // The whole extension is compared ignoring case, so ".DWG" matches ".dwg". Names
                // starting with "~$" are skipped.
                if (!string.Equals(Path.GetExtension(file), Extension, StringComparison.OrdinalIgnoreCase) || Path.GetFileName(file).StartsWith("~$"))
                    continue;
                if (Items.Any(p => string.Equals(p.FilePathName, file, StringComparison.OrdinalIgnoreCase)))
                    continue;
                Items.Add(CreateItem(file));
            }
        }

        protected virtual MergeItem CreateItem(string file) => new MergeItem(file);

        [RelayCommand]
        private void Remove(MergeItem item) => Items.Remove(item);

        [RelayCommand]
        private void MoveUp(MergeItem item)
        {
            var index = Items.IndexOf(item);
            // index > 0 leaves the top item in place and also covers -1 when the item is not in
            // the list.
            if (index > 0) Items.Move(index, index - 1);
        }

        [RelayCommand]
        private void MoveDown(MergeItem item)
        {
            var index = Items.IndexOf(item);
            // index >= 0 guards against a missing item, and the last item cannot move further
            // down.
            if (index >= 0 && index < Items.Count - 1) Items.Move(index, index + 1);
        }

        /// <summary>
        /// 按列表顺序合并到输出文件
        /// </summary>
        public abstract void Merge(string outputPath);
    }
}
