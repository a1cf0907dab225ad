/*
 * Runs the window view models against SwTestBase's App, Dir and Settings. Each test builds parts,
 * assemblies or drawings in Dir and then runs the view model's load, command or merge step. It
 * then checks two things: the Finished and ErrorMsg state left on each node or item, and the files
 * and document properties written to disk.
 */
using ACadSharp.IO;
using GalroLio.Sw.ViewModels;
using GalroLio.Sw.Views;
using GalroLio.Tests.Sw;
using SolidWorks.Interop.sldworks;
using System.IO;
using System.Linq;
using Xunit;

namespace GalroLio.Tests.Windows
{
    // 窗口的工作经由视图模型与 SOLIDWORKS stand-in 完成（窗口本身在 Mono 下无法加载）
    [Collection("Sw")]
    public class WindowJobTests : SwTestBase
    {
        /// <summary>
        /// Creates a drawing from DrawingTemplate, places the model's "*前视" view, and saves it to
        /// path; returning path lets callers pass it straight on.
        /// </summary>
        private string Drawing(IModelDoc2 model, string path)
        {
            var drawing = (SwModel)App.NewDocument(DrawingTemplate, 0, 0, 0);
            ((IDrawingDoc)drawing).CreateDrawViewFromModelView3(model.GetPathName(), "*前视", 0.1, 0.1, 0);
            drawing.SaveAs(path);
            return path;
        }

        [Fact]
        public void DrawingUpdater_LoadsTheFolderTreeAndMarksTheSelectedDrawingsUpdated()
        {
            var a = SheetMetalPart("A", 1.5);
            var sub = Directory.CreateDirectory(Path.Combine(Dir, "sub")).FullName;
            // The empty folder is missing from the expected children, so folders with no drawings
            // are not listed.
            Directory.CreateDirectory(Path.Combine(Dir, "empty"));
            var b = App.NewPart(Path.Combine(sub, "B.SLDPRT"));
            b.MakeSheetMetal(0.002, 0.4, 0.2);
            b.Save();
            var c = SheetMetalPart("C", 1);
            Drawing(a, Path.Combine(Dir, "A.SLDDRW"));
            Drawing(b, Path.Combine(sub, "B.SLDDRW"));
            Drawing(c, Path.Combine(Dir, "C.SLDDRW"));
            // Closes everything so the view model has to open each drawing from disk.
            App.CloseAllDocuments(true);
            // C's drawing now points at a part that no longer exists, so updating it must fail.
            File.Delete(c.GetPathName());
            // D is a text file with a drawing extension, so it cannot be opened.
            File.WriteAllText(Path.Combine(Dir, "D.SLDDRW"), "损坏的文件");

            // The injected property should be written into every drawing that gets updated.
            var vm = new DrawingUpdaterViewModel(App, Dir, null) { InjectCusProperties = new() { ["项目名称"] = "一号柜" } };
            vm.Load();

            var root = Assert.Single(vm.Nodes);
            Assert.True(root.IsFolder);
            // Folders come before drawings, and drawings are named without their extension.
            Assert.Equal(new[] { "sub", "A", "C", "D" }, root.Children.Select(n => n.Name));
            var aNode = root.Children[1];
            var bNode = Assert.Single(root.Children[0].Children);
            Assert.Equal(a.GetPathName(), aNode.MainReferenceDocument);

            // Count ends up as the drawing's 数量 property, shown as "3" below.
            aNode.Count = 3;
            bNode.IsSelected = false;
            // With B cleared and the others still selected, the folder's tri-state selection
            // becomes null.
            Assert.Null(root.IsSelected);
            vm.UpdateCommand.Execute(null);

            Assert.Null(aNode.ErrorMsg);
            Assert.True(aNode.Finished);
            var updated = App.Open(aNode.PathName);
            Assert.Equal(("一号柜", "3"), (updated.GetProperty("项目名称"), updated.GetProperty("数量")));
            // B was cleared and so was skipped; C and D were selected but failed, each with a
            // message.
            Assert.False(bNode.Finished);
            Assert.False(root.Children[2].Finished);
            Assert.NotNull(root.Children[2].ErrorMsg);
            Assert.False(root.Children[3].Finished);
            Assert.Equal("无法打开工程图：" + Path.Combine(Dir, "D.SLDDRW"), root.Children[3].ErrorMsg);
        }

        [Fact]
        public void BatchDrawing_ListsTheSheetMetalPartsOnceWithTheirCountsAndDrawsTheSelected()
        {
            var a = SheetMetalPart("A", 1.5);
            var b = SheetMetalPart("B", 2);
            var plain = App.NewPart(Path.Combine(Dir, "C.SLDPRT"));
            plain.Save();
            Drawing(a, Path.Combine(Dir, "A.SLDDRW"));
            var asm = App.NewAssembly(Path.Combine(Dir, "总装.SLDASM"));
            foreach (var part in new IModelDoc2[] { a, b, a, plain })
            {
                asm.AddComponent4(part.GetPathName(), "", 0, 0, 0);
            }

            var vm = new SheetMetalBatchDrawingViewModel(App, null, true);
            vm.Load();

            // A is placed twice, so its count is 2; the plain part C is not sheet metal and is not
            // listed; only A already has a drawing.
            Assert.Equal(new[] { ("A", 2, true), ("B", 1, false) }, vm.Items.Select(i => (i.Name, i.Count, i.IsDrawingExist)));
            // Items that already have a drawing start unselected, so only B gets drawn.
            Assert.Equal(new[] { false, true }, vm.Items.Select(i => i.IsSelected));
            vm.CreateCommand.Execute(null);
            Assert.Null(vm.Items[1].ErrorMsg);
            Assert.True(vm.Items[1].Finished);
            // The new drawing is saved next to the part under the part's name.
            Assert.True(File.Exists(Path.Combine(Dir, "B.SLDDRW")));
            Assert.False(vm.Items[0].Finished);
        }

        [Fact]
        public void SubAssemblyDrawing_ListsEachSubAssemblyWithItsOwnSheetMetalParts()
        {
            var a = SheetMetalPart("A", 1.5);
            var loose = SheetMetalPart("D", 1);
            var box = App.NewAssembly(Path.Combine(Dir, "箱体.SLDASM"));
            box.AddComponent4(a.GetPathName(), "", 0, 0, 0);
            box.Save();
            var top = App.NewAssembly(Path.Combine(Dir, "总装.SLDASM"));
            top.AddComponent4(box.GetPathName(), "", 0, 0, 0);
            top.AddComponent4(loose.GetPathName(), "", 0, 0, 0);
            top.PropsOf("").Add(new PropEntry { Name = "项目名称", Value = "一号柜" });

            var vm = new SheetMetalBatchDrawingViewModel(App, null, false);
            vm.Load();

            // With false, the sub-assembly is listed and then its own sheet metal part A; the
            // loose part D directly under the top assembly is not listed.
            Assert.Equal(new[] { ("箱体", "装配体"), ("A", "钣金件") }, vm.Items.Select(i => (i.Name, i.Category)));

            // 子装配体按 DrawingUpdater 的规则取模板：未标 组合件 的用总装配体模板；第二次创建仍带项目属性
            Settings.AssemblyDrawingTemplateFile = Path.Combine(Dir, "没有的模板.drwdot");
            vm.Items[1].IsSelected = false;
            vm.CreateCommand.Execute(null);
            Assert.Null(vm.Items[0].ErrorMsg);
            Assert.True(File.Exists(Path.Combine(Dir, "箱体.SLDDRW")));
            (vm.Items[0].IsSelected, vm.Items[1].IsSelected) = (false, true);
            vm.CreateCommand.Execute(null);
            var drawing = App.Open(Path.Combine(Dir, "A.SLDDRW"));
            // A's drawing takes 项目名称 from the top assembly, and 数量 is 1 because A appears once in
            // 箱体.
            Assert.Equal(("一号柜", "1"), (drawing.GetProperty("项目名称"), drawing.GetProperty("数量")));

            // Marking the sub-assembly as 组合件 sends it to AssemblyDrawingTemplateFile, which
            // points at a file that does not exist.
            box.PropsOf("").Add(new PropEntry { Name = "零件类别", Value = "组合件" });
            (vm.Items[0].IsSelected, vm.Items[1].IsSelected) = (true, false);
            vm.CreateCommand.Execute(null);
            Assert.StartsWith("没找到工程图模板", vm.Items[0].ErrorMsg);
        }

        [Fact]
        public void SolveName_ReplacesCharactersAFileNameCannotHold()
        {
            // '/', '<' and '>' each become '_', and the folder and extension are added: "柜体/左<1>"
            // becomes 柜体_左_1_.SLDDRW.
            Assert.Equal(Path.Combine(Dir, "柜体_左_1_.SLDDRW"), SheetMetalBatchDrawingViewModel.SolveName(Dir, "柜体/左<1>", ".SLDDRW"));
        }

        [Fact]
        public void UnfoldingDwgMerge_ExportsEachFlatPatternUnderItsFoldItemNameAndMergesThem()
        {
            var a = SheetMetalPart("A", 1.5);
            a.SetMaterialPropertyName("材质库", "Q235");
            a.Save();
            SheetMetalPart("B", 2, 400, 200);
            App.NewPart(Path.Combine(Dir, "C.SLDPRT")).Save();
            App.CloseAllDocuments(true);

            var vm = new UnfoldingDwgMergeViewModel(App, Dir, null);
            var output = Path.Combine(Dir, "展开.dwg");
            vm.Merge(output);

            // Names follow part_material_厚thickness_count件; B has no material, so its material
            // segment is empty, and plain part C gets no file.
            var a1 = Path.Combine(Dir, "A_Q235_厚1.5_1件.dwg");
            var b1 = Path.Combine(Dir, "B__厚2_1件.dwg");
            Assert.True(File.Exists(a1));
            Assert.True(File.Exists(b1));
            // The merged file holds exactly the entities of both exported flat patterns.
            Assert.Equal(DwgReader.Read(a1).Entities.Count + DwgReader.Read(b1).Entities.Count, DwgReader.Read(output).Entities.Count);
            // Every document opened for export has been closed again.
            Assert.Empty(App.Documents);
        }

        [Fact]
        public void DrawingConverter_ExportsEachFileToTheChosenFormatsItsTypeAllows()
        {
            var a = SheetMetalPart("A", 1.5);
            var drawing = Drawing(a, Path.Combine(Dir, "A.SLDDRW"));
            App.CloseAllDocuments(true);

            var vm = new DrawingConverterViewModel(App, null) { Dwg = true, Pdf = true, Stp = true };
            vm.AddFiles(new[] { drawing, a.GetPathName(), Path.Combine(Dir, "说明.txt") });
            vm.ConvertCommand.Execute(null);

            // The .txt file is not added, leaving the drawing and the part.
            Assert.Equal(2, vm.Items.Count);
            // ErrorMsg is used as the failure message, so a failed item shows why it failed.
            Assert.All(vm.Items, i => Assert.True(i.Finished, i.ErrorMsg));
            // The drawing yields DWG and PDF and the part yields STEP only; each format is
            // produced only where the file type allows it.
            Assert.Equal(new[] { "A.DWG", "A.PDF", "A.SLDDRW", "A.SLDPRT", "A.STEP" }, Directory.GetFiles(Dir).Select(Path.GetFileName).OrderBy(p => p));
        }
    }
}
