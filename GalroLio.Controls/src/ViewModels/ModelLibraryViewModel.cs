/*
 * Backs the model and template library task pane. It logs in with remembered settings, loads the
 * category tree for the active library type, searches items page by page with filters built from a
 * node's properties, and downloads models into work folders for the host CAD application to open,
 * insert or drag. For parameterized templates it also loads the Excel parameter table and
 * generates or test-runs a model. Commands go through RunAsync, which turns exceptions into
 * Message. _request holds the last search so that paging can reuse its filters.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalroLio.Client;
using GalroLio.Client.Models;
using GalroLio.Controls.Models;
using GalroLio.Controls.Services;
using GalroLio.Controls.UIProperties;
using GalroLio.Controls.Utils;
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GalroLio.Controls.ViewModels
{
    /// <summary>
    /// 任务窗格：模型库、模板库
    /// </summary>
    public sealed partial class ModelLibraryViewModel : ObservableObject
    {
        /// <summary>
        /// Used both as the request Limit and to convert between page numbers and Start offsets.
        /// </summary>
        public const int PageSize = 20;

        private readonly GalroLioClient _client;
        private readonly IHostApplication _host;
        private readonly ILogger? _logger;

        public ModelLibraryViewModel(GalroLioClient client, IHostApplication host, ILogger? logger = null)
        {
            _client = client;
            _host = host;
            _logger = logger;
            // Assigns backing fields directly, so the generated change handlers do not run. No
            // settings are saved and no nodes are loaded during construction.
            var settings = GalroLioClientSettings.Instance;
            _username = settings.Username;
            _password = settings.Password;
            _remeberMe = settings.RemeberMe;
            _activeLibraryType = settings.ActiveLibraryType;
        }

        public IProgressExtend? ProgressExtend { get; set; }

        public IReadOnlyList<ModelLibraryType> LibraryTypes { get; } = [ModelLibraryType.ModeLibrary, ModelLibraryType.TemplateLibrary];

        public ObservableCollection<ModelLibraryNodeModel> Nodes { get; } = new ObservableCollection<ModelLibraryNodeModel>();

        public ObservableCollection<IModelDataItem> Items { get; } = new ObservableCollection<IModelDataItem>();

        /// <summary>
        /// One editable row per product field. 柜体数量 starts at "1" and the others start empty.
        /// </summary>
        public ObservableCollection<ProductInfo> ProductInfos { get; } = new ObservableCollection<ProductInfo>(ProductCustomerManager.Properties.Select(p => new ProductInfo(p.field, p.field == "柜体数量" ? "1" : "")));

        [ObservableProperty] private string? _username;
        [ObservableProperty] private string? _password;
        [ObservableProperty] private bool _remeberMe;
        [ObservableProperty] private bool _isLogin;
        [ObservableProperty] private bool _isAdmin;
        [ObservableProperty] private string? _displayName;
        [ObservableProperty] private string? _message;
        [ObservableProperty] private ModelLibraryType _activeLibraryType;
        [ObservableProperty] private ModelLibraryNodeModel? _selectedNode;
        [ObservableProperty] private IReadOnlyList<UIProperty>? _searchProperties;
        [ObservableProperty] private IModelDataItem? _selectedItem;
        [ObservableProperty] private IReadOnlyList<string>? _pictures;
        [ObservableProperty] private int _pageIndex = 1;
        [ObservableProperty] private int _pageCount;
        [ObservableProperty] private int _total;
        [ObservableProperty] private ParameterContext? _parameterContext;
        [ObservableProperty] private string? _newName;
        [ObservableProperty] private string? _suffix;
        [ObservableProperty] private string _workDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GalroLio");

        /// <summary>
        /// The last search sent. Paging changes only its Start, so the filters carry over.
        /// </summary>
        private AdvanceSearchRequest? _request;
        /// <summary>
        /// Values of the range filters as first created. Search treats a range still equal to its
        /// snapshot as unset.
        /// </summary>
        private Dictionary<UIProperty, object>? _untouchedRanges;

        public async Task InitializeAsync()
        {
            var settings = GalroLioClientSettings.Instance;
            // Runs only when a session id was remembered. Otherwise the user must log in by hand.
            if (!settings.RemeberMe || string.IsNullOrEmpty(settings.SID))
            {
                return;
            }
            await RunAsync(async () =>
            {
                _client.SID = settings.SID;
                try
                {
                    await _client.GetLoginDataAsync();
                }
                catch (GalroLioException ex) when (ex.Code == 401)
                {
                    await _client.LoginAsync(settings.Username, settings.Password);
                }
                await OnLoginAsync();
            });
        }

        [RelayCommand]
        private Task Login() => RunAsync(async () =>
        {
            // A blank username or an empty password stops the login before any request is sent.
            // The exception text becomes Message.
            if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrEmpty(Password))
            {
                throw new GalroLioException("请输入用户名和密码！");
            }
            await _client.LoginAsync(Username!, Password!);
            await OnLoginAsync();
        });

        private async Task OnLoginAsync()
        {
            var settings = GalroLioClientSettings.Instance;
            settings.Username = Username;
            settings.RemeberMe = RemeberMe;
            // The password and session id are persisted only when RemeberMe is set. Otherwise they
            // are cleared from the settings.
            settings.Password = RemeberMe ? Password : null;
            settings.SID = RemeberMe ? _client.SID : null;
            GalroLioClientSettings.Save();
            IsAdmin = _client.LoginData?.IsAdmin() == true;
            // Falls back to the typed username when the login data carries no display name.
            DisplayName = _client.LoginData?.Info?.DisplayName ?? Username;
            IsLogin = true;
            await LoadNodesAsync();
        }

        [RelayCommand]
        private Task Logout() => RunAsync(async () =>
        {
            // If the server logout throws, the steps below do not run and the view stays logged
            // in.
            await _client.LogoutAsync();
            var settings = GalroLioClientSettings.Instance;
            // Only the session is forgotten. The saved username and password stay for the next
            // login.
            settings.SID = null;
            GalroLioClientSettings.Save();
            IsLogin = false;
            IsAdmin = false;
            Nodes.Clear();
            Items.Clear();
            SelectedNode = null;
            ParameterContext = null;
        });

        partial void OnActiveLibraryTypeChanged(ModelLibraryType value)
        {
            GalroLioClientSettings.Instance.ActiveLibraryType = value;
            GalroLioClientSettings.Save();
            if (IsLogin)
            {
                // Fire-and-forget. RunAsync catches failures, so any error appears as Message.
                _ = RunAsync(LoadNodesAsync);
            }
        }

        [RelayCommand]
        private Task Refresh() => RunAsync(LoadNodesAsync);

        private async Task LoadNodesAsync()
        {
            // Captured before the await. If the user switches library while the request is in
            // flight, the stale result is dropped below and the newer load fills the tree.
            var type = ActiveLibraryType;
            var nodes = await _client.ListLibraryNodesAsync(type);
            if (type != ActiveLibraryType) return;
            Nodes.Clear();
            Items.Clear();
            SelectedNode = null;
            SelectedItem = null;
            foreach (var node in nodes.OrderBy(p => p.Idx))
            {
                // Top-level nodes are sorted by Idx. Each node's click callback runs
                // SelectNodeAsync through RunAsync.
                Nodes.Add(new ModelLibraryNodeModel(node, n => _ = RunAsync(() => SelectNodeAsync(n))));
            }
        }

        public static bool IsExpired(ModelLibraryNodeModel? node)
        {
            for (; node != null; node = node.Parent)
            {
                // Walks from the node up to the root. Any ancestor with Days of zero or less
                // expires the whole branch, a null Days never does, and a null node is not
                // expired. For example, a child with Days 30 under a parent with Days 0 is
                // expired.
                if (node.Node.Days is <= 0) return true;
            }
            return false;
        }

        public async Task SelectNodeAsync(ModelLibraryNodeModel node)
        {
            SelectedNode = node;
            SearchProperties = null;
            if (node.Node.Properties is { Count: > 0 } properties)
            {
                try
                {
                    // If building the filter controls fails, the error is shown but the node's
                    // items still load, without filters.
                    SearchProperties = CreateSearchProperties(properties);
                }
                catch (Exception ex)
                {
                    Message = ex.Message;
                }
            }
            await LoadItemsAsync(CreateSearchRequest(node.Node.Id, 1, []));
        }

        private IReadOnlyList<UIProperty> CreateSearchProperties(IEnumerable<ModelProperty> properties)
        {
            var created = properties.OrderBy(p => p.Idx).Select(UIProperty.Create).ToList();
            // Keyed by property instance, so Search can look up each range's starting value.
            _untouchedRanges = created.OfType<RangeNumberUIProperty>().ToDictionary(r => (UIProperty)r, r => r.GetValue());
            return created;
        }

        public static AdvanceSearchRequest CreateSearchRequest(string? classifyId, int pageIndex, IEnumerable<(string? innerName, object? value)> inputs)
        {
            return new AdvanceSearchRequest
            {
                ClassifyId = classifyId,
                Start = (Math.Max(pageIndex, 1) - 1) * PageSize,
                Limit = PageSize,
                Properties = inputs.Where(p => !string.IsNullOrEmpty(p.innerName) && p.value switch
                {
                    null => false,
                    string s => !string.IsNullOrWhiteSpace(s),
                    ICollection c => c.Count > 0,
                    _ => true
                }).Select(p => new AdvanceSearchProperty { InnerName = p.innerName, Value = p.value }).ToList()
            };
        }

        [RelayCommand]
        private Task Search() => RunAsync(() => SelectedNode == null ? Task.CompletedTask
            : LoadItemsAsync(CreateSearchRequest(SelectedNode.Node.Id, 1, SearchProperties?.Select(p => (p.Id, p switch
            {
                NumberUIProperty n when string.IsNullOrEmpty(n.Value) => null,
                RangeNumberUIProperty r when Equals(r.GetValue(), _untouchedRanges?[r]) => null,
                BoolUIProperty b => b.Value == true ? "是" : null,
                _ => p.GetValue()
            })) ?? [])));

        [RelayCommand]
        private Task ResetSearch() => RunAsync(() => SelectedNode == null ? Task.CompletedTask : SelectNodeAsync(SelectedNode));

        [RelayCommand]
        private Task NextPage() => RunAsync(() => PageIndex >= PageCount ? Task.CompletedTask : GoToPageAsync(PageIndex + 1));

        [RelayCommand]
        private Task PreviousPage() => RunAsync(() => PageIndex <= 1 ? Task.CompletedTask : GoToPageAsync(PageIndex - 1));

        public Task GoToPageAsync(int pageIndex)
        {
            if (_request == null) return Task.CompletedTask;
            // pageIndex is used as given, so callers must keep it within 1..PageCount.
            _request.Start = (pageIndex - 1) * PageSize;
            return LoadItemsAsync(_request);
        }

        private async Task LoadItemsAsync(AdvanceSearchRequest request)
        {
            // Saved before the request is sent, so paging reuses these filters even if loading
            // fails.
            _request = request;
            IEnumerable<IModelDataItem> items;
            // Templates and models are listed through different endpoints, depending on the active
            // library.
            if (ActiveLibraryType == ModelLibraryType.TemplateLibrary)
            {
                var data = await _client.ListTplDataByPageAsync(request);
                (items, Total) = (data.Items ?? [], data.Total);
            }
            else
            {
                var data = await _client.ListDataByPageAsync(request);
                (items, Total) = (data.Items ?? [], data.Total);
            }
            // Derived from the offset. For example, Start 40 gives page 40/20+1 = 3.
            PageIndex = request.Start / PageSize + 1;
            // Rounds up. Total 41 gives (41+19)/20 = 3 pages, and Total 0 gives 0.
            PageCount = (Total + PageSize - 1) / PageSize;
            Items.Clear();
            foreach (var item in items)
            {
                Items.Add(item);
            }
            SelectedItem = null;
        }

        partial void OnSelectedItemChanged(IModelDataItem? value)
        {
            // Changing the selection discards the loaded template parameters, so a context always
            // belongs to the item that was selected when it was loaded.
            ParameterContext = null;
            // Order is preview, main image, then visible pictures by Idx. Empty names are removed
            // and duplicates keep their first position before being turned into URLs.
            Pictures = value == null ? null : new[] { value.PreviewVaultStoreName, value.ImageVaultStoreName }
                .Concat(value.Pictures?.Where(p => p.Visible).OrderBy(p => p.Idx).Select(p => p.FileVaultStoreName) ?? [])
                .Where(p => !string.IsNullOrEmpty(p)).Distinct().Select(_client.GetFileUrl).ToList();
        }

        public ModelLibraryNodeModel? FindNode(string? id)
        {
            // Searches every root and its descendants depth-first, parents before children, and
            // returns the first node whose Id matches.
            return Nodes.SelectMany(n => new[] { n }.Concat(Descendants(n))).FirstOrDefault(n => n.Node.Id == id);

            static IEnumerable<ModelLibraryNodeModel> Descendants(ModelLibraryNodeModel node) =>
                node.Children.SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        public async Task<string> DownloadFileAsync(IModelDataItem item, string vaultStoreName, string fileName, string directory)
        {
            // Falls back to the selected node when the item's category is not in the tree.
            var node = FindNode(item.ClassifyId) ?? SelectedNode;
            if (IsExpired(node))
            {
                // IsExpired is false for a null node, so node is non-null here.
                throw new GalroLioException($"“{node!.DisplayName}”的使用期限已到，无法下载：{item.DisplayName}");
            }
            var progress = ProgressExtend;
            using var cancellation = new CancellationTokenSource();
            if (progress != null)
            {
                progress.Total = 100;
                progress.IsWorking = true;
                progress.Show();
            }
            try
            {
                await _client.DownloadFileAsync(vaultStoreName, directory, fileName, new DownloadReporter(d =>
                {
                    if (progress == null) return;
                    // The Cancel button only sets a flag. The token is cancelled at the next
                    // progress report, so a download that reports nothing cannot be cancelled.
                    if (progress.IsCancel) cancellation.Cancel();
                    // An unknown percentage is reported as 0, which leaves the bar indeterminate
                    // while IsWorking is set.
                    progress.Report((d.Percentage ?? 0, $"正在下载{fileName}：{d.ReceivedMB:F2}/{d.TotalMB ?? 0:F2} MB，{d.SpeedMB:F2} MB/s"));
                }), cancellation.Token);
            }
            finally
            {
                // The progress view is closed on success, failure and cancellation alike.
                if (progress != null)
                {
                    progress.IsWorking = false;
                    progress.Close();
                }
            }
            return Path.Combine(directory, fileName);
        }

        public async Task<string> DownloadModelAsync(IModelDataItem item, string directory)
        {
            var file = await DownloadFileAsync(item, item.ModelVaultStoreName, item.ModelFileName, directory);
            // Non-zip downloads are returned as they are.
            if (!string.Equals(Path.GetExtension(file), ".zip", StringComparison.OrdinalIgnoreCase))
            {
                return file;
            }
            var folder = ZipHelper.ExtractZipFile(file, directory);
            // The archive is deleted once extracted, and only the extracted folder remains.
            File.Delete(file);
            var name = Path.GetFileNameWithoutExtension(file);
            var models = Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories)
                .Where(f => Path.GetExtension(f).ToUpperInvariant() is ".SLDASM" or ".SLDPRT").ToList();
            // Prefers a model named like the archive, then assemblies over parts, then the
            // shortest path. For example, Pump.zip holding Pump.SLDPRT and Pump.SLDASM yields
            // Pump.SLDASM.
            return models.OrderBy(f => Path.GetFileNameWithoutExtension(f) == name ? 0 : 1)
                .ThenBy(f => Path.GetExtension(f).ToUpperInvariant() == ".SLDASM" ? 0 : 1).ThenBy(f => f.Length)
                .FirstOrDefault() ?? throw new GalroLioException("压缩包内没有模型文件：" + item.ModelFileName);
        }

        private string NewWorkFolder(string name)
        {
            // Characters that are invalid in file names are removed, so "A/B" becomes "AB".
            var dir = Path.Combine(WorkDirectory, string.Concat(name.Split(Path.GetInvalidFileNameChars())));
            if (Directory.Exists(dir) && Directory.EnumerateFileSystemEntries(dir).Any())
            {
                // A non-empty existing folder gets a timestamp suffix, so earlier downloads are
                // not overwritten. An empty existing folder is reused.
                dir += "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            }
            Directory.CreateDirectory(dir);
            return dir;
        }

        [RelayCommand]
        private Task Open(IModelDataItem? item) => RunAsync(async () =>
        {
            // Uses the item passed by the command, or else the selected item.
            item ??= SelectedItem ?? throw new GalroLioException("请选择模型！");
            var file = await DownloadModelAsync(item, NewWorkFolder(item.DisplayName));
            _host.CloseActiveAssembly();
            _host.Open(file);
        });

        [RelayCommand]
        private Task SaveAs(IModelDataItem? item) => RunAsync(async () =>
        {
            item ??= SelectedItem ?? throw new GalroLioException("请选择模型！");
            var name = string.IsNullOrWhiteSpace(NewName) ? item.DisplayName : NewName!;
            var file = await DownloadModelAsync(item, NewWorkFolder(name));
            // The target keeps the downloaded file's folder and extension but takes the new name.
            var saveAs = Path.Combine(Path.GetDirectoryName(file), name + Path.GetExtension(file));
            // The host renames the file using Suffix and reports each old-to-new name mapping,
            // which is logged below.
            var saved = _host.RenameConflict(file, saveAs, Suffix ?? "", out var newNames);
            foreach (var pair in newNames)
            {
                _logger?.Information($"{pair.Key} => {pair.Value}");
            }
            _host.CloseActiveAssembly();
            _host.Open(saved);
        });

        [RelayCommand]
        private Task Insert(IModelDataItem? item) => RunAsync(async () =>
        {
            item ??= SelectedItem ?? throw new GalroLioException("请选择模型！");
            // The model is downloaded straight into the directory of the document the host
            // reports, so inserting needs a saved document.
            var dir = _host.GetModelDirectory();
            if (string.IsNullOrEmpty(dir))
            {
                throw new GalroLioException("请打开并保存装配体后再插入！");
            }
            _host.Insert(await DownloadModelAsync(item, dir));
        });

        public Task DragAsync(IModelDataItem item) => RunAsync(async () =>
        {
            _host.DropFileTo(await DownloadModelAsync(item, NewWorkFolder(item.DisplayName)));
        });

        [RelayCommand]
        private Task OpenDoc(ModelDoc? doc) => RunAsync(async () =>
        {
            if (doc == null || SelectedItem == null) return;
            // When a PDF rendition exists, it is downloaded in place of the original, with the
            // file name's extension changed to .pdf.
            var pdf = !string.IsNullOrEmpty(doc.PdfVaultStoreName);
            var fileName = pdf ? Path.ChangeExtension(doc.FileName ?? doc.Name, ".pdf") : doc.FileName ?? doc.Name;
            var file = await DownloadFileAsync(SelectedItem, pdf ? doc.PdfVaultStoreName : doc.FileVaultStoreName, fileName, Path.Combine(WorkDirectory, "文档"));
            Process.Start(file);
        });

        [RelayCommand]
        private Task LoadTemplate(IModelDataItem? item) => RunAsync(async () =>
        {
            // Only parameterized templates have a parameter table, so any other item is rejected.
            if ((item ?? SelectedItem) is not SwTemplateModelDataItem template)
            {
                throw new GalroLioException("请选择参数化模板！");
            }
            ParameterContext = await LoadParameterContextAsync(template);
            // Keeps a name the user has already typed. Only a null name is replaced.
            NewName ??= template.DisplayName;
        });

        public async Task<ParameterContext> LoadParameterContextAsync(SwTemplateModelDataItem template)
        {
            // Each template's Excel file goes into its own folder under 模板, keyed by template Id.
            var dir = Path.Combine(WorkDirectory, "模板", template.Id);
            var file = await DownloadFileAsync(template, template.ExcelVaultStoreName, template.ExcelFileName, dir);
            return new ParameterContext(file);
        }

        [RelayCommand]
        private Task Generate() => RunAsync(() => GenerateAsync(false));

        [RelayCommand]
        private Task TestRun() => RunAsync(() => GenerateAsync(true));

        private async Task GenerateAsync(bool isTest)
        {
            if (SelectedItem is not SwTemplateModelDataItem template || ParameterContext == null)
            {
                throw new GalroLioException("请先加载参数化模板！");
            }
            // Refuses to run while any input shows a validation error, and lists the offending
            // names.
            var errors = ParameterContext.InputParameters.Where(p => p.HasErrors).Select(p => p.Name).ToList();
            if (errors.Any())
            {
                throw new GalroLioException("参数输入有误：" + string.Join("、", errors));
            }
            if (!_host.CheckVersion(out var msg))
            {
                throw new GalroLioException(msg);
            }
            // A test run skips the download and works on the document already active in the host.
            if (!isTest)
            {
                if (string.IsNullOrWhiteSpace(NewName))
                {
                    throw new GalroLioException("请输入新名称！");
                }
                var file = await DownloadModelAsync(template, NewWorkFolder(NewName!));
                _host.CloseActiveAssembly();
                _host.Open(file, Path.Combine(Path.GetDirectoryName(file), NewName + Path.GetExtension(file)));
                // Only product fields with a non-blank value are written as document properties.
                _host.WritePropertiesToActiveDoc(ProductInfos.Where(p => !string.IsNullOrWhiteSpace(p.Value)).ToDictionary(p => p.Field, p => p.Value!));
            }
            var progress = ProgressExtend;
            progress?.Show();
            try
            {
                _host.UpdateActiveDocParameter(template, ParameterContext, _logger, progress, default, isTest);
            }
            finally
            {
                progress?.Close();
            }
            Message = isTest ? "试运行完成，计算结果见日志。" : "生成完成：" + _host.GetActiveDoc();
        }

        private async Task RunAsync(Func<Task> action)
        {
            try
            {
                // Clears the previous message so that only this action's outcome shows. Exceptions
                // never escape, which lets callers discard the returned task.
                Message = null;
                await action();
            }
            catch (OperationCanceledException)
            {
                // Cancellation is reported without being logged as an error.
                Message = "已取消。";
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "模型库操作失败");
                Message = ex.Message;
            }
        }

        /// <summary>
        /// Unlike Progress&lt;T&gt;, it invokes the callback directly on whichever thread reports,
        /// without posting to a captured context.
        /// </summary>
        private sealed class DownloadReporter(Action<DownloadProgress> report) : IProgress<DownloadProgress>
        {
            public void Report(DownloadProgress value) => report(value);
        }
    }

    public sealed partial class ProductInfo(string field, string? value) : ObservableObject
    {
        public string Field { get; } = field;

        [ObservableProperty] private string? _value = value;
    }
}
