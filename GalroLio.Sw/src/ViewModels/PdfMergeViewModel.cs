/*
 * Copies the pages of each listed PDF, in list order, into a new PdfSharp document and saves it to
 * the output path.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace GalroLio.Sw.ViewModels
{
    public sealed class PdfMergeViewModel : MergeViewModel
    {
        public PdfMergeViewModel(string dir) : base(dir, ".pdf")
        {
        }

        public override void Merge(string outputPath)
        {
            using var output = new PdfDocument();
            foreach (var item in Items)
            {
                // PdfSharp only lets pages be added to another document from a file opened in
                // Import mode.
                using var input = PdfReader.Open(item.FilePathName, PdfDocumentOpenMode.Import);
                foreach (var page in input.Pages)
                {
                    output.AddPage(page);
                }
            }
            output.Save(outputPath);
        }
    }
}
