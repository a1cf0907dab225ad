/*
 * Extension methods that show an exception's message or a warning text in a modal WPF message box
 * with an OK button and an error or warning icon.
 */
using System;
using System.Windows;

namespace GalroLio.Controls.Utils
{
    public static class MessageBoxUtils
    {

        public static void ShowError(this Exception ex, string? caption = "电气柜智能研发设计平台")
        {
            // The platform title is the default caption; only an explicit null caption falls back
            // to the generic error title.
            caption ??= "错误！";
            MessageBox.Show(ex.Message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowError(this Exception ex, Window? window, string? caption = "电气柜智能研发设计平台")
        {
            caption ??= "错误！";
            // A non-null window becomes the owner of the box; otherwise it is shown without an
            // owner.
            if (window is null)
            {
                MessageBox.Show(ex.Message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            MessageBox.Show(window, ex.Message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowWarning(this string warning, string? caption = "电气柜智能研发设计平台")
        {
            // As with errors, only an explicit null caption gets the generic warning title.
            caption ??= "警告！";
            MessageBox.Show(warning, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void ShowWarning(this string warning, Window? window, string? caption = "电气柜智能研发设计平台")
        {
            caption ??= "警告！";
            if (window is null)
            {
                MessageBox.Show(warning, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            MessageBox.Show(window, warning, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
