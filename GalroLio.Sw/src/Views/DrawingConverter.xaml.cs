/*
 * Window for the drawing converter. It binds the view model and passes the files picked in a
 * multi-select dialog to AddFiles, which still applies its own extension and duplicate checks.
 */
using GalroLio.Sw.ViewModels;
using Microsoft.Win32;
using System.Windows;

namespace GalroLio.Sw.Views
{
    public partial class DrawingConverter : Window
    {
        private readonly DrawingConverterViewModel _vm;

        public DrawingConverter(DrawingConverterViewModel vm)
        {
            InitializeComponent();
            DataContext = _vm = vm;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Multiselect = true, Filter = "SOLIDWORKS文件|*.slddrw;*.sldprt;*.sldasm" };
            if (dialog.ShowDialog(this) == true)
            {
                _vm.AddFiles(dialog.FileNames);
            }
        }
    }
}
