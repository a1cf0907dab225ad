// Stand-in for AutoUpdater.NET (namespace AutoUpdaterDotNET): fetches the app cast URL, lets ParseUpdateInfoEvent
// turn it into update info, compares CurrentVersion with InstalledVersion and reports what it found; it runs no installer.
using System;
using System.Net;
using System.Reflection;
using System.Text;

namespace AutoUpdaterDotNET
{
    public delegate void ParseUpdateInfoHandler(ParseUpdateInfoEventArgs args);

    public delegate void ApplicationExitEventHandler();

    public class ParseUpdateInfoEventArgs : EventArgs
    {
        public ParseUpdateInfoEventArgs(string remoteData) => RemoteData = remoteData;

        public string RemoteData { get; }

        public UpdateInfoEventArgs UpdateInfo { get; set; }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public string CurrentVersion { get; set; }
        public string ChangelogURL { get; set; }
        public string DownloadURL { get; set; }
        public Version InstalledVersion { get; internal set; }
        public bool IsUpdateAvailable { get; internal set; }
    }

    public static class AutoUpdater
    {
        public static bool TopMost { get; set; }
        public static string AppTitle { get; set; }
        public static Version InstalledVersion { get; set; }

        public static event ParseUpdateInfoHandler ParseUpdateInfoEvent;
        public static event ApplicationExitEventHandler ApplicationExitEvent;

        public static void Start(string appCast, Assembly myAssembly = null)
        {
            string remoteData;
            try
            {
                using var web = new WebClient { Encoding = Encoding.UTF8 };
                remoteData = web.DownloadString(appCast);
            }
            catch (WebException ex)
            {
                Report($"检查更新失败：{appCast} {ex.Message}");
                return;
            }

            var args = new ParseUpdateInfoEventArgs(remoteData);
            ParseUpdateInfoEvent?.Invoke(args);
            var info = args.UpdateInfo;
            if (info == null || !Version.TryParse(info.CurrentVersion, out var current))
            {
                Report("未能解析更新信息：" + appCast);
                return;
            }

            info.InstalledVersion = InstalledVersion ?? (myAssembly ?? Assembly.GetEntryAssembly())?.GetName().Version;
            info.IsUpdateAvailable = info.InstalledVersion == null || current > info.InstalledVersion;
            Report(info.IsUpdateAvailable
                ? $"发现新版本 {current}（已安装 {info.InstalledVersion}），下载地址：{info.DownloadURL}，更新说明：{info.ChangelogURL}"
                : $"当前已是最新版本 {info.InstalledVersion}（服务器版本 {current}）");
        }

        private static void Report(string message) => Console.WriteLine($"[{AppTitle}] {message}");
    }
}
