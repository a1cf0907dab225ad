/*
 * Tests for the bend-table update. Each case builds sheet-metal parts, adjusts the shared Settings
 * and calls the internal UpdateBend by reflection. It then reads the allowance written onto each
 * feature's data. Table values are in millimetres and feature data is in metres, so every expected
 * length is divided by 1000. The base constructor resets Settings, so a change made here, such as
 * pointing BendFile at a generated workbook, lasts only until the next test.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using MiniExcelLibs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace GalroLio.Tests.Sw
{
    // SheetMetalUpdater（以及参数生成后）：BendUtils.UpdateBend 按折弯系数表写入各钣金特征的折弯扣除/K因子
    [Collection("Sw")]
    public class BendUtilsTests : SwTestBase
    {
        /// <summary>
        /// BendUtils is internal, so it is reached through SwTestBase.Invoke. The null argument and
        /// CancellationToken.None are passed through unchanged.
        /// </summary>
        private static void UpdateBend(IModelDoc2 doc) => Invoke("Utils.BendUtils", "UpdateBend", doc, null, CancellationToken.None);

        /// <summary>
        /// FindFeature gives null for a missing name (see ModelClearTests), so this helper throws
        /// if the feature is absent. It also throws if the feature's data is not SwBendData.
        /// </summary>
        private static SwBendAllowance Allowance(SwModel doc, string feature) => ((SwBendData)doc.FindFeature(feature).Data).Allowance;

        [Fact]
        public void UpdateBend_Part_TakesExactRowInterpolatesAngleAndHemKFactor()
        {
            // A 1.5 mm part from SheetMetalPart already has the base feature "钣金", which the
            // assertions below read.
            var part = SheetMetalPart("门板", 1.5);
            // Math.PI / 3 is 60°, an angle between two table rows, so the deduction has to come
            // from interpolation rather than an exact match.
            part.AddFeature("边线-法兰1", "EdgeFlange", new SwEdgeFlangeData { BendAngle = Math.PI / 3 });
            part.AddFeature("褶边1", "Hem", new SwHemData());

            UpdateBend(part);

            var sheetMetal = (SwSheetMetalData)part.FindFeature("钣金").Data;
            // Once a table row is applied, the base feature switches to deduction mode and auto
            // relief is switched on with ratio 0.5.
            Assert.Equal((int)swBendAllowanceTypes_e.swBendAllowanceDeduction, sheetMetal.Allowance.Type);
            Assert.Equal(2.55 / 1000, sheetMetal.Allowance.BendDeduction, 9);   // 表中 1.5-0.2-90
            Assert.True(sheetMetal.UseAutoRelief);
            Assert.Equal(0.5, sheetMetal.ReliefRatio);
            var flange = (SwBendData)part.FindFeature("边线-法兰1").Data;
            // Linear interpolation: 0.75 + (60 − 45) / (90 − 45) × (2.55 − 0.75) = 0.75 + 0.6 =
            // 1.35 mm.
            Assert.Equal(1.35 / 1000, flange.Allowance.BendDeduction, 9);       // 45°:0.75 与 90°:2.55 之间插值到 60°
            Assert.False(flange.UseDefaultBendAllowance);
            // 0.0002 m is the 0.2 mm radius column of the matched row. The flange is also switched
            // off the default allowance so that its own value is used.
            Assert.Equal(0.0002, flange.BendRadius, 9);
            var hem = Allowance(part, "褶边1");
            Assert.Equal((int)swBendAllowanceTypes_e.swBendAllowanceKFactor, hem.Type);
            // Hems use the K-factor sheet of the table instead of deductions.
            Assert.Equal(0.345, hem.KFactor, 9);

            // 表中厚度-半径-角度（褶边：厚度）重复的行：取第一行，不中断更新
            var table = Path.Combine(Dir, "重复行.xlsx");
            // A row has no angle only in the hem sheet, which is keyed by thickness alone. Flange
            // rows carry thickness, a fixed 0.2 radius, angle and deduction.
            Dictionary<string, object> Row(double thickness, double value, double? angle = null) => angle == null
                ? new Dictionary<string, object> { ["厚度"] = thickness, ["K因子"] = value }
                : new Dictionary<string, object> { ["厚度"] = thickness, ["半径"] = 0.2, ["角度"] = angle, ["折弯扣除"] = value };
            // MiniExcel writes each dictionary key as a worksheet name and each row dictionary as
            // a row under the column headers. Both sheets hold two rows with the same key.
            MiniExcel.SaveAs(table, new Dictionary<string, object>
            {
                ["边线法兰折弯系数"] = new List<Dictionary<string, object>> { Row(1.5, 2.6, 90), Row(1.5, 2.7, 90) },
                ["褶边折弯K因子"] = new List<Dictionary<string, object>> { Row(1.5, 0.3), Row(1.5, 0.4) },
            });
            // The new table applies only to parts updated after this line. The first row's 2.6 is
            // expected, which shows that a duplicate neither overrides the first row nor stops the
            // update.
            Settings.BendFile = table;
            var plain = SheetMetalPart("背板", 1.5);
            UpdateBend(plain);
            Assert.Equal(2.6 / 1000, Allowance(plain, "钣金").BendDeduction, 9);
        }

        [Fact]
        public void UpdateBend_Use90Ratio_WhenTableIsOffOnlyNinetyDegreesUseThicknessTimesRatio()
        {
            // With the table off and Use90 on, a 90° bend gets thickness × Ratio: 2 × 1.8 = 3.6
            // mm, as the first assertion checks.
            Settings.UseBendFile = false;
            Settings.Use90 = true;
            Settings.Ratio = 1.8;
            var part = SheetMetalPart("侧板", 2);
            part.AddFeature("边线-法兰1", "EdgeFlange", new SwEdgeFlangeData { BendAngle = Math.PI / 4 });

            UpdateBend(part);

            Assert.Equal(3.6 / 1000, Allowance(part, "钣金").BendDeduction, 9);
            // The 45° flange is not covered by the ratio rule and still gets its value from the
            // table.
            Assert.Equal(1.0 / 1000, Allowance(part, "边线-法兰1").BendDeduction, 9);  // 非90°仍查表：2.0-0.2-45
        }

        [Fact]
        public void UpdateBend_HemThicknessBetweenRows_InterpolatesKFactor_AndBendAllowanceModeUsesRatios()
        {
            var part = SheetMetalPart("顶板", 1.75);
            part.AddFeature("褶边1", "Hem", new SwHemData());
            UpdateBend(part);
            // Interpolation on thickness: 0.345 + (1.75 − 1.5) / (2.0 − 1.5) × (0.36 − 0.345) =
            // 0.3525.
            Assert.Equal(0.3525, Allowance(part, "褶边1").KFactor, 9);       // 1.5:0.345 与 2.0:0.36 之间

            // Switching hems to bend-allowance mode changes the type written to direct allowance.
            // The value becomes RatioHem1 × thickness + RatioHem2.
            Settings.UseKFactorHem = false;
            Settings.UseBendAllowance = true;
            Settings.RatioHem1 = 2;
            Settings.RatioHem2 = 0.5;
            UpdateBend(part);
            var hem = Allowance(part, "褶边1");
            Assert.Equal((int)swBendAllowanceTypes_e.swBendAllowanceDirect, hem.Type);
            Assert.Equal(4.0 / 1000, hem.BendAllowance, 9);                  // 2 × 1.75 + 0.5
        }

        [Theory]
        [InlineData("ratio")]
        [InlineData("file")]
        public void UpdateBend_InvalidSettings_LeavesFeaturesUntouched(string fault)
        {
            // Each case makes the settings unusable: a zero ratio with Use90 on, or a table path
            // that does not exist.
            if (fault == "ratio") { Settings.Use90 = true; Settings.Ratio = 0; }
            else Settings.BendFile = Path.Combine(Dir, "没有的表.xlsx");
            var part = SheetMetalPart("门板", 1.5);

            UpdateBend(part);

            // The part keeps the K-factor type and relief setting it was created with, so the
            // update made no partial write.
            Assert.Equal((int)swBendAllowanceTypes_e.swBendAllowanceKFactor, Allowance(part, "钣金").Type);
            Assert.False(((SwBendData)part.FindFeature("钣金").Data).UseAutoRelief);
        }

        [Fact]
        public void UpdateBend_Assembly_EditsEachResolvedSheetMetalComponentOnly()
        {
            var door = SheetMetalPart("门板", 1.5);
            var side = SheetMetalPart("侧板", 2);
            var asm = App.NewAssembly(Path.Combine(Dir, "柜体.SLDASM"));
            asm.AddComponent4(door.Path, "", 0, 0, 0);
            ((IComponent2)asm.AddComponent4(side.Path, "", 0, 0, 0)).SetSuppression2((int)swComponentSuppressionState_e.swComponentSuppressed);

            UpdateBend(asm);

            // Only the resolved door component receives the table value. The suppressed side part
            // keeps its original K-factor type.
            Assert.Equal(2.55 / 1000, Allowance(door, "钣金").BendDeduction, 9);
            Assert.Equal((int)swBendAllowanceTypes_e.swBendAllowanceKFactor, Allowance(side, "钣金").Type);
            // After the update, no component is left as the assembly's edit target.
            Assert.Null(asm.GetEditTargetComponent());
        }

        [Fact]
        public void UpdateBend_WithSheetMetalTemplateFolder_UpdatesTheFolderAndOnlyOverridingSheetMetalFeatures()
        {
            var part = SheetMetalPart("门板", 1.5);
            // The template sheet-metal folder is inserted first, so it precedes every other
            // feature. It has its own 2.0 mm thickness.
            part.Data.Features.Insert(0, new SwFeature { Name = "钣金文件夹", Type = "TemplateSheetMetal", Data = new SwSheetMetalData { Thickness = 0.002 }, Doc = part });
            // The first Overrides flag marks this feature as overriding the folder's settings.
            part.AddFeature("钣金2", "SheetMetal", new SwSheetMetalData { Thickness = 0.002, Overrides = new[] { true, false, false } });

            UpdateBend(part);

            Assert.Equal(3.4 / 1000, Allowance(part, "钣金文件夹").BendDeduction, 9);            // 2.0-0.2-90
            // The original 1.5 mm base feature does not override the folder and is left in
            // K-factor mode.
            Assert.Equal((int)swBendAllowanceTypes_e.swBendAllowanceKFactor, Allowance(part, "钣金").Type);
            var overriding = (SwSheetMetalData)part.FindFeature("钣金2").Data;
            Assert.Equal(3.4 / 1000, overriding.Allowance.BendDeduction, 9);
            // After receiving the folder's 3.4 mm value, the overriding feature has all override
            // flags cleared.
            Assert.Equal(new[] { false, false, false }, overriding.Overrides);                   // 改回跟随钣金文件夹
        }
    }
}
