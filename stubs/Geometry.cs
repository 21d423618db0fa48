// Stand-in for ZWCAD's .NET API (ZwSoft.ZwCAD.Geometry): plain 2D/3D values, rotations about Z only.
using System;
using System.Collections.Generic;

namespace ZwSoft.ZwCAD.Geometry
{
    public struct Point2d
    {
        public double X, Y;
        public Point2d(double x, double y) { X = x; Y = y; }
        public double GetDistanceTo(Point2d p) { return Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y)); }
    }

    public struct Point3d
    {
        public double X, Y, Z;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
    }

    public struct Vector3d
    {
        public double X, Y, Z;
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static readonly Vector3d ZAxis = new Vector3d(0, 0, 1);
        public Vector3d TransformBy(Matrix3d m) { return new Vector3d(X * m.Cos - Y * m.Sin, X * m.Sin + Y * m.Cos, Z); }
        public static bool operator ==(Vector3d a, Vector3d b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3d a, Vector3d b) { return !(a == b); }
        public override bool Equals(object o) { return o is Vector3d && this == (Vector3d)o; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
    }

    /// <summary>A rotation about the Z axis; vectors ignore its centre.</summary>
    public struct Matrix3d
    {
        internal double Cos, Sin;
        /// <summary>
        /// The axis and center arguments are never read, so a call with a non-Z axis still turns
        /// about Z, where ZWCAD would rotate about the axis it is given.
        /// </summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center) { return new Matrix3d { Cos = Math.Cos(angle), Sin = Math.Sin(angle) }; }
    }

    public struct Scale3d
    {
        public double X, Y, Z;
        public Scale3d(double s) { X = Y = Z = s; }
    }

    public struct Extents3d
    {
        public Point3d MinPoint, MaxPoint;
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
    }

    public class Point3dCollection : List<Point3d> { }
}
