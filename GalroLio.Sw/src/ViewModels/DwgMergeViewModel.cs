/*
 * Merges the listed .dwg files, in list order, into one drawing with DwgMergeUtils and writes it
 * with ACadSharp's DwgWriter.
 */
using ACadSharp.IO;
using GalroLio.Controls.Utils;
using System.Linq;

namespace GalroLio.Sw.ViewModels
{
    public sealed class DwgMergeViewModel : MergeViewModel
    {
        public DwgMergeViewModel(string dir) : base(dir, ".dwg")
        {
        }

        public override void Merge(string outputPath)
        {
            var merged = DwgMergeUtils.Merge(Items.Select(p => p.FilePathName).ToList());
            DwgWriter.Write(outputPath, merged);
        }
    }
}
