/*
 * Edits a SettingsViewModel in place. The combo boxes are filled from four enums, and the settings
 * are saved as a JSON snapshot when the window opens. On close, the settings roll back to that
 * snapshot unless Save succeeded and set DialogResult to true.
 */
using GalroLio.Controls.Utils;
using GalroLio.Controls.ViewModels;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace GalroLio.Sw.Views
{
    public partial class SettingsWindow : Window
    {
        private readonly SettingsViewModel _vm;
        private readonly string _opened;

        public SettingsWindow(SettingsViewModel vm)
        {
            InitializeComponent();
            AngleBox.ItemsSource = Enum.GetValues(typeof(DrawingAngleType));
            BendLineBox.ItemsSource = Enum.GetValues(typeof(FlangeDrawingBendLineOptions));
            HoleBox.ItemsSource = Enum.GetValues(typeof(FlangeDrawingHoleOptions));
            OutLineBox.ItemsSource = Enum.GetValues(typeof(FlangeDrawingOutLineOptions));
            _vm = vm;
            _opened = vm.ToJson();
            DataContext = _vm;
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            // Each Browse button's Tag holds its target TextBox. The bend-file box gets an Excel
            // filter and every other box the .drwdot template filter.
            var box = (TextBox)((Button)sender).Tag;
            var dialog = new OpenFileDialog
            {
                Filter = box == BendFileBox ? "Excel文件|*.xlsx;*.xls" : "工程图模板|*.drwdot",
                InitialDirectory = File.Exists(box.Text) ? Path.GetDirectoryName(box.Text) : string.Empty
            };
            if (dialog.ShowDialog(this) == true)
            {
                box.Text = dialog.FileName;
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.Save();
                // DialogResult true tells OnClosed to keep the saved values.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // After a failed Save, DialogResult is not set, so closing the window later
                // restores the snapshot.
                MessageBoxUtils.ShowError(ex, this);
            }
        }

        /// <summary>
        /// 取消或未保存就关闭：恢复打开窗口时的设置
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (DialogResult != true)
            {
                _vm.Restore(_opened);
            }
            base.OnClosed(e);
        }
    }
}
