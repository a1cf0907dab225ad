/*
 * Checks the update check in AutoUpdaterUtils.StartAsync by capturing what it prints to the
 * console. Each CheckAsync call starts its own server with the given versions and returns the
 * captured text.
 */
using GalroLio.Client;
using GalroLio.Controls.Utils;
using GalroLio.Tests.Client;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace GalroLio.Tests.Controls
{
    public class AutoUpdaterUtilsTests
    {
        private static async Task<string> CheckAsync(params string[] versions)
        {
            using var server = new GalroLioServerFixture();
            server.WriteJson("resources/com/Constant.js", new { name = "GalroLio" });
            // All versions share one CreateTime and come unsorted, so the newest one is expected
            // to be picked by version number; each file name embeds its version.
            server.WriteJson("versions.json", Array.ConvertAll(versions, v => new { Id = v, Version = v, FileVaultStoreName = "setup-" + v + ".exe", CreateTime = new DateTime(2025, 1, 1) }));
            var output = new StringWriter();
            var original = Console.Out;
            // Console.Out is process-wide, so it is restored in finally even when StartAsync
            // throws.
            Console.SetOut(output);
            try
            {
                await AutoUpdaterUtils.StartAsync(new GalroLioClient(server.EndPoint));
            }
            finally
            {
                Console.SetOut(original);
            }
            return output.ToString();
        }

        [Fact]
        public async Task StartAsync_NewerVersionOnServer_ReportsItsDownload()
        {
            var report = await CheckAsync("v0.9.0", "v2.1.0", "v1.5.3");

            // The version is expected without its leading v.
            Assert.Contains("发现新版本 2.1.0", report);
            Assert.Contains("setup-v2.1.0.exe", report);
            // 安装的版本即 VersionInfo.Version：服务器上最新的是它时不提示更新
            Assert.Contains("当前已是最新版本", await CheckAsync("v0.9.0", VersionInfo.Version));
        }

        [Fact]
        public async Task StartAsync_NoVersions_ChecksNothing()
        {
            Assert.DoesNotContain("版本", await CheckAsync());
        }
    }
}
