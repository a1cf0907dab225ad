/*
 * Tests for the drawing builders and export. They check which views a sheet-metal part and an
 * assembly receive, that the chosen scale keeps every view outline on the sheet, and where views
 * sit relative to each other. Each builder is created from a template with CreateDrawingByTemplate
 * and then CreateViews is called on it. The sheet-metal case also checks that the boss-feature
 * wrapper restores suppression when view creation throws. Export is checked for file names, file
 * content and whether existing files are kept.
 */
using GalroLio.Sw.DrawingBuilder;
using SolidWorks.Interop.sldworks;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace GalroLio.Tests.Sw
{
    // SheetMetalDrawing / AssemblyDrawing / SaveXXX：工程图生成器的视图、比例与位置，以及导出
    [Collection("Sw")]
    public class DrawingBuilderTests : SwTestBase
    {
        /// <summary>
        /// The outline is read as [xmin, ymin, xmax, ymax] in sheet units. Every view must lie
        /// between the origin and the sheet's width and height, and the message lists the offending
        /// outline.
        /// </summary>
        private static void AssertInsideSheet(SwSheet sheet)
        {
            foreach (var view in sheet.Views)
            {
                var o = (double[])view.GetOutline();
                Assert.True(o[0] >= 0 && o[1] >= 0 && o[2] <= sheet.Width && o[3] <= sheet.Height, view.Name + " 超出图纸: " + string.Join(",", o));
            }
        }

        [Fact]
        public void SheetMetalDrawingBuilder_CreatesFlatFrontUnfoldedAndIsoViews_ScaledInsideTheSheet()
        {
            var part = SheetMetalPart("门板", 1.5, 800, 600);
            var path = Path.Combine(Dir, "门板.SLDDRW");

            var builder = new SheetMetalDrawingBuilder(App, part).CreateDrawingByTemplate(DrawingTemplate, path);
            var drawing = (SwDrawingModel)App.Find(path);
            // Views are created while the drawing is in sheet-format editing. The test expects
            // them to still land on the sheet itself.
            drawing.EditTemplate();   // 停在编辑图纸格式时，视图仍建在图纸上
            builder.CreateViews();

            Assert.False(builder.FlangCreateError, builder.ErrorMsg);
            var sheet = drawing.Current;
            // Expected order: flat pattern first, then front, bottom and right projections, then
            // the isometric view.
            Assert.Equal(new[] { "平板型式", "*前视", "*下视", "*右视", "*等轴测" }, sheet.Views.Select(v => v.GetOrientationName()));
            Assert.Equal("轴侧", sheet.Views.Last().Name);
            // Scale2 greater than Scale1 means a reducing scale such as 1:2. An 800×600 part has
            // to be reduced to fit an A3 template.
            Assert.True(sheet.Scale2 > sheet.Scale1, $"比例 {sheet.Scale1}:{sheet.Scale2}");
            AssertInsideSheet(sheet);
            // The flat view references the flat-pattern configuration, whose name contains
            // SM-FLAT-PATTERN.
            Assert.Contains("SM-FLAT-PATTERN", sheet.Views[0].ReferencedConfiguration);
            Assert.True(File.Exists(path));

            // A 20×80 part has room to spare in both directions. The scale is limited by the
            // tighter direction, and the outline check below confirms nothing leaves the sheet.
            var small = SheetMetalPart("小垫片", 1, 20, 80);   // 两个方向都有富余时按较紧的方向取比例
            new SheetMetalDrawingBuilder(App, small).CreateDrawingByTemplate(DrawingTemplate, Path.Combine(Dir, "小垫片.SLDDRW")).CreateViews();
            AssertInsideSheet(((SwDrawingModel)App.Find(Path.Combine(Dir, "小垫片.SLDDRW"))).Current);

            // 视图创建失败时，抑制的凸台特征恢复
            part.AddFeature("凸台-拉伸1", "Extrusion");
            // The boss feature's name is registered under a custom property so that
            // BossFeatureOfCreateFlatPatternView can find it.
            part.Extension.get_CustomPropertyManager("").Add3("凸台", 30, "凸台-拉伸1", 1);
            // The delegate throws in place of the real view creation. The exception must propagate
            // unchanged, and the feature must still come out unsuppressed.
            Assert.Throws<System.InvalidOperationException>(() => SheetMetalDrawingBuilder.BossFeatureOfCreateFlatPatternView(part, () => throw new System.InvalidOperationException()));
            Assert.False(part.FindFeature("凸台-拉伸1").IsSuppressed());
        }

        [Fact]
        public void NormalDrawingBuilder_AssemblyGetsSixProjectionsAndTwoIsoViews_WithInjectedProperties()
        {
            var asm = App.NewAssembly(Path.Combine(Dir, "柜体.SLDASM"));
            // Boxes are given in metres as min corner then max corner. The cabinet body sits on
            // top of the base.
            foreach (var (name, box) in new[] { ("底座", new[] { 0, 0, 0, 0.8, 0.1, 0.6 }), ("柜身", new[] { 0, 0.1, 0, 0.8, 2.2, 0.6 }) })
            {
                var part = App.NewPart(Path.Combine(Dir, name + ".SLDPRT"));
                part.Data.Box = box;
                part.Save();
                asm.AddComponent4(part.Path, "", 0, 0, 0);
            }
            asm.Save();
            var path = Path.Combine(Dir, "柜体.SLDDRW");

            var builder = new NormalDrawingBuilder(App, asm).CreateDrawingByTemplate(DrawingTemplate, path);
            // InjectCustomProperties is not public, so it is called by reflection. The trailing 2
            // is expected to become the "数量" property checked below.
            Call(builder, "InjectCustomProperties", new Dictionary<string, string> { ["项目名称"] = "配电柜A" }, 2);
            var drawing = (SwDrawingModel)App.Find(path);
            drawing.EditTemplate();
            builder.CreateViews();

            var sheet = drawing.Current;
            // The isometric orientation is filtered out, so exactly the six standard projections
            // must remain.
            Assert.Equal(new[] { "*上视", "*下视", "*前视", "*右视", "*后视", "*左视" }, sheet.Views.Select(v => v.GetOrientationName()).Where(o => o.StartsWith("*") && o != "*等轴测").OrderBy(o => o));
            Assert.Equal(new[] { "轴侧1", "轴侧2" }, sheet.Views.Select(v => v.Name).Where(n => n.StartsWith("轴侧")).OrderBy(n => n));
            AssertInsideSheet(sheet);
            var front = (double[])sheet.Views.First(v => v.Orientation == "*前视").GetOutline();
            var top = (double[])sheet.Views.First(v => v.Orientation == "*上视").GetOutline();
            // The top view's lower edge must lie above the front view's upper edge.
            Assert.True(top[1] > front[3], "上视图应在前视图之上");
            Assert.Equal("配电柜A", drawing.GetProperty("项目名称"));
            Assert.Equal("2", drawing.GetProperty("数量"));
        }

        [Fact]
        public void Export_WritesRequestedFormatsBesideTheDocument_KeepsExistingWhenNotOverwriting()
        {
            var part = SheetMetalPart("门板", 1.5);
            var stp = Path.Combine(Dir, "门板.STEP");
            // A STEP file placed beside the part beforehand is used to see whether export
            // overwrites it.
            File.WriteAllText(stp, "旧文件");

            // With these flags, export writes DWG, PDF and EPRT next to the part and returns their
            // paths in that order.
            var files = DrawingBuilder.Export(App, part, false, true, true, false, false, true, false, true);

            Assert.Equal(new[] { "门板.DWG", "门板.PDF", "门板.EPRT" }, files.Select(Path.GetFileName));
            Assert.All(files, f => Assert.True(File.Exists(f)));
            // "%PDF" is the header every PDF file starts with, so a real PDF was written.
            Assert.StartsWith("%PDF", File.ReadAllText(files[1]));
            Assert.Equal("旧文件", File.ReadAllText(stp));

            // The second call, with different flags, replaces the STEP file. Whether an existing
            // file is kept therefore depends on the flags passed.
            DrawingBuilder.Export(App, part, true, false, false, false, false, true);
            Assert.NotEqual("旧文件", File.ReadAllText(stp));
        }
    }
}
