// Stand-in for CSMath (ACadSharp's maths types): only the point and box DwgMergeUtils uses.
namespace CSMath
{
    public struct XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double this[int index] => index == 0 ? X : index == 1 ? Y : Z;

        public override string ToString() => System.FormattableString.Invariant($"{X},{Y},{Z}");

        public static XYZ Parse(string text)
        {
            var p = text.Split(',');
            return new XYZ(double.Parse(p[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture), double.Parse(p[2], System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public struct BoundingBox
    {
        public BoundingBox(XYZ min, XYZ max)
        {
            Min = min;
            Max = max;
        }

        public XYZ Min { get; }
        public XYZ Max { get; }
    }
}
