/*
 * Writes four small drawings with ACadSharp, merges them with DwgMergeUtils.Merge, and checks that
 * each drawing is moved along X so its left edge lands at the summed widths of the drawings before
 * it. It also checks that styles and layers point at the merged document's tables, and that the
 * saved result's box spans every drawing. The temp folder belongs to one test instance and is
 * removed in Dispose.
 */
using ACadSharp;
using ACadSharp.Entities;
using ACadSharp.IO;
using ACadSharp.Tables;
using CSMath;
using GalroLio.Controls.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace GalroLio.Tests.Controls
{
    public class DwgMergeUtilsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dwgmerge-" + Guid.NewGuid().ToString("N"));

        public DwgMergeUtilsTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        private string Write(string name, params Entity[] entities)
        {
            var doc = new CadDocument();
            doc.Entities.AddRange(entities);
            var file = Path.Combine(_dir, name);
            DwgWriter.Write(file, doc);
            return file;
        }

        [Fact]
        public void Merge_ShiftsEachDrawingByTheWidthsBeforeIt()
        {
            var outline = new Layer { Name = "轮廓" };
            var a = Write("a.dwg",
                new Line { Layer = outline, StartPoint = new XYZ(0, 0, 0), EndPoint = new XYZ(100, 50, 0) },
                new MText { InsertPoint = new XYZ(10, 10, 0), Style = new TextStyle { Name = "仿宋" }, Value = "甲" });
            var b = Write("b.dwg",
                new Line { Layer = outline, StartPoint = new XYZ(0, 0, 0), EndPoint = new XYZ(200, 80, 0) },
                new Circle { Center = new XYZ(50, 40, 0), Radius = 5 },
                new Dimension { Style = new DimensionStyle { Name = "GB" }, InsertionPoint = new XYZ(1, 0, 0), DefinitionPoint = new XYZ(2, 0, 0), TextMiddlePoint = new XYZ(3, 0, 0) },
                new Solid { FirstCorner = new XYZ(0, 0, 0) });
            var c = Write("c.dwg", new Line { StartPoint = new XYZ(0, 0, 0), EndPoint = new XYZ(10, 10, 0) });
            var d = Write("d.dwg", new Line { StartPoint = new XYZ(50, 0, 0), EndPoint = new XYZ(150, 10, 0) },
                new Polyline { Vertices = { new Vertex { Location = new XYZ(60, 0, 0) }, new Vertex { Location = new XYZ(65, 5, 0) } } },
                new TextEntity { InsertPoint = new XYZ(70, 0, 0) }, new Point { Location = new XYZ(80, 0, 0) });

            // The widths are a 100, b 200, c 10 and d 100 (X from 50 to 150). The offsets are 0,
            // 100, 300, and for d 310 − 50 = 260, so d's points at 50, 60, 65, 70 and 80 become
            // 310, 320, 325, 330 and 340.
            var merged = DwgMergeUtils.Merge(new List<string> { a, b, c, d });

            var lines = merged.Entities.OfType<Line>().ToList();
            Assert.Equal(new[] { 0d, 100d, 300d, 310d }, lines.Select(l => l.StartPoint.X));
            Assert.Equal(new[] { 320d, 325d }, merged.Entities.OfType<Polyline>().Single().Vertices.Select(v => v.Location.X));
            Assert.Equal(330d, merged.Entities.OfType<TextEntity>().Single().InsertPoint.X);
            Assert.Equal(340d, merged.Entities.OfType<Point>().Single().Location.X);
            Assert.Equal(300d, lines[1].EndPoint.X);
            // The circle's 50 plus b's offset of 100 gives 150; the dimension's three points shift
            // the same way.
            Assert.Equal(150d, merged.Entities.OfType<Circle>().Single().Center.X);
            var dim = merged.Entities.OfType<Dimension>().Single();
            Assert.Equal(new[] { 101d, 102d, 103d }, new[] { dim.InsertionPoint.X, dim.DefinitionPoint.X, dim.TextMiddlePoint.X });
            // This is the same instance: the dimension refers to the merged document's style
            // entry, not the one written into b.
            Assert.Same(merged.DimensionStyles["GB"], dim.Style);
            Assert.Same(merged.TextStyles["仿宋"], merged.Entities.OfType<MText>().Single().Style);
            // The Solid written into b does not come through the merge.
            Assert.Empty(merged.Entities.OfType<Solid>());
            Assert.Same(merged.Layers["轮廓"], lines[1].Layer);

            // The box's max X is d's line end, 150 + 260 = 410; its max Y of 80 comes from b's
            // line.
            var box = DwgMergeUtils.GetBox(Save(merged));
            Assert.Equal((0d, 410d, 80d), (box.Min.X, box.Max.X, box.Max.Y));
        }

        private string Save(CadDocument doc)
        {
            var file = Path.Combine(_dir, "merged.dwg");
            DwgWriter.Write(file, doc);
            return file;
        }
    }
}
