/*
 * Runs a GalroLio server in-process for one test over its own temporary data folder, and seeds
 * that folder with the JSON and files the server reads. The constructor picks a loopback port,
 * starts the server on it and points the static GalroLioModule.GalroLioEndPoint there. AddUser
 * keeps every user added and rewrites users.json with all of them. Dispose stops the server before
 * deleting the folder.
 */
using GalroLio.Client;
using GalroLio.Server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;

namespace GalroLio.Tests.Client
{
    // Starts the GalroLio server stand-in in-process on a free port over a temporary data folder.
    public sealed class GalroLioServerFixture : IDisposable
    {
        private readonly GalroLioServer _server;
        private readonly List<object> _users = new List<object>();

        public GalroLioServerFixture()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "galrolio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            // Binding port 0 lets the OS pick a free port; the listener is stopped only to release
            // that port for the server.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            EndPoint = $"http://127.0.0.1:{port}/";
            _server = GalroLioServer.Start(DataDir, EndPoint);
            // This is a static, so code that reads the module endpoint reaches whichever fixture
            // was created last.
            GalroLioModule.GalroLioEndPoint = EndPoint;
        }

        public string DataDir { get; }

        public string EndPoint { get; }

        public void WriteJson(string relativePath, object value)
        {
            var path = Path.Combine(DataDir, relativePath);
            // Creates parent folders for nested paths such as resources/com/Constant.js.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(value));
        }

        public void AddUser(string username, string password, bool admin = false, IDictionary<string, int> auth = null, IDictionary<string, int> days = null)
        {
            // GroupInnerNames of Admin or User sets the role; the tests key Auth and Days by node
            // id.
            _users.Add(new
            {
                Username = username,
                Password = password,
                UserType = "Enterprise",
                GroupInnerNames = admin ? new[] { "Admin" } : new[] { "User" },
                Auth = auth ?? new Dictionary<string, int>(),
                Days = days ?? new Dictionary<string, int>(),
                Info = new { DisplayName = username, Enable = true, EnterpriseInfo = new { CompanyName = "测试电气有限公司" } }
            });
            WriteJson("users.json", _users);
        }

        public void AddFile(string vaultStoreName, byte[] content)
        {
            Directory.CreateDirectory(Path.Combine(DataDir, "files"));
            File.WriteAllBytes(Path.Combine(DataDir, "files", vaultStoreName), content);
        }

        public async Task<GalroLioClient> LoginAsync(string username, string password)
        {
            var client = new GalroLioClient(EndPoint);
            await client.LoginAsync(username, password);
            return client;
        }

        public void Dispose()
        {
            _server.Stop();
            // Only IOException is ignored, such as a file still held open; other failures
            // propagate.
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
