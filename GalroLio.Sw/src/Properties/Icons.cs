/*
 * Supplies the Bitmaps that the Commands attributes reference by name. Every property yields a
 * blank 128×128 image, so each command gets an empty icon.
 */
using System.Drawing;

namespace GalroLio.Sw.Properties
{
    /// <summary>命令图标：空白占位图</summary>
    public static class Icons
    {
        /// <summary>
        /// Creates a new Bitmap on each call, so each property read returns a separate transparent
        /// 128×128 image that the caller owns.
        /// </summary>
        private static Bitmap Blank() => new Bitmap(128, 128);

        /// <summary>
        /// These names must exactly match the nameof references in Commands, so renaming one means
        /// changing that attribute too.
        /// </summary>
        public static Bitmap logo128 => Blank();
        public static Bitmap OpenWikiLink => Blank();
        public static Bitmap AlignDimension => Blank();
        public static Bitmap OutlineDimension => Blank();
        public static Bitmap DrawingSheetDimension => Blank();
        public static Bitmap CreateBendMarkLine => Blank();
        public static Bitmap SaveDWG => Blank();
        public static Bitmap SavePDF => Blank();
        public static Bitmap SaveDXF => Blank();
        public static Bitmap SaveJPG => Blank();
        public static Bitmap SaveStp => Blank();
        public static Bitmap SaveEASM => Blank();
        public static Bitmap SaveEPRT => Blank();
        public static Bitmap FoldAsDWG => Blank();
        public static Bitmap BomLocal => Blank();
        public static Bitmap BendTable => Blank();
        public static Bitmap RefreshUnfoldSize => Blank();
        public static Bitmap UpdateDrawing => Blank();
        public static Bitmap BatchConvert => Blank();
        public static Bitmap SheetMetalDrawing => Blank();
        public static Bitmap AssemblyDrawing => Blank();
        public static Bitmap BatchDrawing => Blank();
        public static Bitmap SubAssemblyDrawing => Blank();
        public static Bitmap CloseAll => Blank();
        public static Bitmap DwgMerge => Blank();
        public static Bitmap PdfMerge => Blank();
        public static Bitmap FoldingDwgMerge => Blank();
        public static Bitmap Settings => Blank();
        public static Bitmap CloseAllFolder => Blank();
        public static Bitmap SheetMetalUpdater => Blank();
        public static Bitmap ReportTools => Blank();
    }
}
