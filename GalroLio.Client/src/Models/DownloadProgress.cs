using System;

namespace GalroLio.Client.Models {
    /// <summary>
    /// 下载进度信息
    /// </summary>
    public sealed class DownloadProgress {
        /// <summary>
        /// 已接收的总字节数
        /// </summary>
        public long BytesReceived { get; internal set; }
        /// <summary>
        /// 文件总大小（可能为 null，如果服务器未返回）
        /// </summary>
        public long? TotalBytes { get; internal set; }
        /// <summary>
        /// 瞬时速率（字节/秒）
        /// </summary>
        public double Speed { get; internal set; }
        /// <summary>
        /// 下载开始到现在经过的时间
        /// </summary>
        public TimeSpan Elapsed { get; internal set; }
        /// <summary>
        /// 剩余时间（null 表示未知）
        /// </summary>
        public TimeSpan? Remaining { get; internal set; }

        // Convenient computed properties
        public double? Percentage => this.TotalBytes.HasValue && this.TotalBytes.Value > 0 ? this.BytesReceived * 100.0 / this.TotalBytes.Value : null;
        /// <summary>
        /// Percentage above is null when the total is unknown or 0. Binary megabytes: 5,242,880
        /// bytes give 5.0.
        /// </summary>
        public double ReceivedMB => this.BytesReceived / 1024.0 / 1024.0;
        public double? TotalMB => this.TotalBytes.HasValue ? this.TotalBytes.Value / 1024.0 / 1024.0 : null;
        public double SpeedMB => this.Speed / 1024.0 / 1024.0; // MB/s
    }

}
