// Stand-in for the GalroLio server (电气柜智能研发设计平台服务器): answers the API GalroLioClient calls from JSON files in a data folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GalroLio.Server {
    public sealed class GalroLioServer : IDisposable {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, string> _sessions = new ConcurrentDictionary<string, string>();

        public GalroLioServer(string dataDir) => DataDir = Path.GetFullPath(dataDir);

        public string DataDir { get; }

        public static GalroLioServer Start(string dataDir, string prefix) {
            var server = new GalroLioServer(dataDir);
            server._listener.Prefixes.Add(prefix);
            server._listener.Start();
            Task.Run(server.ListenAsync);
            return server;
        }

        public void Stop() => _listener.Close();

        public void Dispose() => Stop();

        private async Task ListenAsync() {
            while(_listener.IsListening) {
                HttpListenerContext context;
                try {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch(Exception) {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context) {
            var response = context.Response;
            try {
                var data = Route(context.Request, response);
                if(data != null) {
                    WriteJson(response, 200, new JsonObject { ["Success"] = true, ["Code"] = 0, ["Message"] = "", ["Data"] = data is JsonNode node ? node : null });
                }
            }
            catch(ApiException e) {
                WriteJson(response, e.Status, new JsonObject { ["Success"] = false, ["Code"] = e.Code, ["Message"] = e.Message });
            }
            catch(Exception e) {
                WriteJson(response, 500, new JsonObject { ["Success"] = false, ["Code"] = 500, ["Message"] = "服务器内部错误：" + e.Message });
            }
            finally {
                response.Close();
            }
        }

        // returns the JSON data of an API answer, true for an answer without data, null when the response was already written
        private object Route(HttpListenerRequest request, HttpListenerResponse response) {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var query = request.QueryString;
            if(path.StartsWith("/resources/")) {
                SendFile(response, Path.Combine(DataDir, "resources"), Uri.UnescapeDataString(path.Substring("/resources/".Length)));
                return null;
            }
            var segments = path.Trim('/').Split('/');
            if(path == "/api/client/download") {
                var name = query["vaultStoreName"];
                if(!ReadArray("versions.json").Any(v => Str(v, "FileVaultStoreName") == name)) {
                    throw new ApiException(404, 404, "安装包不存在：" + name);
                }
                SendFile(response, Path.Combine(DataDir, "files"), name);
                return null;
            }
            if(path == "/api/client/versions") {
                return ListVersions(ReadBody(request));
            }
            if(path == "/api/login") {
                return Login(ReadBody(request));
            }
            var sid = query["sid"];
            var user = sid != null && _sessions.TryGetValue(sid, out var username) ? FindUser(username) : null;
            if(user is null) {
                throw new ApiException(401, 401, "未登录或登录已过期！");
            }
            switch(path) {
                case "/api/login/info":
                    return UserInfo(user);
                case "/api/logout":
                    _sessions.TryRemove(sid, out _);
                    return true;
                case "/api/file/download":
                    SendFile(response, Path.Combine(DataDir, "files"), query["vaultStoreName"]);
                    return null;
            }
            if(segments.Length == 4 && segments[1] == "library") {
                var nodes = ReadArray(segments[2] == "TemplateLibrary" ? "tpl-nodes.json" : "nodes.json").OfType<JsonObject>().Where(n => n["Enabled"]?.GetValue<bool>() != false).ToList();
                if(segments[3] == "nodes") {
                    return BuildTree(nodes, user);
                }
                if(segments[3] == "items") {
                    return ListItems(ReadArray(segments[2] == "TemplateLibrary" ? "templates.json" : "items.json"), nodes, user, ReadBody(request));
                }
            }
            throw new ApiException(404, 404, "接口不存在：" + path);
        }

        private JsonNode Login(JsonObject body) {
            var user = FindUser(Str(body, "Username"));
            if(user is null || Str(user, "Password") != Str(body, "Password")) {
                throw new ApiException(200, 1001, "用户名或密码错误！");
            }
            var sid = Guid.NewGuid().ToString("N");
            _sessions[sid] = Str(user, "Username");
            return new JsonObject { ["Sid"] = sid, ["User"] = UserInfo(user) };
        }

        private static JsonObject UserInfo(JsonObject user) {
            var info = (JsonObject)user.DeepClone();
            info.Remove("Username");
            info.Remove("Password");
            return info;
        }

        private JsonObject FindUser(string username) =>
            ReadArray("users.json").OfType<JsonObject>().FirstOrDefault(u => username != null && Str(u, "Username") == username);

        private JsonNode ListVersions(JsonObject body) {
            var start = Date(Get(body, "startTime")) ?? DateTime.MinValue;
            var end = Date(Get(body, "endTime")) ?? DateTime.MaxValue;
            var versions = ReadArray("versions.json").Where(v => Date(v["CreateTime"]) is not DateTime t || (t >= start && t <= end))
                .OrderByDescending(v => Date(v["CreateTime"])).ToList();
            return Page(versions, Int(body, "start"), Int(body, "limit"));
        }

        private static JsonArray BuildTree(List<JsonObject> nodes, JsonObject user) {
            var days = user["Days"] as JsonObject;
            JsonArray Children(string parentId) => new JsonArray(nodes
                .Where(n => string.IsNullOrEmpty(parentId) ? !nodes.Any(p => Str(p, "Id") == Str(n, "ParentId")) : Str(n, "ParentId") == parentId)
                .OrderBy(n => Int(n, "Idx")).Select(n => {
                    var node = (JsonObject)n.DeepClone();
                    var children = Children(Str(n, "Id"));
                    node["Children"] = children;
                    node["Leaf"] = children.Count == 0;
                    node["Days"] = days?[Str(n, "Id")]?.DeepClone();
                    return (JsonNode)node;
                }).ToArray());
            return Children(null);
        }

        private static JsonNode ListItems(JsonArray items, List<JsonObject> nodes, JsonObject user, JsonObject request) {
            var parents = nodes.GroupBy(n => Str(n, "Id")).ToDictionary(g => g.Key, g => Str(g.First(), "ParentId"));
            IEnumerable<string> Lineage(string id) {
                for(var i = 0; id != null && i <= parents.Count; i++, id = parents.TryGetValue(id, out var p) ? p : null) {
                    yield return id;
                }
            }
            var auth = user["Auth"] as JsonObject;
            var isAdmin = (user["GroupInnerNames"] as JsonArray)?.Any(g => g?.ToString() == "Admin") == true;
            var classifyId = Str(request, "classifyId");
            var filters = (Get(request, "Properties") as JsonArray)?.OfType<JsonObject>().ToList() ?? new List<JsonObject>();
            var found = items.OfType<JsonObject>()
                .Where(i => i["Enabled"]?.GetValue<bool>() != false)
                .Where(i => isAdmin || Lineage(Str(i, "ClassifyId")).Any(id => auth?[id] is JsonNode a && a.GetValue<int>() > 0))
                .Where(i => string.IsNullOrEmpty(classifyId) || Lineage(Str(i, "ClassifyId")).Contains(classifyId))
                .Where(i => filters.All(f => (i["Properties"] as JsonArray)?.OfType<JsonObject>()
                    .Any(p => Str(p, "InnerName") == Str(f, "InnerName") && Match(p, Str(f, "Symbol"), Get(f, "Value"))) == true))
                .OrderBy(i => Int(i, "Idx")).ToList<JsonNode>();
            return Page(found, Int(request, "Start"), Get(request, "Limit") is null ? 20 : Int(request, "Limit"));
        }

        private static bool Match(JsonObject property, string symbol, JsonNode wanted) {
            if(wanted is JsonArray any) {
                return any.Any(w => Match(property, symbol, w));
            }
            var actual = Str(property, "Value");
            var value = wanted is JsonValue v && v.TryGetValue<string>(out var s) ? s : wanted?.ToJsonString();
            if(actual is null || value is null) {
                return false;
            }
            var isNumber = Number(actual, out var a) & Number(value, out var b);
            switch(symbol?.Trim()) {
                case ">": return isNumber && a > b;
                case ">=": return isNumber && a >= b;
                case "<": return isNumber && a < b;
                case "<=": return isNumber && a <= b;
                case "!=": return isNumber ? a != b : actual != value;
                case "like": return actual.Contains(value);
            }
            var category = Int(property, "Category");
            var parts = actual.Trim('[', ']', '(', ')').Split(',').Select(p => p.Trim().Trim('"')).ToArray();
            if(category == 3 && parts.Length == 2 && Number(parts[0], out var min) && Number(parts[1], out var max)) {
                if(Number(value, out b)) {
                    return (actual[0] == '[' ? b >= min : b > min) && (actual[actual.Length - 1] == ']' ? b <= max : b < max);
                }
                // 范围搜索（RangeNumberUIProperty 给出 "[a, b]"）：与条目的范围有交集即匹配
                var range = value.Trim('[', ']', '(', ')').Split(',');
                if(range.Length == 2 && Number(range[0].Trim(), out var from) && Number(range[1].Trim(), out var to)) {
                    return min <= to && from <= max;
                }
            }
            if(category == 2) {
                return parts.Any(p => Number(p, out var x) && Number(value, out var y) ? x == y : p == value);
            }
            return isNumber ? a == b : actual == value;
        }

        private static JsonObject Page(IList<JsonNode> all, int start, int limit) => new JsonObject {
            ["Items"] = new JsonArray(all.Skip(Math.Max(start, 0)).Take(limit > 0 ? limit : int.MaxValue).Select(n => n.DeepClone()).ToArray()),
            ["Total"] = all.Count
        };

        private void SendFile(HttpListenerResponse response, string root, string name) {
            var path = Path.GetFullPath(Path.Combine(root, name ?? ""));
            if(string.IsNullOrEmpty(name) || !path.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(path)) {
                throw new ApiException(404, 404, "文件不存在：" + name);
            }
            using(var file = File.OpenRead(path)) {
                response.StatusCode = 200;
                response.ContentType = path.EndsWith(".js") ? "text/javascript; charset=utf-8" : "application/octet-stream";
                response.ContentLength64 = file.Length;
                file.CopyTo(response.OutputStream);
            }
        }

        private static void WriteJson(HttpListenerResponse response, int status, JsonObject body) {
            var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private JsonArray ReadArray(string fileName) {
            var path = Path.Combine(DataDir, fileName);
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonArray ?? throw new InvalidDataException(fileName + " 不是 JSON 数组") : new JsonArray();
        }

        private static JsonObject ReadBody(HttpListenerRequest request) {
            using(var reader = new StreamReader(request.InputStream, Encoding.UTF8)) {
                var text = reader.ReadToEnd();
                return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject();
            }
        }

        private static JsonNode Get(JsonNode node, string name) =>
            node is JsonObject o ? o.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value : null;

        private static string Str(JsonNode node, string name) => Get(node, name) is JsonNode v ? (v is JsonValue jv && jv.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;

        private static int Int(JsonNode node, string name) => Number(Str(node, name), out var d) ? (int)d : 0;

        private static bool Number(string text, out double value) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        private static DateTime? Date(JsonNode node) => node is JsonValue v && v.TryGetValue<string>(out var s) && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var t) ? t : (DateTime?)null;

        private sealed class ApiException : Exception {
            public ApiException(int status, int code, string message) : base(message) {
                Status = status;
                Code = code;
            }

            public int Status { get; }
            public int Code { get; }
        }
    }
}
