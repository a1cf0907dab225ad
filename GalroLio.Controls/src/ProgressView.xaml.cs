/*
 * Shows a progress bar and message in the task pane and lets the user request cancellation. Every
 * UI change goes through OnUi, so Report, Show and Close can be called from any thread.
 * Cancellation is only a flag: workers must poll IsCancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GalroLio.Controls
{
    /// <summary>
    /// 任务窗格的进度视图
    /// </summary>
    public partial class ProgressView : UserControl, IProgressExtend
    {
        /// <summary>
        /// Volatile so that a flag set by the UI-thread button is seen by code that polls IsCancel
        /// from another thread.
        /// </summary>
        private volatile bool _isCancel;

        public ProgressView()
        {
            InitializeComponent();
        }

        public bool IsCancel => _isCancel;

        public double Total { get; set; } = 100;

        public bool IsWorking { get; set; }

        public void Report((double progress, string message) value)
        {
            OnUi(() =>
            {
                // A Total of zero or less falls back to a maximum of 100.
                Bar.Maximum = Total > 0 ? Total : 100;
                // While work is running and no progress has been reported yet (zero or less), the
                // bar switches to indeterminate.
                Bar.IsIndeterminate = IsWorking && value.progress <= 0;
                Bar.Value = value.progress;
                MessageText.Text = value.message;
            });
        }

        public void Show()
        {
            // Clears the flag from a previous run, so each run starts uncancelled.
            _isCancel = false;
            OnUi(() =>
            {
                Bar.Value = 0;
                MessageText.Text = "请稍候...";
                Visibility = Visibility.Visible;
            });
        }

        public void Close()
        {
            OnUi(() => Visibility = Visibility.Collapsed);
        }

        private void OnUi(Action action)
        {
            // Off the UI thread, the action is queued and the call returns before the control has
            // changed.
            if (Dispatcher.CheckAccess()) action();
            else Dispatcher.BeginInvoke(action);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            _isCancel = true;
            MessageText.Text = "正在取消...";
        }
    }
}
