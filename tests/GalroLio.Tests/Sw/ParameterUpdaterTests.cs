/*
 * Tests for SwParameterUpdaterContext, which writes evaluated expression results into a part or
 * into named assembly components. Results are built from model parameters and grouped by component
 * name, one group per call. The context is constructed by reflection with the document and working
 * folder. Its internal methods are called through Call. The cases cover each parameter type,
 * component lookup after a template moves, and inputs that must be skipped without side effects.
 */
using GalroLio.Controls;
using GalroLio.Controls.Models;
using GalroLio.Controls.Utils;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.IO;
using System.Linq;
using Xunit;

namespace GalroLio.Tests.Sw
{
    // 参数化模板生成（UpdateActiveDocParameter）：SwParameterUpdaterContext 把求得的参数写入模型
    [Collection("Sw")]
    public class ParameterUpdaterTests : SwTestBase
    {
        /// <summary>
        /// Wraps a value in an ExpressionResult for a parameter of the given type and name. A null
        /// component means the document itself.
        /// </summary>
        private static ExpressionResult Result(string component, string type, string name, object value)
            => new ExpressionResult(new ExcelModelParameter { ComponentName = component, ParameterType = type, ParameterName = name }) { Value = value };

        /// <summary>
        /// Single() requires every result in a call to share one component name, because
        /// UpdateGroup works on one component at a time.
        /// </summary>
        private static IGrouping<string, ExpressionResult> Group(params ExpressionResult[] results) => results.GroupBy(r => r.ModelParameter.ComponentName).Single();

        /// <summary>
        /// The component names list which files the context may target. The two null arguments are
        /// passed as they are.
        /// </summary>
        private object Context(IModelDoc2 doc, params string[] components) => New("SwParameterUpdaterContext", doc, Dir, components, null, null);

        [Fact]
        public void UpdateGroup_WritesDimensionFeatureGlobalMaterialColourAndProperty()
        {
            var part = App.NewPart(Path.Combine(Dir, "底板.SLDPRT"));
            part.Data.Dims["D1@草图1"] = 100;
            part.AddFeature("凸台-拉伸2", "Extrusion");
            part.Data.Equations.Add("\"宽度\"=100");

            Call(Context(part), "UpdateGroup", Group(
                Result(null, "参数", "D1@草图1", 250.0),
                Result(null, "特征", "凸台-拉伸2", true),
                Result(null, "全局变量", "宽度", 600.0),
                Result(null, "材质", "镀锌板SGCC", "镀锌板SGCC"),
                Result(null, "颜色", "颜色", "RAL9003"),
                Result(null, "属性", "柜体型号", "GGD-1")));

            Assert.Equal(250, part.Data.Dims["D1@草图1"]);
            // A true value for a "特征" parameter suppresses the feature.
            Assert.True(part.FindFeature("凸台-拉伸2").IsSuppressed());
            Assert.Equal(600, part.Data.Globals["宽度"]);
            Assert.Equal("镀锌板SGCC", part.Data.Material);
            // Setting a material also records the material database from
            // MaterialUtils.FileLocation.
            Assert.Equal(MaterialUtils.FileLocation, part.Data.MaterialDb);
            // The colour is stored as RGB fractions in the range 0–1, so each byte is divided by
            // 255. Only the first three entries are compared.
            Assert.Equal(new[] { 0xEC / 255d, 0xEC / 255d, 0xE7 / 255d }, part.Data.Colour.Take(3));
            Assert.Equal("RAL9003", part.GetProperty("颜色"));
            Assert.Equal("GGD-1", part.GetProperty("柜体型号"));

            // 更新中途出错：先移开的无法计算的方程式放回模型
            part.Data.Equations.Add("\"高度\"=\"未定义\"*2");
            // An unknown parameter type throws NotSupportedException. The moved equation must
            // still be back in the model afterwards.
            Assert.Throws<System.NotSupportedException>(() => Call(Context(part), "UpdateGroup", Group(Result(null, "未知类型", "x", 1.0))));
            Assert.Contains("\"高度\"=\"未定义\"*2", part.Data.Equations);
        }

        [Fact]
        public void Components_SuppressionConfigurationAndDimensionGoToTheNamedComponent()
        {
            var door = SheetMetalPart("门板", 1.5);
            var side = SheetMetalPart("侧板", 1.5);
            side.Data.Dims["D1@草图1"] = 80;
            side.Save();
            var asm = App.NewAssembly(Path.Combine(Dir, "柜体.SLDASM"));
            asm.AddComponent4(door.Path, "", 0, 0, 0);
            asm.AddComponent4(side.Path, "", 0, 0, 0);
            asm.Save();
            App.CloseAllDocuments(true);
            // 模板解压到另一个文件夹后打开：组件在装配体所在文件夹中找到
            var copy = Directory.CreateDirectory(Path.Combine(Dir, "新柜体")).FullName;
            // All files are moved into a new folder, so the paths stored in the assembly no longer
            // exist. Components have to be found in the assembly's own folder.
            foreach (var file in Directory.GetFiles(Dir)) File.Move(file, Path.Combine(copy, Path.GetFileName(file)));
            asm = (SwAssemblyModel)App.Open(Path.Combine(copy, "柜体.SLDASM"));
            var sideComp = (IComponent2)asm.Components(true).Last();
            side = (SwPartModel)sideComp.IGetModelDoc();
            // "门板.sldprt" differs in case from the saved "门板.SLDPRT". Components are still
            // expected to resolve.
            var context = Context(asm, "门板.sldprt", "侧板.SLDPRT");

            // A false value on a "零件" parameter suppresses the component.
            Call(context, "UpdateConfigOrSuppressedState", Group(Result("门板.sldprt", "零件", "门板", false)));
            Call(context, "UpdateConfigOrSuppressedState", Group(Result("侧板.SLDPRT", "配置", "配置", "默认SM-FLAT-PATTERN")));
            Call(context, "UpdateGroup", Group(Result("侧板.SLDPRT", "参数", "D1@草图1", 120.0)));

            Assert.Equal((int)swComponentSuppressionState_e.swComponentSuppressed, ((IComponent2)asm.Components(true).First()).GetSuppression());
            Assert.Equal("默认SM-FLAT-PATTERN", sideComp.ReferencedConfiguration);
            Assert.Equal(120, side.Data.Dims["D1@草图1"]);
            Assert.Null(asm.GetEditTargetComponent());
            // "[&D1@草图1@侧板]" names a dimension on a component and returns its current value. An
            // unknown dimension returns null.
            Assert.Equal(120.0, Call(context, "GetValueOfSpecifiedComponent", "[&D1@草图1@侧板]"));
            Assert.Null(Call(context, "GetValueOfSpecifiedComponent", "[&D9@草图1@侧板]"));
        }

        [Fact]
        public void UpdateGroup_SkipsWrongValueTypesEmptyValuesErrorsAndUnknownComponents()
        {
            var part = SheetMetalPart("门板", 1.5);
            part.Data.Dims["D1@草图1"] = 100;
            part.AddFeature("凸台-拉伸2", "Extrusion");
            part.Data.Equations.Add("\"宽度\"=100");
            part.Save();
            var asm = App.NewAssembly(Path.Combine(Dir, "柜体.SLDASM"));
            asm.AddComponent4(part.Path, "", 0, 0, 0);
            var failed = Result("门板.SLDPRT", "参数", "D1@草图1", 300.0);
            // The Exception property is set by reflection, so the failed result behaves like an
            // expression that threw.
            typeof(ExpressionResult).GetProperty("Exception").SetValue(failed, new System.Exception("表达式错误"));

            var context = Context(asm, "门板.SLDPRT");
            // Each result is wrong in its own way: a string for a dimension, a failed expression,
            // "是" for a feature flag and an empty global. None of them may change the part.
            Call(context, "UpdateGroup", Group(Result("门板.SLDPRT", "参数", "D1@草图1", "200"), failed,
                Result("门板.SLDPRT", "特征", "凸台-拉伸2", "是"), Result("门板.SLDPRT", "全局变量", "宽度", "")));
            // A component that is not in the context is ignored without an exception.
            Call(context, "UpdateGroup", Group(Result("不存在.SLDPRT", "参数", "D1@草图1", 400.0)));

            Assert.Equal(100, part.Data.Dims["D1@草图1"]);
            Assert.False(part.FindFeature("凸台-拉伸2").IsSuppressed());
            Assert.Equal("\"宽度\"=100", part.Data.Equations.Single());
            // Skipping results must not leave a component open for editing.
            Assert.Null(asm.GetEditTargetComponent());
        }
    }
}
