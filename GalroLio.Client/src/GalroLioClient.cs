/*
 * Wraps the GalroLio HTTP API. Each request posts JSON to a path under EndPoint, with the session
 * id as the sid query parameter, and unpacks a Success/Code/Message/Data envelope. LoginAsync
 * stores the SID and user data that later requests and file URLs carry, and LogoutAsync clears
 * them. HTTP errors with a response and replies with a false Success both surface as
 * GalroLioException.
 */
using GalroLio.Client.Models;
using Flurl;
using Flurl.Http;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GalroLio.Client {
    public sealed class GalroLioClient {
        private readonly IFlurlClient _http;

        public GalroLioClient() : this(GalroLioModule.GalroLioEndPoint) { }

        public GalroLioClient(string endPoint) {
            this.EndPoint = GalroLioModule.WithSlash(endPoint);
            _http = new FlurlClient(this.EndPoint);
        }

        public string EndPoint { get; }

        // 会话标识：登录后由服务器给出，调用方可保存后再设置回来（记住我）
        public string SID { get; set; }

        public LoginData LoginData { get; private set; }

        public async Task<LoginData> LoginAsync(string username, string password, CancellationToken cancellationToken = default) {
            var result = await this.PostAsync<LoginResult>(new { Username = username, Password = password }, cancellationToken, "api", "login").ConfigureAwait(false);
            // Set before returning, so later requests through this client carry it.
            this.SID = result.Sid;
            return this.LoginData = result.User;
        }

        public async Task<LoginData> GetLoginDataAsync(CancellationToken cancellationToken = default) {
            // Sends the current SID, so after a saved SID is set back this refreshes LoginData
            // without logging in.
            return this.LoginData = await this.PostAsync<LoginData>(null, cancellationToken, "api", "login", "info").ConfigureAwait(false);
        }

        public async Task LogoutAsync(CancellationToken cancellationToken = default) {
            // The server is called only when a session exists; an exception from that call
            // propagates before SID and LoginData are reset.
            if(this.SID != null) {
                await this.PostAsync<object>(null, cancellationToken, "api", "logout").ConfigureAwait(false);
            }
            this.SID = null;
            this.LoginData = null;
        }

        /// <summary>
        /// A null request is replaced by GetVersionsRequest.CreateDefault().
        /// </summary>
        public Task<ListClientVersionsByPageData> ListVersionsAsync(GetVersionsRequest request = null, CancellationToken cancellationToken = default) =>
            this.PostAsync<ListClientVersionsByPageData>(request ?? GetVersionsRequest.CreateDefault(), cancellationToken, "api", "client", "versions");

        public async Task<IReadOnlyList<ModelLibraryNode>> ListLibraryNodesAsync(ModelLibraryType libraryType, CancellationToken cancellationToken = default) =>
            await this.PostAsync<List<ModelLibraryNode>>(null, cancellationToken, "api", "library", libraryType.ToString(), "nodes").ConfigureAwait(false);

        public Task<ListDataByPageData> ListDataByPageAsync(AdvanceSearchRequest request, CancellationToken cancellationToken = default) =>
            this.PostAsync<ListDataByPageData>(request, cancellationToken, "api", "library", nameof(ModelLibraryType.ModeLibrary), "items");

        public Task<ListTplDataByPageData> ListTplDataByPageAsync(AdvanceSearchRequest request, CancellationToken cancellationToken = default) =>
            this.PostAsync<ListTplDataByPageData>(request, cancellationToken, "api", "library", nameof(ModelLibraryType.TemplateLibrary), "items");

        public async Task DownloadFileAsync(string vaultStoreName, string folderPath, string fileName, IProgress<DownloadProgress> progress = null, CancellationToken cancellationToken = default) {
            try {
                await _http.Request(this.GetFileUrl(vaultStoreName)).DownloadFileWithProgressAsync(folderPath, fileName, progress, cancellationToken: cancellationToken).ConfigureAwait(false);
            }
            catch(FlurlHttpException ex) when(ex.Call?.Response != null) {
                throw await ToGalroLioException(ex).ConfigureAwait(false);
            }
        }

        public Task DownloadSldExcel(string vaultStoreName, string folderPath, string fileName, CancellationToken cancellationToken = default) =>
            this.DownloadFileAsync(vaultStoreName, folderPath, fileName, null, cancellationToken);

        // 图片、文档等库文件的地址（带会话）
        public string GetFileUrl(string vaultStoreName) =>
            this.EndPoint.AppendPathSegments("api", "file", "download").SetQueryParam("vaultStoreName", vaultStoreName).SetQueryParam("sid", this.SID).ToString();

        /// <summary>
        /// Static and without sid, so it needs no session.
        /// </summary>
        public static string GetClientInstallerDownloadUrl(string endPoint, string vaultStoreName) =>
            endPoint.AppendPathSegments("api", "client", "download").SetQueryParam("vaultStoreName", vaultStoreName).ToString();

        private async Task<T> PostAsync<T>(object body, CancellationToken cancellationToken, params object[] segments) {
            ApiResult<T> result;
            try {
                // A null body is sent as an empty JSON object.
                result = await _http.Request(segments).SetQueryParam("sid", this.SID)
                    .PostJsonAsync(body ?? new { }, cancellationToken: cancellationToken)
                    .ReceiveJson<ApiResult<T>>().ConfigureAwait(false);
            }
            catch(FlurlHttpException ex) when(ex.Call?.Response != null) {
                throw await ToGalroLioException(ex).ConfigureAwait(false);
            }
            // A reply that arrives with Success false becomes a GalroLioException with the
            // server's code and message; otherwise only Data is returned.
            if(!result.Success) {
                throw new GalroLioException(result.Code, result.Message);
            }
            return result.Data;
        }

        /// <summary>
        /// Prefers the code and message from the error body's envelope. If the body cannot be read
        /// as one or has no message, falls back to the HTTP status (0 when absent) and the Flurl
        /// message prefixed with 服务器错误.
        /// </summary>
        private static async Task<GalroLioException> ToGalroLioException(FlurlHttpException ex) {
            try {
                var result = await ex.GetResponseJsonAsync<ApiResult<object>>().ConfigureAwait(false);
                if(!string.IsNullOrEmpty(result?.Message)) {
                    return new GalroLioException(result.Code, result.Message);
                }
            }
            catch(Exception) {
            }
            return new GalroLioException(ex.StatusCode ?? 0, "服务器错误：" + ex.Message);
        }

        /// <summary>
        /// Envelope parsed from every reply received through PostAsync; Data holds the payload of
        /// type T.
        /// </summary>
        private sealed class ApiResult<T> {
            public bool Success { get; set; }
            public int Code { get; set; }
            public string Message { get; set; }
            public T Data { get; set; }
        }

        private sealed class LoginResult {
            public string Sid { get; set; }
            public LoginData User { get; set; }
        }
    }
}
