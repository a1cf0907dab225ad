/*
 * Tests for the drawing updater, all run on a sheet-metal drawing built fresh by the helper.
 * UpdateDrawing is checked for properties, quantity, unfold size, bend notes, saving and the
 * export callback. CreateBendMarkLine is checked for the sketch and notes it adds to the part.
 * FindReferenceDrawing is checked for how it locates a model's drawing on disk. All three targets
 * are internal and are reached by reflection.
 */
using GalroLio.Controls.ViewModels;
using GalroLio.Sw.DrawingBuilder;
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace GalroLio.Tests.Sw
{
    // UpdateDrawing（DrawingUpdater.UpdateDrawing）与 CreateBendMarkLine（DrawingUpdater.CreateBendMarkLine）
    [Collection("Sw")]
    public class DrawingUpdaterTests : SwTestBase
    {
        /// <summary>
        /// Builds a 600×400 part with one flange in each direction, then creates and closes its
        /// drawing. This leaves two bend lines that differ only in direction.
        /// </summary>
        private (SwPartModel Part, string Drawing) SheetMetalDrawing()
        {
            var part = SheetMetalPart("门板", 1.5, 600, 400);
            part.AddFeature("边线-法兰1", "EdgeFlange", new SwEdgeFlangeData());
            part.AddFeature("边线-法兰2", "EdgeFlange", new SwEdgeFlangeData { Direction = -1 });
            part.Save();
            var path = Path.Combine(Dir, "门板.SLDDRW");
            var builder = new SheetMetalDrawingBuilder(App, part).CreateDrawingByTemplate(DrawingTemplate, path).CreateViews();
            Assert.False(builder.FlangCreateError, builder.ErrorMsg);
            builder.Close();
            return (part, path);
        }

        [Fact]
        public void UpdateDrawing_FromFile_WritesPropertiesAndCountUnfoldSizeShowsBendLinesAndExports()
        {
            var (part, path) = SheetMetalDrawing();
            IModelDoc2 exported = null;

            // The action argument captures whichever document the updater hands to export, so the
            // test can check it is the drawing itself.
            Invoke("Utils.DrawingUpdater", "UpdateDrawing", App, path, null, false, false, new Dictionary<string, string> { ["审核"] = "张三" }, 3, (Action<IModelDoc2>)(d => exported = d), null);

            var drawing = (SwDrawingModel)App.Find(path);
            Assert.Same(drawing, exported);
            Assert.Equal("张三", drawing.GetProperty("审核"));
            Assert.Equal("3", drawing.GetProperty("数量"));
            // The drawing is not dirty after the update, so it was saved.
            Assert.False(drawing.Dirty);
            var flat = drawing.Current.Views.Single(v => v.Orientation == "平板型式");
            Assert.True(flat.ShowSheetMetalBendNotes);
            // Unfold length is 600 − 2 × 1.9 = 596.2, followed by width 400 and thickness 1.5.
            Assert.Equal("596.2×400×1.5", ((SwModel)flat.Ref).GetProperty("展开尺寸"));   // 两处90°折弯按K因子0.5各扣1.9mm
        }

        [Fact]
        public void CreateBendMarkLine_DrawsTwoMarksPerBendLineInThePartAndCopiesTheBendNotes()
        {
            var (_, path) = SheetMetalDrawing();
            var drawing = (SwDrawingModel)App.Open(path);
            var flat = drawing.Current.Views.Single(v => v.Orientation == "平板型式");
            var errors = new List<string>();

            // Errors are collected into the list instead of being thrown, so an empty list means
            // every bend line was processed.
            Invoke("Utils.DrawingUpdater", "CreateBendMarkLine", App, drawing, flat, true, true, errors);

            Assert.Empty(errors);
            var part = (SwModel)flat.Ref;
            var marks = part.FindFeature("折弯标记");
            Assert.Equal("ProfileFeature", marks.Type);
            // Two bend lines with two marks each give four sketch lines.
            Assert.Equal(4, marks.Sketch.Lines.Count);
            // Each mark is 0.015 m (15 mm) long, measured as the straight distance between its end
            // points.
            Assert.All(marks.Sketch.Lines, l => Assert.Equal(0.015, Math.Sqrt(Math.Pow(l.End.X - l.Start.X, 2) + Math.Pow(l.End.Y - l.Start.Y, 2)), 9));
            Assert.All(marks.Sketch.Lines, l => Assert.Equal("折弯标记", l.Layer));
            Assert.Contains("折弯标记", flat.Shown);
            var notes = flat.Notes.Where(n => !n.IsBendLineNote).ToArray();
            // Flange Direction −1 produces the "向下" note. Non-bend-line notes are the copies, and
            // the view's own sheet-metal bend notes are then turned off.
            Assert.Equal(new[] { "向上 90°  R 0.2", "向下 90°  R 0.2" }, notes.Select(n => n.Text));
            Assert.All(notes, n => Assert.Equal("折弯标记", n.Layer));
            Assert.False(flat.ShowSheetMetalBendNotes);
        }

        [Fact]
        public void FindReferenceDrawing_PrefersSameNameThenScansFolder_RejectsUnsavedAndOtherTypes()
        {
            // Creates a drawing with a front view of the model and saves it under the given file
            // name. It returns the saved path.
            string Drawing(SwModel model, string file)
            {
                var d = App.NewDrawing();
                d.CreateDrawViewFromModelView3(model.Path, "*前视", 0.1, 0.1, 0);
                d.SaveAs(Path.Combine(Dir, file));
                return d.Path;
            }
            string Find(string model) => (string)Invoke("Utils.DrawingUpdater", "FindReferenceDrawing", App, model);
            var door = SheetMetalPart("门板", 1.5);
            var side = SheetMetalPart("侧板", 1.5);
            var doorDrawing = Drawing(door, "门板.slddrw");
            Drawing(door, "门板副本.slddrw");
            var sideDrawing = Drawing(side, "侧板图.slddrw");

            // The door has two drawings, "门板" and "门板副本". The one with the same name as the model
            // wins.
            Assert.Equal(doorDrawing, Find(door.Path));
            // The side drawing has a different name, so it is only found by scanning the folder's
            // drawings for one that references the model.
            Assert.Equal(sideDrawing, Find(side.Path));
            // A part with no drawing gives null instead of an exception.
            Assert.Null(Find(SheetMetalPart("顶板", 1.5).Path));
            Assert.Throws<FileNotFoundException>(() => Find(""));
            // An empty path gives FileNotFoundException, and a drawing path instead of a model
            // gives NotSupportedException.
            Assert.Throws<NotSupportedException>(() => Find(doorDrawing));
        }
    }
}
