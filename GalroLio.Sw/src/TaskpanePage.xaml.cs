/*
 * Task-pane user control whose title and icon come from xCAD attributes; it forwards an externally
 * supplied model library view model to its child control.
 */
using System.Windows;
using System.Windows.Controls;
using GalroLio.Controls.ViewModels;
using Xarial.XCad.Base.Attributes;

namespace GalroLio.Sw
{
    [Title("电气柜智能研发设计平台v1.64.2")]
    [Icon(typeof(Properties.Icons), nameof(Properties.Icons.logo128))]
    public partial class TaskpanePage : UserControl
    {
        public TaskpanePage()
        {
            InitializeComponent();
        }

        internal void InitVM(ModelLibraryViewModel modelLibraryViewModel)
        {
            // ModelLibrary is the child element named in the XAML and is created by
            // InitializeComponent, so this works only after the constructor has run.
            this.ModelLibrary.InitVM(modelLibraryViewModel);
        }
    }
}
