/*
 * Tests the PDF and DWG merge view models against files written into a fresh temporary folder,
 * which the constructor creates and Dispose deletes with everything in it. Each test loads the
 * folder into a view model, reorders the list with its commands, merges to one output file, and
 * reads that file back. The output is checked against the reordered list.
 */
using ACadSharp;
using ACadSharp.Entities;
using ACadSharp.IO;
using CSMath;
using GalroLio.Sw.ViewModels;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace GalroLio.Tests.Windows
{
    public class MergeViewModelTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "galrolio-merge-" + Guid.NewGuid().ToString("N"));

        public MergeViewModelTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        private void WritePdf(string name, params double[] widths)
        {
            using var doc = new PdfDocument();
            foreach (var width in widths)
            {
                // Pages are otherwise identical, so the width marks which source file and page
                // each merged page came from.
                doc.AddPage().Width = XUnit.FromPoint(width);
            }
            doc.Save(Path.Combine(_dir, name));
        }

        private void WriteDwg(string name, double width)
        {
            var doc = new CadDocument();
            // The line runs from the origin to x = width, so the drawing's extent in X equals
            // width.
            doc.Entities.Add(new Line { StartPoint = new XYZ(0, 0, 0), EndPoint = new XYZ(width, 5, 0) });
            DwgWriter.Write(Path.Combine(_dir, name), doc);
        }

        [Fact]
        public void PdfMerge_JoinsTheFolderPdfsInListOrder()
        {
            WritePdf("a.pdf", 200);
            WritePdf("b.PDF", 300, 310);
            File.WriteAllText(Path.Combine(_dir, "note.txt"), "not a pdf");
            var vm = new PdfMergeViewModel(_dir);
            // note.txt is left out while b.PDF is listed, so only PDFs load, whatever the case of
            // the extension.
            Assert.Equal(new[] { "a.pdf", "b.PDF" }, vm.Items.Select(p => p.FileName));

            // Moving b.PDF up gives [b, a], so the merged pages should be 300, 310, then 200.
            vm.MoveUpCommand.Execute(vm.Items[1]);
            var output = Path.Combine(_dir, "merged.pdf");
            vm.Merge(output);

            using var merged = PdfReader.Open(output, PdfDocumentOpenMode.Import);
            // Widths are rounded before comparing.
            Assert.Equal(new[] { 300d, 310d, 200d }, merged.Pages.Cast<PdfPage>().Select(p => Math.Round(p.Width.Point)));
        }

        [Fact]
        public void DwgMerge_PlacesEachDrawingAfterTheOnesBeforeIt()
        {
            WriteDwg("a.dwg", 10);
            WriteDwg("b.dwg", 20);
            var vm = new DwgMergeViewModel(_dir);
            vm.MoveDownCommand.Execute(vm.Items[0]);
            // a.dwg is already listed, and the next assertion expects it not to be added a second
            // time.
            vm.AddFiles(new[] { Path.Combine(_dir, "a.dwg") });
            Assert.Equal(new[] { "b.dwg", "a.dwg" }, vm.Items.Select(p => p.FileName));

            var output = Path.Combine(_dir, "merged.dwg");
            vm.Merge(output);

            var lines = DwgReader.Read(output).Entities.OfType<Line>().ToList();
            // b's line comes first at 0–20; a's line is shifted by b's width 20, so it starts at
            // 20 and ends at 20 + 10 = 30.
            Assert.Equal(new[] { 0d, 20d }, lines.Select(l => l.StartPoint.X));
            Assert.Equal(30d, lines[1].EndPoint.X);
        }
    }
}
