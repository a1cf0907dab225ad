/*
 * Window showing a DrawingUpdaterViewModel as its DataContext; its close button just closes the
 * window.
 */
using System.Windows;

namespace GalroLio.Sw.Views
{
    public partial class DrawingUpdaterView : Window
    {
        public DrawingUpdaterView(DrawingUpdaterViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
