// Stand-in for the AutoCAD .NET API, Autodesk.AutoCAD.Geometry: points, vectors, scales, extents and the block transform (scale, rotation about Z, move).
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public Vector3d GetAsVector() => new Vector3d { X = X, Y = Y, Z = Z };

        public Point3d TransformBy(Matrix3d transform) => transform.Apply(this);

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);

        public static Point3d operator /(Point3d p, double d) => new Point3d(p.X / d, p.Y / d, p.Z / d);
    }

    public struct Vector3d
    {
        internal double X, Y, Z;
    }

    public struct Scale3d
    {
        public Scale3d(double factor)
        {
            X = Y = Z = factor;
        }

        internal double X, Y, Z;
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Point3d MinPoint { get; }
        public Point3d MaxPoint { get; }
    }

    public struct Matrix3d
    {
        private readonly Scale3d _scale;
        private readonly double _rotation;
        private readonly Point3d _origin;

        internal Matrix3d(Scale3d scale, double rotation, Point3d origin)
        {
            _scale = scale;
            _rotation = rotation;
            _origin = origin;
        }

        internal double Rotation => _rotation;

        /// <summary>
        /// Applies only a per-axis scale, a rotation about Z and a move to the origin, in that
        /// order. AutoCAD's Matrix3d applies a full 4×4 transform instead.
        /// </summary>
        internal Point3d Apply(Point3d p)
        {
            double x = p.X * _scale.X, y = p.Y * _scale.Y, cos = Math.Cos(_rotation), sin = Math.Sin(_rotation);
            return new Point3d(_origin.X + x * cos - y * sin, _origin.Y + x * sin + y * cos, _origin.Z + p.Z * _scale.Z);
        }
    }
}
