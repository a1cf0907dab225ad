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
        public UpdateInfoEventArgs UpdateInfo { get; set; }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public string CurrentVersion { get; set; }
        public string ChangelogURL { get; set; }
        public string DownloadURL { get; set; }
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
            try
            {
                using var web = new WebClient { Encoding = Encoding.UTF8 };
                // The downloaded app cast is discarded, so no update is found without a
                // ParseUpdateInfoEvent handler, whereas AutoUpdater.NET then parses the XML
                // itself.
                web.DownloadString(appCast);
            }
            catch (WebException ex)
            {
                Report($"检查更新失败：{appCast} {ex.Message}");
                return;
            }

            var args = new ParseUpdateInfoEventArgs();
            ParseUpdateInfoEvent?.Invoke(args);
            var info = args.UpdateInfo;
            if (info == null || !Version.TryParse(info.CurrentVersion, out var current))
            {
                Report("未能解析更新信息：" + appCast);
                return;
            }

            var installed = InstalledVersion ?? myAssembly?.GetName().Version;
            Report(installed == null || current > installed
                ? $"发现新版本 {current}（已安装 {installed}），下载地址：{info.DownloadURL}，更新说明：{info.ChangelogURL}"
                : $"当前已是最新版本 {installed}（服务器版本 {current}）");
        }

        private static void Report(string message) => Console.WriteLine($"[{AppTitle}] {message}");
    }
}
