/*
 * Code-behind for the model library pane plus two WPF helpers. The control takes its view model
 * through InitVM and copies the password between the PasswordBox and the view model by hand. It
 * starts a drag of the item under the mouse once the pointer moves past the system drag distance.
 * NodeStateConverter turns a tree node into an expiry label, and MultiSelect keeps a ListBox's
 * SelectedItems and a bound IList in step.
 */
using GalroLio.Client.Models;
using GalroLio.Controls.Models;
using GalroLio.Controls.ViewModels;
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace GalroLio.Controls
{
    /// <summary>
    /// 模型库任务窗格
    /// </summary>
    public partial class ModelLibrary : UserControl
    {
        /// <summary>
        /// Set while a drag is awaited, so further mouse moves do not start a second one.
        /// </summary>
        private bool _dragging;
        private Point _start;

        public ModelLibrary()
        {
            InitializeComponent();
        }

        public void InitVM(ModelLibraryViewModel viewModel)
        {
            DataContext = viewModel;
            // PasswordBox.Password cannot be bound, so the stored password is copied in here and
            // read back in Login_Click.
            PasswordBox.Password = viewModel.Password ?? "";
            viewModel.ProgressExtend = Progress;
            // Not awaited; InitVM returns before initialization finishes.
            _ = viewModel.InitializeAsync();
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ModelLibraryViewModel vm)
            {
                vm.Password = PasswordBox.Password;
                vm.LoginCommand.Execute(null);
            }
        }

        private void ItemList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Start point in ItemList coordinates, compared against by the move handler.
            _start = e.GetPosition(ItemList);
        }

        private async void ItemList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging || e.LeftButton != MouseButtonState.Pressed || DataContext is not ModelLibraryViewModel vm) return;
            var offset = e.GetPosition(ItemList) - _start;
            // Returns only when both axes are under the thresholds, so movement past either one
            // starts the drag.
            if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            // Walks up from the element under the mouse, stopping at ItemList, to find the
            // ListBoxItem whose DataContext is a library item.
            for (var d = e.OriginalSource as DependencyObject; d != null && d != ItemList; d = VisualTreeHelper.GetParent(d))
            {
                if (d is ListBoxItem { DataContext: IModelDataItem item })
                {
                    _dragging = true;
                    try
                    {
                        await vm.DragAsync(item);
                    }
                    finally
                    {
                        // Reset in finally, so a failed drag does not block later ones.
                        _dragging = false;
                    }
                    return;
                }
            }
        }
    }

    public sealed class NodeStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not ModelLibraryNodeModel node) return "";
            // Expiry is checked first and wins over a day count; otherwise Days 5 gives （剩余5天）,
            // and no Days gives an empty string.
            if (ModelLibraryViewModel.IsExpired(node)) return "（已到期）";
            return node.Node.Days is int days ? $"（剩余{days}天）" : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    public static class MultiSelect
    {
        public static readonly DependencyProperty SelectionsProperty =
            DependencyProperty.RegisterAttached("Selections", typeof(IList), typeof(MultiSelect), new PropertyMetadata(null, OnSelectionsChanged));

        public static IList GetSelections(DependencyObject d) => (IList)d.GetValue(SelectionsProperty);

        public static void SetSelections(DependencyObject d, IList value) => d.SetValue(SelectionsProperty, value);

        private static void OnSelectionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ListBox box) return;
            // Removed before being added, so setting the property again does not subscribe twice.
            box.SelectionChanged -= Box_SelectionChanged;
            box.Loaded -= Box_Loaded;
            box.Loaded += Box_Loaded;
            box.SelectionChanged += Box_SelectionChanged;
        }

        private static void Box_Loaded(object sender, RoutedEventArgs e)
        {
            var box = (ListBox)sender;
            var list = GetSelections(box);
            // Detached while filling, so the removals from Clear are not written back into the
            // bound list being copied.
            box.SelectionChanged -= Box_SelectionChanged;
            box.SelectedItems.Clear();
            foreach (var item in list ?? Array.Empty<object>())
            {
                box.SelectedItems.Add(item);
            }
            box.SelectionChanged += Box_SelectionChanged;
        }

        private static void Box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = GetSelections((ListBox)sender);
            if (list == null) return;
            // Mirrors the change into the bound list; Contains keeps an item from being added
            // twice.
            foreach (var item in e.RemovedItems) list.Remove(item);
            foreach (var item in e.AddedItems)
            {
                if (!list.Contains(item)) list.Add(item);
            }
        }
    }
}
