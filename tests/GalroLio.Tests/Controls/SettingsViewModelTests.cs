/*
 * Round-trips SettingsViewModel through Save and Load, then checks that Restore brings back a
 * ToJson snapshot.
 */
using GalroLio.Controls.ViewModels;
using System;
using System.IO;
using Xunit;

namespace GalroLio.Tests.Controls
{
    public class SettingsViewModelTests
    {
        [Fact]
        public void Save_ThenLoad_KeepsTheSettingsCommandsRead()
        {
            var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            var dir = Path.Combine(Path.GetTempPath(), "galrolio-settings-" + Guid.NewGuid().ToString("N"));
            // Points XDG_CONFIG_HOME at a fresh temp folder for this test. The finally block puts
            // the old value back, and if the variable was unset before, setting it to null removes
            // it again.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            try
            {
                var saved = new SettingsViewModel { BendFile = "折弯.xlsx", UseBendFile = false, Ratio = 1.7, SelectedDrawingAngleType = DrawingAngleType.Draing3st, FlangeDrawingHoleOptions = FlangeDrawingHoleOptions.Hide };
                saved.PersonInfos.Add(new PersonInfo { Type = "设计", Value = "张三" });
                saved.Save();

                var loaded = new SettingsViewModel();
                loaded.Load();
                Assert.Equal(("折弯.xlsx", false, 1.7, DrawingAngleType.Draing3st, FlangeDrawingHoleOptions.Hide), (loaded.BendFile, loaded.UseBendFile, loaded.Ratio, loaded.SelectedDrawingAngleType, loaded.FlangeDrawingHoleOptions));
                Assert.Equal(("设计", "张三"), (loaded.PersonInfos[0].Type, loaded.PersonInfos[0].Value));

                // 设置窗口：取消时恢复打开时的值
                var opened = new SettingsViewModel { Ratio = 1.2 };
                var json = opened.ToJson();
                opened.Ratio = 3;
                opened.PersonInfos.Add(new PersonInfo { Type = "审核", Value = "李四" });
                opened.Restore(json);
                // Restore replaces the collection's contents rather than merging: the snapshot had
                // no PersonInfos, so the one added afterwards is gone.
                Assert.Equal((1.2, 0), (opened.Ratio, opened.PersonInfos.Count));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                // The folder may not exist if the test failed before anything was saved, hence the
                // check.
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
