/*
 * Tests for the internal ClearModel cleanup on a part and on an assembly. The parameters to keep
 * are grouped by component name before the call, in the same shape the updater uses. The part test
 * checks which equations and features survive. The assembly test checks that suppressed components
 * are removed from the assembly and their files deleted, while the remaining components are
 * cleaned.
 */
using GalroLio.Controls.Models;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace GalroLio.Tests.Sw
{
    // 参数生成后的数据清洗（非管理员）：ModelClearUtils.ClearModel
    [Collection("Sw")]
    public class ModelClearTests : SwTestBase
    {
        /// <summary>
        /// The four true flags, null and CancellationToken.None are passed as they are. With no
        /// parameters given, the grouping is empty.
        /// </summary>
        private static void Clear(IModelDoc2 doc, params ExcelModelParameter[] keep)
            => Invoke("Utils.ModelClearUtils", "ClearModel", doc, keep.GroupBy(p => p.ComponentName).ToArray(), true, true, true, true, null, CancellationToken.None);

        /// <summary>
        /// Adds a profile feature with an attached sketch. The shared flag marks it as used by more
        /// than one feature.
        /// </summary>
        private static SwFeature Sketch(SwModel doc, string name, bool shared = false)
        {
            var f = doc.AddFeature(name, "ProfileFeature");
            f.Sketch = new SwSketch { Feature = f, Shared = shared };
            return f;
        }

        [Fact]
        public void ClearModel_Part_DeletesEquationsSuppressedFeaturesAndUnusedSketches_KeepsListedOnes()
        {
            var part = SheetMetalPart("门板", 1.5);
            // Only the listed "宽度" global may survive. The dimension equation that references it
            // is still removed.
            part.Data.Equations.AddRange(new[] { "\"宽度\"=100", "\"高度\"=200", "\"D1@草图1\"=\"宽度\"*2" });
            Sketch(part, "草图1");
            Sketch(part, "草图2", shared: true);
            Sketch(part, "轮廓线");
            part.AddFeature("切除-拉伸1", "Cut").SuppressedIn.Add("默认");
            part.AddFeature("切除-拉伸2", "Cut").SuppressedIn.Add("默认");
            // The unsuppressed boss feature is expected to stay even though it is not listed.
            part.AddFeature("凸台-拉伸1", "Extrusion");

            Clear(part, new ExcelModelParameter { ParameterType = "全局变量", ParameterName = "\"宽度\"" },
                new ExcelModelParameter { ParameterType = "特征", ParameterName = "切除-拉伸2" });

            Assert.Equal(new[] { "\"宽度\"=100" }, part.Data.Equations);
            var names = part.AllFeatures().Select(f => f.Name).ToArray();
            Assert.DoesNotContain("草图1", names);
            Assert.DoesNotContain("切除-拉伸1", names);
            Assert.Contains("草图2", names);
            Assert.Contains("轮廓线", names);
            Assert.Contains("切除-拉伸2", names);
            Assert.Contains("凸台-拉伸1", names);
            // The flat pattern is suppressed yet kept, unlike the suppressed cut that is not
            // listed.
            Assert.Contains("平板型式1", names);   // 压缩的平板型式保留
        }

        [Fact]
        public void ClearModel_Assembly_RemovesSuppressedComponentsAndTheirFiles_ThenClearsEachComponent()
        {
            var door = SheetMetalPart("门板", 1.5);
            // An empty drawing file with the door's name is deleted along with the door, because
            // the door is suppressed in the assembly.
            File.WriteAllText(Path.ChangeExtension(door.Path, ".SLDDRW"), "");
            var side = SheetMetalPart("侧板", 1.5);
            side.Data.Equations.Add("\"宽度\"=100");
            side.AddFeature("切除-拉伸1", "Cut").SuppressedIn.Add("默认");
            var asm = App.NewAssembly(Path.Combine(Dir, "柜体.SLDASM"));
            ((IComponent2)asm.AddComponent4(door.Path, "", 0, 0, 0)).SetSuppression2((int)swComponentSuppressionState_e.swComponentSuppressed);
            asm.AddComponent4(side.Path, "", 0, 0, 0);
            asm.Save();
            // A part in the same folder that is not in the assembly is expected to survive the
            // file deletion.
            var other = SheetMetalPart("另一柜门板", 1.5);   // 同一文件夹中与本装配体无关的模型

            Clear(asm);

            // Components(false) is expected to list only the side part once the suppressed door is
            // removed.
            Assert.Equal(new[] { side.Path }, asm.Components(false).Select(c => c.GetPathName()));
            Assert.False(File.Exists(door.Path));
            Assert.False(File.Exists(Path.ChangeExtension(door.Path, ".SLDDRW")));
            Assert.True(File.Exists(side.Path));
            Assert.True(File.Exists(other.Path));
            // The side component gets the same part cleanup: its equation and suppressed cut are
            // removed.
            Assert.Empty(side.Data.Equations);
            Assert.Null(side.FindFeature("切除-拉伸1"));
            Assert.Null(asm.GetEditTargetComponent());
        }
    }
}
