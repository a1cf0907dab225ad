/*
 * Hosts the sheet-metal batch drawing view model and titles the window by IsBatch. It loads the
 * list once the window has loaded. A Load failure, such as no active assembly, is shown in a
 * message box and the window closes.
 */
using GalroLio.Controls.Utils;
using GalroLio.Sw.ViewModels;
using System;
using System.Windows;

namespace GalroLio.Sw.Views
{
    public partial class SheetMetalBatchDrawingWindow : Window
    {
        private readonly SheetMetalBatchDrawingViewModel _vm;

        public SheetMetalBatchDrawingWindow(SheetMetalBatchDrawingViewModel vm)
        {
            InitializeComponent();
            DataContext = _vm = vm;
            Title = vm.IsBatch ? "批量创建钣金工程图" : "创建子装配体及其钣金件工程图";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.Load();
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex, this);
                Close();
            }
        }
    }
}
