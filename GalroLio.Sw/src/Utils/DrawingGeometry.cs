/*
 * Layout helper types for drawing sheets, in meters: a view's outline box, a sheet's properties
 * unpacked from the API array, and page margins. It also holds one static slot for a shared
 * IMathUtility.
 */
using SolidWorks.Interop.sldworks;

namespace GalroLio.Sw.Utils
{
    /// <summary>视图在图纸上的外框，单位m</summary>
    public readonly struct OutLine
    {
        public OutLine(double xMin, double yMin, double xMax, double yMax)
        {
            XMin = xMin;
            YMin = yMin;
            XMax = xMax;
            YMax = yMax;
        }

        public double XMin { get; }
        public double YMin { get; }
        public double XMax { get; }
        public double YMax { get; }
        /// <summary>
        /// Derived from the corners, e.g. XMin 0.01 and XMax 0.21 give a Width of 0.2 m; the value
        /// is negative if the corners are reversed.
        /// </summary>
        public double Width => XMax - XMin;
        public double Height => YMax - YMin;
        /// <summary>
        /// Midpoint of the box, e.g. X 0.01 to 0.21 and Y 0 to 0.1 give (0.11, 0.05).
        /// </summary>
        public (double X, double Y) Center => ((XMin + XMax) / 2, (YMin + YMax) / 2);
    }

    /// <summary>图纸属性（ISheet.GetProperties2）</summary>
    public sealed class SheetProperties
    {
        /// <summary>
        /// The arguments follow the GetProperties2 array order used by GetPropertiesEx; Scale1 and
        /// Scale2 are the two sides of the scale, e.g. 1 and 2 for 1:2.
        /// </summary>
        public SheetProperties(int paperSize, int templateIn, double scale1, double scale2, bool firstAngle, double width, double height)
        {
            PaperSize = paperSize;
            TemplateIn = templateIn;
            Scale1 = scale1;
            Scale2 = scale2;
            FirstAngle = firstAngle;
            Width = width;
            Height = height;
        }

        public int PaperSize { get; }
        public int TemplateIn { get; }
        public double Scale1 { get; }
        public double Scale2 { get; }
        public bool FirstAngle { get; }
        public double Width { get; }
        public double Height { get; }
    }

    /// <summary>图纸页边距，单位m</summary>
    public sealed class Margin
    {
        /// <summary>GB图框：左侧装订边25mm，其余5mm，底部让出标题栏</summary>
        public static Margin Default { get; } = new Margin(0.025, 0.005, 0.005, 0.06);

        public Margin(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }
        /// <summary>
        /// For Default this is 0.025 + 0.005 = 0.03 m horizontally, and VecMargin is 0.005 + 0.06 =
        /// 0.065 m.
        /// </summary>
        public double HorMargin => Left + Right;
        public double VecMargin => Top + Bottom;
    }

    public static class MathUtilityExtension
    {
        /// <summary>
        /// Null until assigned, so it must be set before any code reads it.
        /// </summary>
        public static IMathUtility MathUtility { get; set; }
    }
}
