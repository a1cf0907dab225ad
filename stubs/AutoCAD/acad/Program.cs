// Stand-in for acad.exe: runs a .scr script (FILEDIA, NETLOAD "dll", command names, QUIT) given by /b, calling the loaded DLL's [CommandMethod]s, then reads further commands from the console until QUIT; --register records its folder as AcadLocation under HKLM\SOFTWARE\Autodesk\AutoCAD.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;
using Microsoft.Win32;

namespace Autodesk.AutoCAD.StandIn
{
    internal static class Program
    {
        private const string InstallKey = @"SOFTWARE\Autodesk\AutoCAD\R24.3\ACAD-7101:804";

        private static readonly Dictionary<string, MethodInfo> Commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

        private static readonly Dictionary<string, string> Variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "FILEDIA", "1" } };

        private static int Main(string[] args)
        {
            if (args.Contains("--register"))
            {
                var location = Path.GetDirectoryName(Path.GetFullPath(typeof(Program).Assembly.Location));
                using (var key = Registry.LocalMachine.CreateSubKey(InstallKey))
                    key.SetValue("AcadLocation", location);
                Console.WriteLine($"已注册：HKLM\\{InstallKey}\\AcadLocation = {location}");
                return 0;
            }
            var b = Array.FindIndex(args, a => a.Equals("/b", StringComparison.OrdinalIgnoreCase));
            var script = b >= 0 && b + 1 < args.Length ? File.ReadAllLines(args[b + 1]) : new string[0];
            foreach (var line in script.Concat(ReadConsole()))
            {
                Console.WriteLine("命令: " + line);
                if (!Run(line.Trim()))
                    break;
            }
            return 0;
        }

        private static IEnumerable<string> ReadConsole()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                yield return line;
        }

        private static bool Run(string line)
        {
            // The rest of the line after the first space is taken as one argument, whereas in an
            // AutoCAD script each space acts as Enter.
            var parts = line.Split(new[] { ' ' }, 2);
            var arg = parts.Length > 1 ? parts[1].Trim().Trim('"') : null;
            if (parts[0].Length == 0)
                return true;
            if (parts[0].Equals("QUIT", StringComparison.OrdinalIgnoreCase))
                return false;
            if (parts[0].Equals("NETLOAD", StringComparison.OrdinalIgnoreCase))
                NetLoad(arg);
            else if (Variables.ContainsKey(parts[0]))
                Variables[parts[0]] = arg;
            else if (Commands.TryGetValue(parts[0], out var method))
                Invoke(method);
            else
                Console.WriteLine($"未知命令“{parts[0]}”。按 F1 查看帮助。");
            return true;
        }

        private static void NetLoad(string file)
        {
            try
            {
                var assembly = Assembly.LoadFrom(file);
                var methods = assembly.GetTypes()
                    .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                    .SelectMany(m => m.GetCustomAttributes<CommandMethodAttribute>().Select(a => (a.GlobalName, m)));
                foreach (var (name, method) in methods)
                    Commands[name] = method;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"无法加载程序集“{file}”：{ex.Message}");
            }
        }

        private static void Invoke(MethodInfo method)
        {
            try
            {
                // A new instance is made on every call, whereas AutoCAD keeps one instance per
                // document for instance command methods.
                method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), null);
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine("命令出错：" + ex.InnerException);
            }
        }
    }
}
