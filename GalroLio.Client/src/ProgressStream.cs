/*
 * Read-only stream wrapper that counts bytes passing through Read or ReadAsync. When a progress
 * sink is given, each read reports the totals, the speed since the previous read, elapsed time and
 * an estimate of time left. Seeking, writing and setting the length are not supported, and
 * disposing it disposes the wrapped stream.
 */
using GalroLio.Client.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace GalroLio.Client {
    // 只读包装流：统计已读取字节并报告下载进度
    public sealed class ProgressStream : Stream {
        private readonly Stream _inner;
        private readonly long? _totalBytes;
        private readonly IProgress<DownloadProgress> _progress;
        /// <summary>
        /// Started at construction, so elapsed time and average speed count from then, not from the
        /// first read.
        /// </summary>
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        private long _bytesReceived;
        private long _lastBytes;
        private TimeSpan _lastTime;

        public ProgressStream(Stream inner, long? totalBytes, IProgress<DownloadProgress> progress) {
            _inner = inner;
            _totalBytes = totalBytes;
            _progress = progress;
        }

        public override int Read(byte[] buffer, int offset, int count) => Report(_inner.Read(buffer, offset, count));

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            Report(await _inner.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false));

        /// <summary>
        /// A zero-byte read still produces a report with the final count.
        /// </summary>
        private int Report(int read) {
            _bytesReceived += read;
            if(_progress is null) {
                return read;
            }
            var elapsed = _watch.Elapsed;
            var span = (elapsed - _lastTime).TotalSeconds;
            // Covers only bytes since the previous report: 65536 bytes read 0.5 s after it give
            // 131072 bytes/s.
            var speed = span > 0 ? (_bytesReceived - _lastBytes) / span : 0;
            // Whole-download average drives the estimate: 2,000,000 of 10,000,000 bytes after 4 s
            // gives 500,000 bytes/s and 16 s left; it is null when the total is unknown or nothing
            // has arrived.
            var average = elapsed.TotalSeconds > 0 ? _bytesReceived / elapsed.TotalSeconds : 0;
            _lastBytes = _bytesReceived;
            _lastTime = elapsed;
            _progress.Report(new DownloadProgress {
                BytesReceived = _bytesReceived,
                TotalBytes = _totalBytes,
                Speed = speed,
                Elapsed = elapsed,
                Remaining = _totalBytes.HasValue && average > 0 ? TimeSpan.FromSeconds((_totalBytes.Value - _bytesReceived) / average) : null
            });
            return read;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        /// <summary>
        /// Available only when a total size was given.
        /// </summary>
        public override long Length => _totalBytes ?? throw new NotSupportedException();
        public override long Position { get => _bytesReceived; set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing) {
            if(disposing) {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
