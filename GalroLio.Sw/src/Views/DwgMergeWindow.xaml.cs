/*
 * Window for merging DWG files. Its Add and Merge buttons call MergeWindowHelper with a .dwg
 * filter, and the save dialog suggests "合并.dwg".
 */
using GalroLio.Sw.ViewModels;
using System.Windows;

namespace GalroLio.Sw.Views
{
    public partial class DwgMergeWindow : Window
    {
        private const string Filter = "DWG文件|*.dwg";
        private readonly DwgMergeViewModel _vm;

        public DwgMergeWindow(DwgMergeViewModel vm)
        {
            InitializeComponent();
            DataContext = _vm = vm;
        }

        private void Add_Click(object sender, RoutedEventArgs e) => MergeWindowHelper.AddFiles(_vm, Filter);

        private void Merge_Click(object sender, RoutedEventArgs e) => MergeWindowHelper.Merge(this, _vm, Filter, "合并.dwg");
    }
}
