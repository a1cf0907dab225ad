/*
 * Tests for the corner-relief global variable and the unfold-size properties. Each part carries a
 * "工艺孔" equation in millimetres and a "零件类别" property. The corner-relief helpers rewrite that
 * equation from the shared Settings, but only on parts of the sheet-metal category.
 * RefreshUnfoldSize reads the cut list and writes length, width, thickness and their combined
 * string as properties.
 */
using GalroLio.Controls.ViewModels;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.IO;
using System.Threading;
using Xunit;

namespace GalroLio.Tests.Sw
{
    // 工艺孔全局变量（CornerTrimUtils）与展开尺寸（RefreshUnfoldSize → DrawingUpdater.RefreshUnfoldSize）
    [Collection("Sw")]
    public class SheetMetalSizeTests : SwTestBase
    {
        /// <summary>
        /// Gives the part a 3 mm "工艺孔" global and a category property, which the corner-relief
        /// update checks before writing.
        /// </summary>
        private SwPartModel PartWithReliefVariable(string name, double thicknessMm, string category)
        {
            var part = SheetMetalPart(name, thicknessMm);
            part.Data.Equations.Add("\"工艺孔\"=3'mm");
            part.PropsOf("").Add(new PropEntry { Name = "零件类别", Value = category });
            return part;
        }

        [Fact]
        public void UpdateCornerReliefForAssembly_SetsFixedDiameterOnSheetMetalPartsOnly()
        {
            var door = PartWithReliefVariable("门板", 1.5, "钣金件");
            var bar = PartWithReliefVariable("铜排", 1.5, "铜排件");
            var asm = App.NewAssembly(Path.Combine(Dir, "柜体.SLDASM"));
            asm.AddComponent4(door.Path, "", 0, 0, 0);
            asm.AddComponent4(bar.Path, "", 0, 0, 0);
            // With the base setting FixedDiameter, each sheet-metal part's variable becomes 2.5
            // mm.
            Settings.CornerReliefFixedDiameter = 2.5;

            Invoke("Utils.CornerTrimUtils", "UpdateCornerReliefForAssembly", asm, null, CancellationToken.None);

            Assert.Equal("\"工艺孔\"=2.5'mm", door.Data.Equations[0]);
            // The part with the "铜排件" category keeps its 3 mm value.
            Assert.Equal("\"工艺孔\"=3'mm", bar.Data.Equations[0]);
        }

        [Theory]
        [InlineData(FlangeDrawingHoleOptions.ThicknessRelative, "\"工艺孔\"=3'mm")]
        [InlineData(FlangeDrawingHoleOptions.Hide, "\"工艺孔\"=1'mm")]
        public void UpdateCornerReliefGlobalVar_ThicknessRatioOrHidden(FlangeDrawingHoleOptions option, string expected)
        {
            var part = PartWithReliefVariable("门板", 2, "钣金件");
            part.Data.Equations[0] = "\"工艺孔\"=1'mm";
            Settings.FlangeDrawingHoleOptions = option;
            // ThicknessRelative gives thickness × ratio: 2 × 1.5 = 3 mm. With Hide, the value ends
            // at the 1 mm set before the call.
            Settings.CornerReliefThicknessRatio = 1.5;

            Invoke("Utils.CornerTrimUtils", "UpdateCornerReliefGlobalVar", part, null, CancellationToken.None);

            Assert.Equal(expected, part.Data.Equations[0]);
        }

        [Fact]
        public void RefreshUnfoldSize_WritesFlatLengthWidthAndThicknessFromCutList()
        {
            var part = SheetMetalPart("门板", 1.5, 500, 300);
            part.AddFeature("边线-法兰1", "EdgeFlange", new SwEdgeFlangeData { UseDefaultBendAllowance = false, Allowance = new SwBendAllowance { Type = (int)swBendAllowanceTypes_e.swBendAllowanceDeduction, BendDeduction = 0.0025 } });

            Invoke("Utils.DrawingUpdater", "RefreshUnfoldSize", part);

            // One flange with a 2.5 mm deduction: 500 − 2.5 = 497.5. The width stays 300.
            Assert.Equal("497.5", part.GetProperty("展长"));
            Assert.Equal("300", part.GetProperty("展宽"));
            Assert.Equal("1.5", part.GetProperty("厚"));
            Assert.Equal("497.5×300×1.5", part.GetProperty("展开尺寸"));
            // The properties are written and the part is saved, so it is not left dirty.
            Assert.False(part.Dirty);
        }
    }
}
