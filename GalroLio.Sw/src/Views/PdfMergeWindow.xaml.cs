/*
 * Window for merging PDF files. Its Add and Merge buttons call MergeWindowHelper with a .pdf
 * filter, and the save dialog suggests "合并.pdf".
 */
using GalroLio.Sw.ViewModels;
using System.Windows;

namespace GalroLio.Sw.Views
{
    public partial class PdfMergeWindow : Window
    {
        private const string Filter = "PDF文件|*.pdf";
        private readonly PdfMergeViewModel _vm;

        public PdfMergeWindow(PdfMergeViewModel vm)
        {
            InitializeComponent();
            DataContext = _vm = vm;
        }

        private void Add_Click(object sender, RoutedEventArgs e) => MergeWindowHelper.AddFiles(_vm, Filter);

        private void Merge_Click(object sender, RoutedEventArgs e) => MergeWindowHelper.Merge(this, _vm, Filter, "合并.pdf");
    }
}
