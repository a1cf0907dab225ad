/*
 * Checks LoggerViewModel without its WPF window. Its logger feeds both Lines and a file in the
 * given folder, and Cancel acts only while IsWorking is set. NeedToClose raises CloseRequested
 * before an error is logged, but not after.
 */
using GalroLio.Controls.ViewModels;
using System;
using System.IO;
using Xunit;

namespace GalroLio.Tests.Controls
{
    // LoggerWindow itself is WPF; its view model holds the logger and the cancellation the commands use.
    public class LoggerViewModelTests
    {
        [Fact]
        public void Logger_WritesToLinesAndLogFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "logwin-" + Guid.NewGuid().ToString("N"));
            using (var vm = new LoggerViewModel("更新钣金折弯参数", "通过设置的折弯表来更新参数！", dir))
            {
                vm.Logger.Information("折弯 {Count} 处", 3);
                // The message template is rendered with its argument, after the level in brackets.
                Assert.Contains("[Information] 折弯 3 处", vm.Lines[0]);
            }
            // The file is read after the using block, once the view model is disposed, and exactly
            // one file is expected.
            var file = Assert.Single(Directory.GetFiles(dir));
            Assert.Contains("折弯 3 处", File.ReadAllText(file));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Cancel_OnlyWhileWorking_AndNeedToCloseKeepsAWindowWithErrors()
        {
            using var vm = new LoggerViewModel("导出简易折弯表");
            var closeRequested = false;
            vm.CloseRequested += () => closeRequested = true;

            // Work has not started yet, so the token stays uncancelled.
            vm.Cancel();
            Assert.False(vm.Token.IsCancellationRequested);
            vm.IsWorking = true;
            vm.Cancel();
            Assert.True(vm.Token.IsCancellationRequested);

            vm.NeedToClose();
            Assert.True(closeRequested);

            closeRequested = false;
            vm.Logger.Error("导出失败");
            vm.NeedToClose();
            Assert.False(closeRequested);
        }
    }
}
