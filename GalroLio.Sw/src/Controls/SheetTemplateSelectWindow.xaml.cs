/*
 * Dialog that shows the view model's sheets and sets DialogResult to true only when a sheet is
 * selected; the caller then reads SelectedSheet.
 */
using GalroLio.Client.Models;
using System.Windows;

namespace GalroLio.Sw.Controls
{
    public partial class SheetTemplateSelectWindow : Window
    {
        private readonly SheetTemplateSelectViewModel _vm;

        public SheetTemplateSelectWindow(SheetTemplateSelectViewModel vm)
        {
            InitializeComponent();
            DataContext = _vm = vm;
        }

        public Sheet SelectedSheet => _vm.SelectedSheet;

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // With no selection the dialog stays open, so a true result from this handler always
            // comes with a non-null sheet.
            if (SelectedSheet != null)
            {
                DialogResult = true;
            }
        }
    }
}
