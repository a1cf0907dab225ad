// Stand-in for the GalroLio server (电气柜智能研发设计平台服务器): console entry "GalroLioServer <port> <dataDir>", bound to 127.0.0.1.
using System;
using System.Threading;

namespace GalroLio.Server {
    internal static class Program {
        private static int Main(string[] args) {
            if(args.Length < 2 || !int.TryParse(args[0], out var port)) {
                Console.Error.WriteLine("用法：GalroLioServer <端口> <数据目录>");
                return 1;
            }
            var prefix = $"http://127.0.0.1:{port}/";
            using(var server = GalroLioServer.Start(args[1], prefix)) {
                var stopped = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopped.Set(); };
                Console.WriteLine($"电气柜智能研发设计平台服务器替身已启动：{prefix}，数据目录：{server.DataDir}（Ctrl+C 退出）");
                stopped.Wait();
            }
            return 0;
        }
    }
}
