/*
 * Backs a log window. Every Serilog event becomes a text line in Lines and, if a folder is given,
 * is also written to a daily log file. Lines are marshalled to the synchronization context
 * captured at construction. Cancel trips a shared token that the running work observes.
 * NeedToClose closes the window only if nothing at Warning level or above was logged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;

namespace GalroLio.Controls.ViewModels
{
    /// <summary>
    /// 日志窗口：日志写到窗口行和日志目录，可取消正在进行的工作
    /// </summary>
    public sealed partial class LoggerViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Captured at construction. If the view model is created on the UI thread, lines logged
        /// from other threads are posted back to that thread.
        /// </summary>
        private readonly SynchronizationContext? _context = SynchronizationContext.Current;
        /// <summary>
        /// A CancellationTokenSource cannot be reset. After one Cancel, every later Token is
        /// already cancelled.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly Logger _logger;
        /// <summary>
        /// Becomes true on the first warning or error and is never cleared for the life of this
        /// instance.
        /// </summary>
        private bool _hasProblem;

        public LoggerViewModel(string title, string? description = null, string? logFolder = null)
        {
            Title = title;
            Description = description;
            var configuration = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(new LinesSink(this));
            if (!string.IsNullOrEmpty(logFolder))
            {
                // Serilog's daily rolling inserts the date before the extension, which produces
                // one file per title per day.
                configuration = configuration.WriteTo.File(Path.Combine(logFolder, title + "-.log"), rollingInterval: RollingInterval.Day);
            }
            _logger = configuration.CreateLogger();
        }

        public event Action? CloseRequested;

        public string Title { get; }

        public string? Description { get; }

        public ObservableCollection<string> Lines { get; } = new ObservableCollection<string>();

        [ObservableProperty]
        private bool _isWorking;

        public ILogger Logger => _logger;

        public CancellationToken Token => _cancellation.Token;

        public void Cancel()
        {
            // Has an effect only while IsWorking is true, so cancelling an idle window neither
            // trips the token nor adds a line.
            if (IsWorking)
            {
                _cancellation.Cancel();
                Lines.Add("已取消！");
            }
        }

        // 工作结束：没有警告和错误时关闭窗口，否则留给用户查看
        public void NeedToClose()
        {
            if (!_hasProblem)
            {
                CloseRequested?.Invoke();
            }
        }

        private void Emit(LogEvent logEvent)
        {
            _hasProblem |= logEvent.Level >= LogEventLevel.Warning;
            // The exception, if any, is appended on its own line after the rendered message.
            var line = $"{logEvent.Timestamp:HH:mm:ss} [{logEvent.Level}] {logEvent.RenderMessage()}{(logEvent.Exception is null ? "" : Environment.NewLine + logEvent.Exception)}";
            // With no captured context, or when already on that context, the line is added
            // directly. Otherwise it is posted, so it appears later.
            if (_context is null || _context == SynchronizationContext.Current)
            {
                Lines.Add(line);
            }
            else
            {
                _context.Post(_ => Lines.Add(line), null);
            }
        }

        public void Dispose()
        {
            // Disposing the logger flushes and closes the file sink.
            _logger.Dispose();
            _cancellation.Dispose();
        }

        private sealed class LinesSink : ILogEventSink
        {
            private readonly LoggerViewModel _owner;

            public LinesSink(LoggerViewModel owner) => _owner = owner;

            public void Emit(LogEvent logEvent) => _owner.Emit(logEvent);
        }
    }
}
