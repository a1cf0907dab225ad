/*
 * Lists the files of a reports directory, sorted by name, and starts the selected one with
 * Process.Start, showing any error in a message box.
 */
using GalroLio.Controls.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace GalroLio.Sw.Views
{
    public partial class ReportTools : Window
    {
        public ReportTools(string reportsDir)
        {
            InitializeComponent();
            // A missing directory leaves the list without an items source.
            if (Directory.Exists(reportsDir))
            {
                ReportList.ItemsSource = new DirectoryInfo(reportsDir).GetFiles().OrderBy(p => p.Name).ToList();
            }
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no file is selected.
            if (ReportList.SelectedItem is not FileInfo file)
            {
                return;
            }
            try
            {
                Process.Start(file.FullName);
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex, this);
            }
        }
    }
}
