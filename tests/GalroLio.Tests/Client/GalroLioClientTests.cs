using GalroLio.Client;
using GalroLio.Client.Models;
using Flurl.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace GalroLio.Tests.Client
{
    public class GalroLioClientTests
    {
        private sealed class ProgressRecorder : IProgress<DownloadProgress>
        {
            public List<DownloadProgress> Reports { get; } = new List<DownloadProgress>();
            public void Report(DownloadProgress value) => Reports.Add(value);
        }

        [Fact]
        public async Task Login_KeepsSessionUntilLogout()
        {
            using var server = new GalroLioServerFixture();
            server.AddUser("zhang", "secret", admin: true);
            var client = await server.LoginAsync("zhang", "secret");
            Assert.True(client.LoginData.IsAdmin());
            Assert.Equal("测试电气有限公司", client.LoginData.Info.EnterpriseInfo.CompanyName);

            var resumed = new GalroLioClient(server.EndPoint) { SID = client.SID };
            Assert.Equal("zhang", (await resumed.GetLoginDataAsync()).Info.DisplayName);

            await client.LogoutAsync();
            var ex = await Assert.ThrowsAsync<GalroLioException>(() => resumed.GetLoginDataAsync());
            Assert.Equal(401, ex.Code);
        }

        [Fact]
        public async Task Login_WrongPassword_ThrowsServerMessage()
        {
            using var server = new GalroLioServerFixture();
            server.AddUser("zhang", "secret");
            var ex = await Assert.ThrowsAsync<GalroLioException>(() => server.LoginAsync("zhang", "wrong"));
            Assert.Equal("用户名或密码错误！", ex.Message);
        }

        [Fact]
        public async Task ListVersions_NewestInstallerDownloads()
        {
            using var server = new GalroLioServerFixture();
            server.WriteJson("versions.json", new[]
            {
                new { Id = "1", Version = "v1.2.0", FileVaultStoreName = "setup-120.exe", CreateTime = new DateTime(2025, 3, 1) },
                new { Id = "2", Version = "v1.10.0", FileVaultStoreName = "setup-1100.exe", CreateTime = new DateTime(2025, 9, 1) },
                new { Id = "0", Version = "v0.9.0", FileVaultStoreName = "setup-090.exe", CreateTime = new DateTime(2023, 1, 1) },
            });
            var result = await new GalroLioClient(server.EndPoint).ListVersionsAsync();
            Assert.Equal(2, result.Total);
            var newest = result.Items.Where(v => v.TryParse()).OrderByDescending(v => v.ParsedVersion).First();
            Assert.Equal("setup-1100.exe", newest.FileVaultStoreName);
            server.AddFile("setup-1100.exe", new byte[] { 1, 2, 3 });
            var installerUrl = GalroLioClient.GetClientInstallerDownloadUrl(server.EndPoint, newest.FileVaultStoreName);
            Assert.Equal(new byte[] { 1, 2, 3 }, await installerUrl.GetBytesAsync());
        }

        [Fact]
        public async Task ListLibraryNodes_BuildsTreeWithUserDays()
        {
            using var server = new GalroLioServerFixture();
            server.AddUser("li", "pw", days: new Dictionary<string, int> { ["cab"] = 30 });
            server.WriteJson("nodes.json", new object[]
            {
                new { Id = "door", ParentId = "cab", DisplayName = "柜门", Idx = 1, Enabled = true },
                new { Id = "cab", DisplayName = "柜体", Idx = 1, Enabled = true },
                new { Id = "frame", ParentId = "cab", DisplayName = "框架", Idx = 0, Enabled = true },
            });
            var client = await server.LoginAsync("li", "pw");
            var root = Assert.Single(await client.ListLibraryNodesAsync(ModelLibraryType.ModeLibrary));
            Assert.Equal(30, root.Days);
            Assert.Equal(new[] { "frame", "door" }, root.Children.Select(c => c.Id));
            Assert.True(root.Children[0].Leaf);
        }

        [Fact]
        public async Task ListDataByPage_FiltersByClassifyAndProperty()
        {
            using var server = new GalroLioServerFixture();
            server.AddUser("li", "pw", auth: new Dictionary<string, int> { ["cab"] = 1 });
            server.WriteJson("nodes.json", new object[]
            {
                new { Id = "cab", DisplayName = "柜体" },
                new { Id = "door", ParentId = "cab", DisplayName = "柜门" },
                new { Id = "other", DisplayName = "其他" },
            });
            object Item(string id, string classify, int idx, string height) => new
            {
                Id = id, ClassifyId = classify, Idx = idx, DisplayName = id,
                Properties = new[] { new { InnerName = "H", Category = ModelPropertyCategory.SingleValue, Value = height } }
            };
            server.WriteJson("items.json", new[]
            {
                Item("d1", "door", 2, "2000"), Item("d2", "door", 1, "1800"), Item("d3", "door", 3, "600"),
                Item("c1", "cab", 4, "2200"), Item("o1", "other", 0, "2000"),
            });
            var client = await server.LoginAsync("li", "pw");
            var request = new AdvanceSearchRequest
            {
                ClassifyId = "cab",
                Properties = new[] { new AdvanceSearchProperty { InnerName = "H", Value = 1000, Symbol = ">=" } },
                Start = 1,
                Limit = 2,
            };
            var page = await client.ListDataByPageAsync(request);
            Assert.Equal(3, page.Total);
            Assert.Equal(new[] { "d1", "c1" }, page.Items.Select(i => i.Id));
        }

        [Fact]
        public async Task ListTplDataByPage_ReturnsTemplatesWithSheets()
        {
            using var server = new GalroLioServerFixture();
            server.AddUser("admin", "pw", admin: true);
            server.WriteJson("templates.json", new[]
            {
                new { Id = "t1", ClassifyId = "tpl", ExcelVaultStoreName = "t1.xlsx", SheetList = new[] { new { FileName = "简易折弯.xlsx", FileVaultStoreName = "bend.xlsx" } } },
            });
            var client = await server.LoginAsync("admin", "pw");
            var page = await client.ListTplDataByPageAsync(new AdvanceSearchRequest());
            var template = Assert.Single(page.Items);
            Assert.Equal(ModelLibraryType.TemplateLibrary, template.ModelLibraryType);
            Assert.Equal("bend.xlsx", template.SheetList.Single().FileVaultStoreName);
        }

        [Fact]
        public async Task DownloadFile_ReportsProgressToFullLength()
        {
            using var server = new GalroLioServerFixture();
            server.AddUser("li", "pw");
            var content = Enumerable.Range(0, 300_000).Select(i => (byte)i).ToArray();
            server.AddFile("vault-001", content);
            var client = await server.LoginAsync("li", "pw");
            var progress = new ProgressRecorder();
            var dir = Path.Combine(server.DataDir, "download");
            await client.DownloadFileAsync("vault-001", dir, "柜门.SLDPRT", progress);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(dir, "柜门.SLDPRT")));
            var last = progress.Reports.Last();
            Assert.Equal(content.Length, last.TotalBytes);
            Assert.Equal(100.0, last.Percentage);
        }

        [Fact]
        public async Task ServerErrors_BecomeGalroLioException()
        {
            using var server = new GalroLioServerFixture();
            server.AddUser("li", "pw");
            File.WriteAllText(Path.Combine(server.DataDir, "items.json"), "{ broken");
            var client = await server.LoginAsync("li", "pw");
            var failed = await Assert.ThrowsAsync<GalroLioException>(() => client.ListDataByPageAsync(new AdvanceSearchRequest()));
            Assert.Equal(500, failed.Code);
            var missing = await Assert.ThrowsAsync<GalroLioException>(() => client.DownloadSldExcel("no-such-file", server.DataDir, "a.xlsx"));
            Assert.Equal(404, missing.Code);
        }
    }
}
