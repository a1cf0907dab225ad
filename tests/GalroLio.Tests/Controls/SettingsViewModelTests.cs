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
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
