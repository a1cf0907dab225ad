// Stands in for SOLIDWORKS loading the GalroLio add-in: opens the models named, connects GalroLioAddin, clicks one command, disconnects.
using GalroLio.Sw;
using SolidWorks.Interop.sldworks;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Xarial.XCad.Base.Attributes;

namespace SolidWorks.Host
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            var commands = Enum.GetNames(typeof(Commands));
            if (args.Length == 0 || !commands.Contains(args[0]))
            {
                Console.Error.WriteLine("用法：Host.exe <命令> [模型文件...]");
                foreach (var name in commands)
                {
                    Console.Error.WriteLine($"  {name}\t{typeof(Commands).GetField(name).GetCustomAttribute<TitleAttribute>()?.Title}");
                }
                return 1;
            }

            var sw = new SldWorksApp();
            foreach (var file in args.Skip(1))
            {
                var spec = (IDocumentSpecification)sw.GetOpenDocSpec(file);
                if (sw.OpenDoc7(spec) == null)
                {
                    Console.Error.WriteLine($"无法打开 {file}：{spec.Error}");
                    return 2;
                }
            }

            var addin = new GalroLioAddin();
            var clicked = false;
            var wpf = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            wpf.Startup += (s, e) =>
            {
                // Passes a fixed cookie of 0, whereas SOLIDWORKS passes the identifier it assigns
                // to the add-in when it loads it.
                addin.ConnectToSW(sw, 0);
                clicked = addin.CommandManager.Click(args[0]);
                // 像 SOLIDWORKS 一样继续处理消息，直到命令打开的窗口都关闭
                var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
                timer.Tick += (_, _) =>
                {
                    if (!wpf.Windows.Cast<Window>().Any(w => w.IsVisible))
                    {
                        timer.Stop();
                        wpf.Shutdown();
                    }
                };
                timer.Start();
            };
            wpf.Exit += (s, e) => addin.DisconnectFromSW();
            wpf.Run();
            if (!clicked)
            {
                Console.Error.WriteLine($"命令 {args[0]} 当前不可用");
                return 3;
            }
            return 0;
        }
    }
}
