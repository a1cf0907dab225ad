/*
 * Window for merging flat patterns. Add picks .sldprt parts, while Merge saves with a DWG filter
 * and the default name "展开合并.dwg", because input and output formats differ.
 */
using GalroLio.Sw.ViewModels;
using System.Windows;

namespace GalroLio.Sw.Views
{
    public partial class UnfoldingDwgMergeWindow : Window
    {
        private const string Filter = "钣金零件|*.sldprt";
        private readonly UnfoldingDwgMergeViewModel _vm;

        public UnfoldingDwgMergeWindow(UnfoldingDwgMergeViewModel vm)
        {
            InitializeComponent();
            DataContext = _vm = vm;
        }

        private void Add_Click(object sender, RoutedEventArgs e) => MergeWindowHelper.AddFiles(_vm, Filter);

        private void Merge_Click(object sender, RoutedEventArgs e) => MergeWindowHelper.Merge(this, _vm, "DWG文件|*.dwg", "展开合并.dwg");
    }
}
