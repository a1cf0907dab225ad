/*
 * Shared base for the SOLIDWORKS tests. Each test instance gets its own app object and a unique
 * temp folder, and the shared SettingsViewModel is reset to known values. Because that settings
 * object is a singleton from GalroLioIoc, the "Sw" collection runs these tests one at a time.
 * Helpers create saved sheet-metal parts and reach internal types of the GalroLio.Sw assembly by
 * reflection. Exceptions thrown inside such calls are unwrapped so assertions see the real
 * exception type.
 */
using GalroLio.Controls;
using GalroLio.Controls.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using SolidWorks.Interop.sldworks;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Xunit;

namespace GalroLio.Tests.Sw
{
    /// <summary>
    /// Disabling parallelization keeps tests from changing the shared settings while another test
    /// is reading them.
    /// </summary>
    [CollectionDefinition("Sw", DisableParallelization = true)]
    public sealed class SwCollection { }

    // 每个测试：一个 SOLIDWORKS stand-in 应用、临时目录、恢复默认的共享设置（GalroLioIoc 中的 SettingsViewModel）
    public abstract class SwTestBase : IDisposable
    {
        /// <summary>
        /// Guards the first-time setup of the service container when several test classes are
        /// constructed.
        /// </summary>
        private static readonly object Gate = new object();
        protected static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        protected static readonly string DrawingTemplate = Path.Combine(BaseDir, "Assets", "DrawingTemplates", "gb_a3.drwdot");

        protected readonly SldWorksApp App = new SldWorksApp();
        /// <summary>
        /// A new Guid per instance keeps test folders from clashing.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "GalroLioSw_" + Guid.NewGuid().ToString("N"));
        protected readonly SettingsViewModel Settings = SharedSettings();

        protected SwTestBase()
        {
            Directory.CreateDirectory(Dir);
            // The base constructor restores every setting that some test changes. Without it, a
            // value such as Use90 or BendFile would carry over into the next test.
            Settings.BendFile = Path.Combine(BaseDir, "Assets", "Tables", "俊鹏六贵折弯系数表.xlsx");
            Settings.UseBendFile = true;
            Settings.Use90 = false;
            Settings.Ratio = 0;
            Settings.UseKFactorHem = true;
            Settings.UseBendAllowance = false;
            Settings.DrawingTemplateFile = Settings.AssemblyDrawingTemplateFile = Settings.TopAssemblyDrawingTemplateFile = DrawingTemplate;
            Settings.SelectedDrawingAngleType = DrawingAngleType.Draing1st;
            Settings.FlangeDrawingBendLineOptions = FlangeDrawingBendLineOptions.BendLine;
            Settings.FlangeDrawingHoleOptions = FlangeDrawingHoleOptions.FixedDiameter;
            Settings.FlangeDrawingOutLineOptions = FlangeDrawingOutLineOptions.OutLine;
            Settings.CornerReliefFixedDiameter = 2;
            Settings.CornerReliefThicknessRatio = 1;
        }

        private static SettingsViewModel SharedSettings()
        {
            lock (Gate)
            {
                SettingsViewModel settings;
                try
                {
                    // GetService throws InvalidOperationException when the container has not been
                    // configured yet. In that case it is configured once with a singleton
                    // SettingsViewModel.
                    settings = GalroLioIoc.Default.GetService<SettingsViewModel>();
                }
                catch (InvalidOperationException)
                {
                    GalroLioIoc.Default.ConfigureServices(new ServiceCollection().AddSingleton<SettingsViewModel>().BuildServiceProvider());
                    settings = GalroLioIoc.Default.GetService<SettingsViewModel>();
                }
                // If the container is configured but has no SettingsViewModel, setup fails with an
                // explicit message instead of a later null reference.
                return settings ?? throw new InvalidOperationException("GalroLioIoc 已配置，但没有 SettingsViewModel");
            }
        }

        /// <summary>钣金零件：厚度 mm，展开 长×宽 mm，已保存到临时目录</summary>
        protected SwPartModel SheetMetalPart(string name, double thicknessMm, double lengthMm = 500, double widthMm = 300)
        {
            var part = App.NewPart(Path.Combine(Dir, name + ".SLDPRT"));
            // Sizes are given in millimetres and stored in metres, so 1.5 mm becomes 0.0015.
            part.MakeSheetMetal(thicknessMm / 1000, lengthMm / 1000, widthMm / 1000);
            part.Save();
            return part;
        }

        // GalroLio.Sw 带 WPF 的 ThemeInfo 程序集特性：Mono 下一旦以 InternalsVisibleTo 访问其 internal 成员就会崩溃，故内部类经反射调用
        private static readonly Assembly Sw = typeof(GalroLio.Sw.Utils.SwExtensions).Assembly;

        /// <summary>
        /// The type name is prefixed with "GalroLio.Sw.". Passing true makes a missing type throw
        /// instead of returning null. The target is null, so only static methods work here.
        /// </summary>
        protected static object Invoke(string type, string method, params object[] args) => Run(Sw.GetType("GalroLio.Sw." + type, true), null, method, args);

        /// <summary>
        /// Non-public constructors are included, because the context types are internal.
        /// </summary>
        protected static object New(string type, params object[] args) => Activator.CreateInstance(Sw.GetType("GalroLio.Sw." + type, true), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);

        protected static object Call(object target, string method, params object[] args) => Run(target.GetType(), target, method, args);

        private static object Run(Type type, object target, string method, object[] args)
        {
            // Methods are matched by name and argument count only. Two overloads with the same
            // arity make Single throw.
            var m = type.GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Single(x => x.Name == method && x.GetParameters().Length == args.Length);
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                // The inner exception is rethrown with its original stack. This lets Assert.Throws
                // see the real type instead of TargetInvocationException.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        public void Dispose()
        {
            // Only IOException is swallowed, so a folder that cannot be deleted does not fail the
            // test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
