/*
 * Window showing a LoggerViewModel's lines and exposing its logger and working flag to callers.
 * The view model can ask the window to close, the list follows newly added lines, and closing
 * cancels the view model's work, which is disposed once the window has closed.
 */
using GalroLio.Controls.ViewModels;
using Serilog;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;

namespace GalroLio.Controls
{
    /// <summary>
    /// 日志窗口
    /// </summary>
    public partial class LoggerWindow : Window
    {
        public LoggerWindow(string title, string? description = null, string? logFolder = null)
        {
            InitializeComponent();
            ViewModel = new LoggerViewModel(title, description, logFolder);
            DataContext = ViewModel;
            // Queued on the window's dispatcher, so the request can be raised from a thread other
            // than the UI thread.
            ViewModel.CloseRequested += () => Dispatcher.BeginInvoke(new Action(Close));
            ViewModel.Lines.CollectionChanged += (_, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // Scrolls to the first item of each add, keeping the latest line in view.
                    LogList.ScrollIntoView(e.NewItems[0]);
                }
            };
        }

        public LoggerViewModel ViewModel { get; }

        public ILogger Logger => ViewModel.Logger;

        public bool IsWorking
        {
            get => ViewModel.IsWorking;
            set => ViewModel.IsWorking = value;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            ViewModel.Cancel();
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            ViewModel.Dispose();
        }
    }
}
