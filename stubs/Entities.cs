// Stand-in for ZWCAD's .NET API (ZwSoft.ZwCAD.DatabaseServices entities and ZwSoft.ZwCAD.Colors): the plain geometry
// that the plug-in reads. Polyline offsets and intersections take straight segments (an arc as its chord).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByColor = 194, ByAci = 195 }

    public class Color
    {
        // ACI 1-7 as bits of red (1), green (2) and blue (4); 8 and 9 are the greys 128 and 192. Other indices are not modelled.
        static readonly int[] aciBits = { 0, 1, 3, 2, 6, 4, 5, 7 };
        byte red, green, blue;
        public ColorMethod ColorMethod { get; private set; }
        public short ColorIndex { get; private set; }
        public static Color FromRgb(byte red, byte green, byte blue) { return new Color { ColorMethod = ColorMethod.ByColor, red = red, green = green, blue = blue }; }
        public static Color FromColorIndex(ColorMethod method, short index) { return new Color { ColorMethod = method, ColorIndex = index }; }
        public byte Red { get { return Component(red, 1); } }
        public byte Green { get { return Component(green, 2); } }
        public byte Blue { get { return Component(blue, 4); } }
        byte Component(byte rgb, int bit)
        {
            if (ColorMethod != ColorMethod.ByAci) return rgb;
            if (ColorIndex > 7) return ColorIndex == 8 ? (byte)128 : (byte)192;
            return (aciBits[ColorIndex] & bit) != 0 ? (byte)255 : (byte)0;
        }
    }

    public struct Transparency { public byte Alpha; }
}

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum Intersect { OnBothOperands }
    public enum HatchPatternType { PreDefined }
    public enum HatchLoopTypes { Outermost = 16 }

    public class Entity : DBObject
    {
        public string Layer { get; set; } = "0";
        public ObjectId LayerId
        {
            get { return ((LayerTable)Database.LayerTableId.obj)[Layer]; }
            set { Layer = ((LayerTableRecord)value.obj).Name; }
        }
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        public short ColorIndex { get { return Color.ColorIndex; } }
        public Transparency Transparency { get; set; }
        /// <summary>
        /// This stub leaves the body empty, so the entity keeps layer "0" and colour ByLayer,
        /// whereas ZWCAD sets layer, colour, linetype and the other properties from the drawing's
        /// current settings.
        /// </summary>
        public void SetDatabaseDefaults() { }
        /// <summary>
        /// Only Polyline, Hatch and BlockReference override this here, so a Line, Arc or
        /// AttributeReference throws, unlike ZWCAD, which gives extents for lines, arcs and
        /// attributes.
        /// </summary>
        public virtual Extents3d GeometricExtents { get { throw new InvalidOperationException("eInvalidExtents"); } }

        internal static Extents3d Bounds(IEnumerable<Point3d> points)
        {
            return new Extents3d(new Point3d(points.Min(p => p.X), points.Min(p => p.Y), 0), new Point3d(points.Max(p => p.X), points.Max(p => p.Y), 0));
        }
    }

    public class Polyline : Entity
    {
        List<double[]> vertices = new List<double[]>(); // x, y, bulge, start width, end width
        public bool Closed { get; set; }
        public int NumberOfVertices { get { return vertices.Count; } }
        public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth)
        {
            vertices.Insert(index, new[] { point.X, point.Y, bulge, startWidth, endWidth });
        }
        public Point2d GetPoint2dAt(int index) { return new Point2d(vertices[index][0], vertices[index][1]); }
        public Point3d GetPoint3dAt(int index) { return new Point3d(vertices[index][0], vertices[index][1], 0); }
        public double GetBulgeAt(int index) { return vertices[index][2]; }
        public double GetStartWidthAt(int index) { return vertices[index][3]; }

        // Each segment as start x, y, end x, y, bulge.
        IEnumerable<double[]> Segments()
        {
            int n = vertices.Count, count = Closed ? n : n - 1;
            for (int i = 0; i < count; i++)
                yield return new[] { vertices[i][0], vertices[i][1], vertices[(i + 1) % n][0], vertices[(i + 1) % n][1], vertices[i][2] };
        }

        public double Area
        {
            get
            {
                // For an open polyline this stub leaves out the closing edge, while ZWCAD measures
                // an open polyline's area as if it were closed.
                double area = 0;
                foreach (double[] s in Segments())
                {
                    area += (s[0] * s[3] - s[2] * s[1]) / 2;
                    double sweep = 4 * Math.Atan(s[4]), chord = Math.Sqrt((s[2] - s[0]) * (s[2] - s[0]) + (s[3] - s[1]) * (s[3] - s[1]));
                    if (sweep != 0)
                    {
                        double r = chord / (2 * Math.Sin(sweep / 2));
                        area += r * r / 2 * (sweep - Math.Sin(sweep));
                    }
                }
                return Math.Abs(area);
            }
        }

        public override Extents3d GeometricExtents
        {
            get
            {
                List<Point3d> points = Enumerable.Range(0, vertices.Count).Select(GetPoint3dAt).ToList();
                foreach (double[] s in Segments().Where(s => s[4] != 0))
                {
                    // Arc segment: add the points of its circle at 0, 90, 180 and 270 degrees that lie on the arc.
                    double sweep = 4 * Math.Atan(s[4]), dx = s[2] - s[0], dy = s[3] - s[1], chord = Math.Sqrt(dx * dx + dy * dy);
                    double d = chord / 2 / Math.Tan(sweep / 2), cx = (s[0] + s[2]) / 2 - d * dy / chord, cy = (s[1] + s[3]) / 2 + d * dx / chord;
                    double r = Math.Sqrt((s[0] - cx) * (s[0] - cx) + (s[1] - cy) * (s[1] - cy)), start = Math.Atan2(s[1] - cy, s[0] - cx);
                    for (int k = 0; k < 4; k++)
                    {
                        double a = k * Math.PI / 2, rel = (Math.Sign(sweep) * (a - start) % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
                        if (rel <= Math.Abs(sweep)) points.Add(new Point3d(cx + r * Math.Cos(a), cy + r * Math.Sin(a), 0));
                    }
                }
                return Bounds(points);
            }
        }

        /// <summary>The polyline moved by distance to the right of its direction (left when negative), corners mitred.</summary>
        public DBObjectCollection GetOffsetCurves(double distance)
        {
            int n = vertices.Count;
            Func<int, double[]> normal = i =>
            {
                double dx = vertices[(i + 1) % n][0] - vertices[i][0], dy = vertices[(i + 1) % n][1] - vertices[i][1], l = Math.Sqrt(dx * dx + dy * dy);
                return new[] { dy / l, -dx / l };
            };
            Polyline offset = (Polyline)Clone();
            for (int i = 0; i < n; i++)
            {
                double[] a = i > 0 ? normal(i - 1) : Closed ? normal(n - 1) : normal(0), b = i < n - 1 || Closed ? normal(i) : a;
                double k = distance / (1 + a[0] * b[0] + a[1] * b[1]);
                offset.vertices[i][0] += k * (a[0] + b[0]);
                offset.vertices[i][1] += k * (a[1] + b[1]);
            }
            return new DBObjectCollection { offset };
        }

        /// <summary>Adds the crossings of the two polylines' segments, for each segment of this one in the order of the other's.</summary>
        public void IntersectWith(Entity entity, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            // The other entity must be a Polyline here or the cast throws InvalidCastException,
            // and intersectType and both markers are ignored, while ZWCAD intersects any pair of
            // curves.
            foreach (double[] p in Segments())
                foreach (double[] q in ((Polyline)entity).Segments())
                {
                    double rx = p[2] - p[0], ry = p[3] - p[1], sx = q[2] - q[0], sy = q[3] - q[1], den = rx * sy - ry * sx;
                    if (den == 0) continue;
                    double t = ((q[0] - p[0]) * sy - (q[1] - p[1]) * sx) / den, u = ((q[0] - p[0]) * ry - (q[1] - p[1]) * rx) / den;
                    if (t >= 0 && t <= 1 && u >= 0 && u <= 1) points.Add(new Point3d(p[0] + t * rx, p[1] + t * ry, 0));
                }
        }

        public override object Clone()
        {
            Polyline c = (Polyline)base.Clone();
            c.vertices = vertices.Select(v => (double[])v.Clone()).ToList();
            return c;
        }
    }

    public class Line : Entity
    {
        public Line(Point3d startPoint, Point3d endPoint) { StartPoint = startPoint; EndPoint = endPoint; }
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
    }

    public class Arc : Entity
    {
        public Arc(Point3d center, double radius, double startAngle, double endAngle) { Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle; }
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public Point3d StartPoint { get { return new Point3d(Center.X + Radius * Math.Cos(StartAngle), Center.Y + Radius * Math.Sin(StartAngle), 0); } }
        public Point3d EndPoint { get { return new Point3d(Center.X + Radius * Math.Cos(EndAngle), Center.Y + Radius * Math.Sin(EndAngle), 0); } }
    }

    public class Hatch : Entity
    {
        ObjectIdCollection boundary = new ObjectIdCollection();
        public string PatternName { get; private set; }
        public void SetHatchPattern(HatchPatternType patternType, string patternName) { PatternName = patternName; }
        public void AppendLoop(HatchLoopTypes loopType, ObjectIdCollection ids) { boundary.AddRange(ids); }
        /// <summary>
        /// This stub leaves the body empty and computes no hatch lines, unlike ZWCAD, where this
        /// lays out the pattern inside the boundary loops.
        /// </summary>
        public void EvaluateHatch(bool underEstimateNumberOfLines) { }
        public override Extents3d GeometricExtents
        {
            get { return Bounds(boundary.Select(id => ((Entity)id.obj).GeometricExtents).SelectMany(e => new[] { e.MinPoint, e.MaxPoint })); }
        }
    }

    public class AttributeReference : Entity
    {
        public string Tag { get; set; }
        public string TextString { get; set; }
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public double Rotation { get; set; }
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        internal List<AttributeReference> items = new List<AttributeReference>();
        readonly BlockReference owner;
        internal AttributeCollection(BlockReference owner) { this.owner = owner; }
        public int Count { get { return items.Count; } }
        public ObjectId this[int index] { get { return items[index].ObjectId; } }
        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            items.Add(attribute);
            return owner.Database == null ? attribute.ObjectId : owner.Database.AddDBObject(attribute);
        }
        public IEnumerator<ObjectId> GetEnumerator() { return items.Select(a => a.ObjectId).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class BlockReference : Entity
    {
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
            AttributeCollection = new AttributeCollection(this);
        }
        public Point3d Position { get; set; }
        public double Rotation { get; set; }
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);
        public ObjectId BlockTableRecord { get; }
        public string Name { get { return ((BlockTableRecord)BlockTableRecord.obj).Name; } }
        public AttributeCollection AttributeCollection { get; private set; }

        /// <summary>The corners of the block's entities' extents, scaled, turned and moved as this reference places them.</summary>
        public override Extents3d GeometricExtents
        {
            get
            {
                BlockTableRecord btr = (BlockTableRecord)BlockTableRecord.obj;
                double cos = Math.Cos(Rotation), sin = Math.Sin(Rotation);
                List<Point3d> points = new List<Point3d>();
                foreach (ObjectId id in btr)
                {
                    Extents3d e;
                    try { e = ((Entity)id.obj).GeometricExtents; } catch (InvalidOperationException) { continue; }
                    foreach (double x in new[] { e.MinPoint.X, e.MaxPoint.X })
                        foreach (double y in new[] { e.MinPoint.Y, e.MaxPoint.Y })
                        {
                            double sx = (x - btr.Origin.X) * ScaleFactors.X, sy = (y - btr.Origin.Y) * ScaleFactors.Y;
                            points.Add(new Point3d(Position.X + sx * cos - sy * sin, Position.Y + sx * sin + sy * cos, 0));
                        }
                }
                return Bounds(points);
            }
        }

        public override object Clone()
        {
            BlockReference c = (BlockReference)base.Clone();
            c.AttributeCollection = new AttributeCollection(c);
            c.AttributeCollection.items.AddRange(AttributeCollection.items.Select(a => (AttributeReference)a.Clone()));
            return c;
        }
    }
}
