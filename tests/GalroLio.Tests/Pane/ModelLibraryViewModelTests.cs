/*
 * Drives ModelLibraryViewModel the way the task pane does, against a fresh server fixture for each
 * test: login and logout, the library tree, paged item lists, search requests and model downloads.
 * The constructor seeds two users, a node tree with an expired branch, and 26 items. Tests log in
 * through LoginCommand, then call the view model's commands and methods and read its properties
 * along with GalroLioClientSettings.Instance. Dispose stops the server, restores XDG_CONFIG_HOME
 * and deletes the work folder, which also held the redirected config.
 */
using GalroLio.Client;
using GalroLio.Client.Models;
using GalroLio.Controls;
using GalroLio.Controls.Models;
using GalroLio.Controls.Services;
using GalroLio.Controls.ViewModels;
using GalroLio.Tests.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace GalroLio.Tests.Pane
{
    // The task pane's jobs through ModelLibraryViewModel against the server stand-in.
    // IHostApplication can't be implemented under Mono (SetParent(Window)), so the host is null and the tests stop before the host call.
    public sealed class ModelLibraryViewModelTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own server and data.
        /// </summary>
        private readonly GalroLioServerFixture _server = new GalroLioServerFixture();
        private readonly string _work = Path.Combine(Path.GetTempPath(), "galrolio-pane-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved so that Dispose can put the variable back.
        /// </summary>
        private readonly string _config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public ModelLibraryViewModelTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_work, "config"));
            // GalroLioClientSettings.Load shows a WPF MessageBox on error, so Mono can't compile it: hand in a fresh instance
            typeof(GalroLioClientSettings).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new GalroLioClientSettings());
            _server.AddUser("admin", "pw", admin: true);
            // This user may use n1 for 30 days and n2 for 0, which is what makes n2 expired in the
            // tests below.
            _server.AddUser("user", "pw", auth: new Dictionary<string, int> { ["n1"] = 1, ["n2"] = 1 }, days: new Dictionary<string, int> { ["n1"] = 30, ["n2"] = 0 });
            _server.WriteJson("nodes.json", new[]
            {
                new { Id = "n1", ParentId = (string)null, DisplayName = "柜体", Idx = 1 },
                new { Id = "n11", ParentId = "n1", DisplayName = "门板", Idx = 1 },
                new { Id = "n2", ParentId = (string)null, DisplayName = "过期", Idx = 2 },
            });
            _server.WriteJson("tpl-nodes.json", new[] { new { Id = "t1", ParentId = (string)null, DisplayName = "参数化柜体", Idx = 1 } });
            // Even i goes to n11 (12 items) and odd i to n1 (13 items). Height is i·100, so a
            // height of 300 matches only 模型3.
            var items = Enumerable.Range(1, 25).Select(i => new
            {
                Id = "i" + i, ClassifyId = i % 2 == 0 ? "n11" : "n1", DisplayName = "模型" + i, Idx = i,
                ModelFileName = "柜体.zip", ModelVaultStoreName = "model.zip",
                Properties = new[] { new { InnerName = "height", Value = (i * 100).ToString(), Category = 1 } }
            }).ToList();
            // Properties reuses the first item's array, so this anonymous object has the same type
            // as the others and can join the list.
            items.Add(new { Id = "x", ClassifyId = "n2", DisplayName = "过期模型", Idx = 99, ModelFileName = "x.SLDPRT", ModelVaultStoreName = "x.SLDPRT", Properties = items[0].Properties });
            _server.WriteJson("items.json", items);
        }

        public void Dispose()
        {
            _server.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
            try { Directory.Delete(_work, true); } catch (IOException) { }
        }

        private ModelLibraryViewModel NewViewModel() =>
            new ModelLibraryViewModel(new GalroLioClient(_server.EndPoint), null) { WorkDirectory = _work };

        private async Task<ModelLibraryViewModel> LoginAsync(string user)
        {
            var vm = NewViewModel();
            vm.Username = user;
            vm.Password = "pw";
            // The login is not remembered, so this helper should leave no password or SID in the
            // settings.
            vm.RemeberMe = false;
            await vm.LoginCommand.ExecuteAsync(null);
            Assert.True(vm.IsLogin, vm.Message);
            return vm;
        }

        [Fact]
        public async Task Login_RemembersTheSession_AndLogoutEndsIt()
        {
            var vm = NewViewModel();
            vm.Username = "admin";
            vm.Password = "bad";
            await vm.LoginCommand.ExecuteAsync(null);
            Assert.False(vm.IsLogin);
            Assert.Equal("用户名或密码错误！", vm.Message);

            vm.Password = "pw";
            // The login is now remembered: the username, password and session id are expected in
            // the settings.
            vm.RemeberMe = true;
            await vm.LoginCommand.ExecuteAsync(null);
            Assert.True(vm.IsAdmin);
            Assert.Equal(new[] { "柜体", "过期" }, vm.Nodes.Select(n => n.DisplayName));
            var settings = GalroLioClientSettings.Instance;
            Assert.Equal(("admin", "pw", true), (settings.Username, settings.Password, settings.RemeberMe));
            Assert.NotNull(settings.SID);

            var again = NewViewModel();
            // A new view model logs in from the saved session without being given any credentials.
            await again.InitializeAsync();
            Assert.True(again.IsLogin, again.Message);
            Assert.True(again.IsAdmin);

            await again.LogoutCommand.ExecuteAsync(null);
            Assert.False(again.IsLogin);
            Assert.False(again.IsAdmin);
            Assert.Null(settings.SID);
            Assert.Empty(again.Nodes);

            var user = await LoginAsync("user");
            Assert.False(user.IsAdmin);
            // The earlier remembered login is replaced, and only the username remains.
            Assert.Equal(("user", null, null), (settings.Username, settings.Password, settings.SID));
        }

        [Fact]
        public async Task Library_TreeIsChosenByType_AndItemsListedByPage()
        {
            var vm = await LoginAsync("user");
            var root = vm.Nodes[0];
            Assert.Equal("门板", root.Children.Single().DisplayName);
            Assert.False(ModelLibraryViewModel.IsExpired(root.Children[0]));
            Assert.True(ModelLibraryViewModel.IsExpired(vm.Nodes[1]));

            await vm.SelectNodeAsync(root);
            // The total of 25 counts 柜体's own 13 items plus its child's 12. At 20 per page that
            // makes 2 pages: 20 items on the first, and 模型21 to 模型25 on the second.
            Assert.Equal((25, 2, 1, 20), (vm.Total, vm.PageCount, vm.PageIndex, vm.Items.Count));
            await vm.NextPageCommand.ExecuteAsync(null);
            Assert.Equal(2, vm.PageIndex);
            Assert.Equal(new[] { "模型21", "模型22", "模型23", "模型24", "模型25" }, vm.Items.Select(i => i.DisplayName));
            await vm.SelectNodeAsync(root.Children[0]);
            Assert.Equal(12, vm.Total);

            var loaded = new TaskCompletionSource<bool>(); // the library type reloads the tree in the background
            vm.Nodes.CollectionChanged += (_, e) => { if (e.NewItems?.Cast<ModelLibraryNodeModel>().Any(n => n.DisplayName == "参数化柜体") == true) loaded.TrySetResult(true); };
            vm.ActiveLibraryType = ModelLibraryType.TemplateLibrary;
            // Waits up to ten seconds for the template tree; Same fails if the delay finishes
            // first.
            Assert.Same(loaded.Task, await Task.WhenAny(loaded.Task, Task.Delay(10000)));
            Assert.Equal("参数化柜体", Assert.Single(vm.Nodes.ToList()).DisplayName);
            // The chosen library type is kept in the settings.
            Assert.Equal(ModelLibraryType.TemplateLibrary, GalroLioClientSettings.Instance.ActiveLibraryType);
        }

        [Fact]
        public async Task SearchRequest_KeepsFilledInputs_AndFindsByThem()
        {
            // Only height and count should survive: the null, blank and empty-list values are
            // dropped, and so is the entry with a null name.
            var request = ModelLibraryViewModel.CreateSearchRequest("n1", 2, new (string, object)[]
            {
                ("height", "300"), ("width", null), ("color", " "), ("door", new List<string>()), (null, "x"), ("count", 2.0)
            });
            // Page 2 at 20 per page gives Start = (2 − 1) × 20 = 20.
            Assert.Equal(("n1", 20, 20), (request.ClassifyId, request.Start, request.Limit));
            Assert.Equal(new[] { "height", "count" }, request.Properties.Select(p => p.InnerName));
            Assert.Equal("=＝", request.Properties[0].Symbol);

            var client = await _server.LoginAsync("user", "pw");
            request = ModelLibraryViewModel.CreateSearchRequest("n1", 1, new (string, object)[] { ("height", "300") });
            var found = await client.ListDataByPageAsync(request);
            Assert.Equal("模型3", Assert.Single(found.Items).DisplayName);
        }

        [Fact]
        public async Task Download_ReportsProgress_UnzipsModel_AndCanBeCancelled()
        {
            var zip = Path.Combine(_work, "src.zip");
            Directory.CreateDirectory(_work);
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                // The model is packed in a top-level folder, and the download is expected to
                // return the assembly inside it.
                archive.CreateEntry("柜体/");
                using (var w = new StreamWriter(archive.CreateEntry("柜体/柜体.SLDASM").Open())) w.Write(new string('a', 300000));
                using (var w = new StreamWriter(archive.CreateEntry("柜体/门板.SLDPRT").Open())) w.Write("part");
            }
            _server.AddFile("model.zip", File.ReadAllBytes(zip));
            var vm = await LoginAsync("user");
            var progress = new RecordingProgress();
            vm.ProgressExtend = progress;
            await vm.SelectNodeAsync(vm.Nodes[0]);

            // Unzips into the target folder and returns the assembly's path; the downloaded zip
            // itself is removed.
            var file = await vm.DownloadModelAsync(vm.Items[0], Path.Combine(_work, "out"));
            Assert.Equal(Path.Combine(_work, "out", "柜体", "柜体.SLDASM"), file);
            Assert.True(File.Exists(Path.Combine(_work, "out", "柜体", "门板.SLDPRT")));
            Assert.False(File.Exists(Path.Combine(_work, "out", "柜体.zip")));
            // One progress window is shown and closed, with a scale of 100.
            Assert.Equal((1, 1, 100d), (progress.Shown, progress.Closed, progress.Total));
            Assert.Equal(100d, progress.Reports.Last().progress);
            Assert.Contains("柜体.zip", progress.Reports.Last().message);
            Assert.Equal(file, await vm.DownloadModelAsync(vm.Items[0], Path.Combine(_work, "out"))); // 插入第二次：解压到同一目录

            // The file is replaced with 400000 zero bytes, which is not a zip. Since IsCancel is
            // already set, the open is expected to end as cancelled rather than fail on the
            // archive.
            _server.AddFile("model.zip", new byte[400000]);
            progress.IsCancel = true;
            await vm.OpenCommand.ExecuteAsync(vm.Items[0]);
            Assert.Equal("已取消。", vm.Message);
            // Closed counts all three downloads: the two above and the cancelled one.
            Assert.Equal(3, progress.Closed);
        }

        [Fact]
        public async Task ExpiredNode_ItsItemsAreNotDownloaded()
        {
            // The file exists on the server, so only the expiry check can stop the download.
            _server.AddFile("x.SLDPRT", new byte[10]);
            var vm = await LoginAsync("user");
            await vm.SelectNodeAsync(vm.Nodes[1]);
            var item = Assert.Single(vm.Items.ToList());

            // The open command reports the expiry through Message, while calling
            // DownloadModelAsync directly throws instead.
            await vm.OpenCommand.ExecuteAsync(item);
            Assert.Equal("“过期”的使用期限已到，无法下载：过期模型", vm.Message);
            await Assert.ThrowsAsync<GalroLioException>(() => vm.DownloadModelAsync(item, _work));
            Assert.False(File.Exists(Path.Combine(_work, "x.SLDPRT")));
            // Checks that no .SLDPRT was written anywhere under the work folder, not only at its
            // root.
            Assert.Empty(Directory.GetFiles(_work, "*.SLDPRT", SearchOption.AllDirectories));
        }

        /// <summary>
        /// Records what the view model does with the progress window. Report locks its list because
        /// reports may arrive from another thread, while the counters are plain fields.
        /// </summary>
        private sealed class RecordingProgress : IProgressExtend
        {
            public List<(double progress, string message)> Reports { get; } = new List<(double, string)>();
            public int Shown, Closed;
            public bool IsCancel { get; set; }
            public double Total { get; set; }
            public bool IsWorking { get; set; }
            public void Report((double progress, string message) value) { lock (Reports) Reports.Add(value); }
            public void Show() => Shown++;
            public void Close() => Closed++;
        }
    }
}
