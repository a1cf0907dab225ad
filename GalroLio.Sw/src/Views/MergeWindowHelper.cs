/*
 * Shared button handlers for the merge windows. AddFiles opens a multi-select dialog at the view
 * model's directory and passes the picked files on. Merge asks for an output path, runs vm.Merge
 * under a wait cursor, then offers to show the result in Explorer.
 */
using GalroLio.Controls.Utils;
using GalroLio.Sw.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace GalroLio.Sw.Views
{
    internal static class MergeWindowHelper
    {
        public static void AddFiles(MergeViewModel vm, string filter)
        {
            var dialog = new OpenFileDialog { Multiselect = true, Filter = filter, InitialDirectory = vm.Dir };
            if (dialog.ShowDialog() == true)
            {
                vm.AddFiles(dialog.FileNames);
            }
        }

        public static void Merge(Window owner, MergeViewModel vm, string filter, string defaultName)
        {
            // An empty list gets a warning before any dialog opens.
            if (vm.Items.Count == 0)
            {
                MessageBoxUtils.ShowWarning("请先添加需要合并的文件！");
                return;
            }
            var dialog = new SaveFileDialog { Filter = filter, InitialDirectory = vm.Dir, FileName = defaultName };
            // Cancelling the save dialog returns without merging.
            if (dialog.ShowDialog(owner) != true)
            {
                return;
            }
            try
            {
                owner.Cursor = System.Windows.Input.Cursors.Wait;
                vm.Merge(dialog.FileName);
                owner.Cursor = null;
                if (MessageBox.Show(owner, "合并完成, 是否在资源管理器中显示？" + Environment.NewLine + dialog.FileName, "电气柜智能研发设计平台", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    ShellUtils.OpenFolderAndSelectFiles(Path.GetDirectoryName(dialog.FileName), new List<string> { dialog.FileName });
                }
            }
            catch (Exception ex)
            {
                // The cursor is reset here too, because an exception from Merge skips the reset
                // after it.
                owner.Cursor = null;
                MessageBoxUtils.ShowError(ex, owner);
            }
        }
    }
}
