/*
 * Checks the server for a newer client and hands the result to AutoUpdater.NET. StartAsync picks
 * the highest parseable version from the server list, keeps it in the static _targetVersion and
 * then starts the updater. The parse handler later builds the update info from that field, so the
 * field must be set before Start runs.
 */
using GalroLio.Client;
using GalroLio.Client.Models;
using AutoUpdaterDotNET;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace GalroLio.Controls.Utils
{
    public class AutoUpdaterUtils
    {
        private static ClientVersion _targetVersion;
        
        public static async Task StartAsync(GalroLioClient galroLioClient, Serilog.ILogger logger = null)
        {
            try
            {
                var response = await galroLioClient.ListVersionsAsync();
                if (response.Items is null || !response.Items.Any()) return;  // 数据库没有内容，返回

                // Entries whose version text fails TryParse are dropped before sorting, so
                // ParsedVersion is compared only for parsed items.
                _targetVersion = response.Items
                    .Where(p => p.TryParse())
                    .OrderByDescending(p => p.ParsedVersion)
                    .FirstOrDefault();
                if (_targetVersion is null) return;  // 没有可识别的版本，返回

                AutoUpdater.TopMost = true;
                AutoUpdater.AppTitle = "电气柜智能研发设计平台";
                AutoUpdater.ParseUpdateInfoEvent += AutoUpdater_ParseUpdateInfoEvent;
                AutoUpdater.ApplicationExitEvent += AutoUpdater_ApplicationExitEvent;

                AutoUpdater.Start(GalroLioModule.GalroLioEndPoint + "resources/com/Constant.js", Assembly.GetExecutingAssembly());
            }
            catch (Exception ex)
            {
                logger?.Error(ex, "检查自动更新错误！");
                throw ex;
            }
        }

        // 处理AutoUpdater类的ParseUpdateInfoEvent事件，该事件在自动更新器需要解析用户返回来的更新信息的时候被触发
        // 显示最新版本变更信息
        private static void AutoUpdater_ParseUpdateInfoEvent(ParseUpdateInfoEventArgs args)
        {
            if (_targetVersion is null) return;
            // The updater compares this assembly's version against CurrentVersion below. The text
            // fetched from the start URL is not read here, so the server list alone decides what
            // is offered.
            AutoUpdater.InstalledVersion = typeof(AutoUpdaterUtils).Assembly.GetName().Version;
            args.UpdateInfo = new UpdateInfoEventArgs
            {
                CurrentVersion = _targetVersion.ParsedVersion.ToString(),
                ChangelogURL = _targetVersion.Remarks?.GenerateChangelog(),
                DownloadURL = GalroLioClient.GetClientInstallerDownloadUrl(GalroLioModule.GalroLioEndPoint, _targetVersion.FileVaultStoreName),
            };
        }

        private static void AutoUpdater_ApplicationExitEvent()
        {
            Process.GetCurrentProcess().Kill();
        }
    }
}
