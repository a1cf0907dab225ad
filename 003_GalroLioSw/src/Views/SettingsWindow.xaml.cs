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

        public SettingsWindow(SettingsViewModel vm)
        {
            InitializeComponent();
            AngleBox.ItemsSource = Enum.GetValues(typeof(DrawingAngleType));
            BendLineBox.ItemsSource = Enum.GetValues(typeof(FlangeDrawingBendLineOptions));
            HoleBox.ItemsSource = Enum.GetValues(typeof(FlangeDrawingHoleOptions));
            OutLineBox.ItemsSource = Enum.GetValues(typeof(FlangeDrawingOutLineOptions));
            _vm = vm;
            DataContext = _vm;
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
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
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex, this);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            _vm.Load();
        }
    }
}
