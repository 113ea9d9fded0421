// Stand-in of the AutoCAD .NET API: the entities of Autodesk.AutoCAD.DatabaseServices, with their geometry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum TextHorizontalMode { TextLeft = 0, TextCenter = 1, TextRight = 2 }
    public enum TextVerticalMode { TextBase = 0, TextVerticalMid = 2, TextTop = 3 }
    public enum AttachmentPoint { TopLeft = 1 }

    public abstract class Entity : DBObject
    {
        private ObjectId layerId, linetypeId;
        private Color color = Color.FromColorIndex(ColorMethod.ByLayer, 256);

        /// <summary>The DXF name that selection filters match under DxfCode.Start.</summary>
        internal abstract string DxfName { get; }

        private Database Db => db ?? ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

        /// <summary>Layer name; a layer the drawing lacks is refused (eKeyNotFound). Until set, the layer is the current one on append.</summary>
        public string Layer
        {
            get => layerId.IsNull ? "0" : ((SymbolTableRecord)layerId.obj).Name;
            set => layerId = ((SymbolTable)Db.LayerTableId.obj)[value];
        }

        public string Linetype
        {
            get => linetypeId.IsNull ? "ByLayer" : ((SymbolTableRecord)linetypeId.obj).Name;
            set => linetypeId = ((SymbolTable)Db.LinetypeTableId.obj)[value];
        }

        public Color Color { get => color; set => color = value; }
        public int ColorIndex { get => color.ColorIndex; set => color = Color.FromColorIndex(ColorMethod.ByAci, (short)value); }
        public EntityColor EntityColor => color.EntityColor;
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;

        public void SetDatabaseDefaults() { SetDatabaseDefaults(Db); }

        public void SetDatabaseDefaults(Database database)
        {
            layerId = database.Clayer;
            linetypeId = ((SymbolTable)database.LinetypeTableId.obj)["ByLayer"];
            color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
            LineWeight = LineWeight.ByLayer;
        }

        internal void OnAppend(Database database)
        {
            if (layerId.IsNull) layerId = database.Clayer;
        }

        public abstract Extents3d GeometricExtents { get; }

        internal static Extents3d Bounds(IEnumerable<Point3d> pts)
        {
            Extents3d? e = null;
            foreach (Point3d p in pts)
            {
                if (e == null) e = new Extents3d(p, p);
                else { Extents3d x = e.Value; x.AddPoint(p); e = x; }
            }
            if (e == null) throw new AcException(ErrorStatus.InvalidExtents);
            return e.Value;
        }

        /// <summary>Extents of a w x h box whose corner (fx*w, fy*h) sits at the anchor, rotated about it.</summary>
        internal static Extents3d Box(Point3d anchor, double w, double h, double fx, double fy, double rot)
        {
            double c = Math.Cos(rot), s = Math.Sin(rot);
            return Bounds(new[] { 0.0, 1.0 }.SelectMany(i => new[] { 0.0, 1.0 }.Select(j =>
            {
                double x = (i - fx) * w, y = (j - fy) * h;
                return new Point3d(anchor.X + x * c - y * s, anchor.Y + x * s + y * c, anchor.Z);
            })));
        }

        /// <summary>Endpoints and quadrant points of an arc of the given sweep (negative = clockwise) from angle a0.</summary>
        internal static IEnumerable<Point3d> ArcPoints(Point2d c, double r, double a0, double sweep, double z)
        {
            yield return new Point3d(c.X + r * Math.Cos(a0), c.Y + r * Math.Sin(a0), z);
            yield return new Point3d(c.X + r * Math.Cos(a0 + sweep), c.Y + r * Math.Sin(a0 + sweep), z);
            double lo = Math.Min(a0, a0 + sweep), hi = Math.Max(a0, a0 + sweep);
            for (int k = (int)Math.Ceiling(lo / (Math.PI / 2)); k * Math.PI / 2 <= hi; k++)
                yield return new Point3d(c.X + r * Math.Cos(k * Math.PI / 2), c.Y + r * Math.Sin(k * Math.PI / 2), z);
        }
    }

    public class Polyline : Entity
    {
        private struct Vertex { public Point2d P; public double Bulge; }
        private List<Vertex> vertices = new List<Vertex>();

        public Polyline() { }
        public Polyline(int vertices) { }
        internal override string DxfName => "LWPOLYLINE";
        internal override object Copy() { Polyline c = (Polyline)base.Copy(); c.vertices = new List<Vertex>(vertices); return c; }

        public int NumberOfVertices => vertices.Count;
        public bool Closed { get; set; }
        public double Elevation { get; set; }
        public double Thickness { get; set; }
        public bool HasBulges => vertices.Any(v => v.Bulge != 0);

        /// <summary>Widths are not kept (nothing reads them).</summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            vertices.Insert(index, new Vertex { P = pt, Bulge = bulge });
        }

        public Point2d GetPoint2dAt(int index) => vertices[index].P;
        public double GetBulgeAt(int index) => vertices[index].Bulge;
        public void SetBulgeAt(int index, double bulge) { Vertex v = vertices[index]; v.Bulge = bulge; vertices[index] = v; }

        private Point3d At(int i) => new Point3d(vertices[i].P.X, vertices[i].P.Y, Elevation);

        private int Segments => vertices.Count < 2 ? 0 : (Closed ? vertices.Count : vertices.Count - 1);
        private Point2d Next(int i) => vertices[(i + 1) % vertices.Count].P;
        private bool IsArc(int i) => i < Segments && vertices[i].Bulge != 0 && !vertices[i].P.IsEqualTo(Next(i));

        /// <summary>The arc of segment index: its sweep is 4·atan(|bulge|), counterclockwise when the bulge is positive.</summary>
        public CircularArc2d GetArcSegment2dAt(int index)
        {
            if (!IsArc(index)) throw new AcException(ErrorStatus.InvalidInput);
            Point2d p1 = vertices[index].P, p2 = Next(index);
            double b = vertices[index].Bulge, sweep = 4 * Math.Atan(Math.Abs(b));
            Vector2d ch = p2 - p1, left = new Vector2d(-ch.Y, ch.X);
            Point2d c = p1 + ch / 2 + left * ((1 - b * b) / (4 * b));
            return new CircularArc2d(c, ch.Length / (2 * Math.Sin(sweep / 2)), 0, sweep, p1 - c, b < 0);
        }

        /// <summary>Enclosed area: the shoelace of the vertices, plus or minus the circular segment of each arc.</summary>
        public double Area
        {
            get
            {
                if (vertices.Count < 2) return 0;
                double a = 0;
                Point2d o = vertices[0].P; // relative to the first vertex: exact with large (UTM) coordinates
                for (int i = 0; i < vertices.Count; i++)
                {
                    Point2d p = vertices[i].P, q = Next(i);
                    a += ((p.X - o.X) * (q.Y - o.Y) - (q.X - o.X) * (p.Y - o.Y)) / 2;
                    if (IsArc(i))
                    {
                        CircularArc2d arc = GetArcSegment2dAt(i);
                        double t = arc.EndAngle;
                        a += Math.Sign(vertices[i].Bulge) * arc.Radius * arc.Radius * (t - Math.Sin(t)) / 2;
                    }
                }
                return Math.Abs(a);
            }
        }

        public double Length
        {
            get
            {
                double l = 0;
                for (int i = 0; i < Segments; i++)
                {
                    if (IsArc(i)) { CircularArc2d arc = GetArcSegment2dAt(i); l += arc.Radius * arc.EndAngle; }
                    else l += GetPoint2dAt(i).GetDistanceTo(Next(i));
                }
                return l;
            }
        }

        public override Extents3d GeometricExtents
        {
            get
            {
                List<Point3d> pts = Enumerable.Range(0, vertices.Count).Select(At).ToList();
                for (int i = 0; i < Segments; i++)
                    if (IsArc(i))
                    {
                        CircularArc2d arc = GetArcSegment2dAt(i);
                        double a0 = (arc.StartPoint - arc.Center).Angle;
                        pts.AddRange(ArcPoints(arc.Center, arc.Radius, a0, arc.IsClockWise ? -arc.EndAngle : arc.EndAngle, Elevation));
                    }
                Extents3d e = Bounds(pts);
                if (Thickness != 0) e.AddPoint(new Point3d(e.MaxPoint.X, e.MaxPoint.Y, Elevation + Thickness));
                return e;
            }
        }
    }

    /// <summary>An old-style 2D polyline (POLYLINE): its vertices are objects of their own, enumerated by id.</summary>
    public class Polyline2d : Entity, IEnumerable
    {
        private List<ObjectId> vertices = new List<ObjectId>();
        internal override string DxfName => "POLYLINE";
        internal override object Copy() { Polyline2d c = (Polyline2d)base.Copy(); c.vertices = new List<ObjectId>(vertices); return c; }
        public bool Closed { get; set; }

        /// <summary>Adds the vertex to the database, owned by this polyline (which must be in one).</summary>
        public ObjectId AppendVertex(Vertex2d vertexToAppend)
        {
            if (db == null) throw new AcException(ErrorStatus.NotInDatabase);
            ObjectId id = db.Register(vertexToAppend, () => vertices.Remove(vertexToAppend.ObjectId));
            vertices.Add(id);
            return id;
        }

        public IEnumerator GetEnumerator() => vertices.ToList().GetEnumerator();
        public override Extents3d GeometricExtents => Bounds(vertices.Select(v => ((Vertex2d)v.obj).Position));
    }

    public class Vertex2d : Entity
    {
        public Vertex2d(Point3d position, double bulge, double startWidth, double endWidth, double tangent) { Position = position; Bulge = bulge; }
        internal override string DxfName => "VERTEX";
        public Point3d Position { get; set; }
        public double Bulge { get; set; }
        public override Extents3d GeometricExtents => new Extents3d(Position, Position);
    }

    public class Circle : Entity
    {
        internal override string DxfName => "CIRCLE";
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public double Thickness { get; set; }
        public double Circumference => 2 * Math.PI * Radius;
        public double Area => Math.PI * Radius * Radius;
        public Point3d StartPoint => Center + new Vector3d(Radius, 0, 0);
        public override Extents3d GeometricExtents => new Extents3d(Center - new Vector3d(Radius, Radius, 0), Center + new Vector3d(Radius, Radius, Thickness));
    }

    public class Arc : Entity
    {
        private double start, end;
        public Arc(Point3d center, double radius, double startAngle, double endAngle) { Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle; }
        internal override string DxfName => "ARC";
        private static double Norm(double a) { a %= 2 * Math.PI; return a < 0 ? a + 2 * Math.PI : a; }
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get => start; set => start = Norm(value); }
        public double EndAngle { get => end; set => end = Norm(value); }
        public double TotalAngle { get { double t = Norm(end - start); return t == 0 ? 2 * Math.PI : t; } }
        public double Length => Radius * TotalAngle;
        private Point3d At(double a) => new Point3d(Center.X + Radius * Math.Cos(a), Center.Y + Radius * Math.Sin(a), Center.Z);
        public Point3d EndPoint => At(end);
        public override Extents3d GeometricExtents => Bounds(ArcPoints(Center.Convert2d(), Radius, start, TotalAngle, Center.Z));
    }

    public class Line : Entity
    {
        public Line() { }
        public Line(Point3d pointer1, Point3d pointer2) { StartPoint = pointer1; EndPoint = pointer2; }
        internal override string DxfName => "LINE";
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
        public double Length => (EndPoint - StartPoint).Length;
        public override Extents3d GeometricExtents => Bounds(new[] { StartPoint, EndPoint });
    }

    public class DBPoint : Entity
    {
        public DBPoint() { }
        public DBPoint(Point3d position) { Position = position; }
        internal override string DxfName => "POINT";
        public Point3d Position { get; set; }
        public override Extents3d GeometricExtents => new Extents3d(Position, Position);
    }

    public class DBText : Entity
    {
        private Point3d position;
        internal override string DxfName => "TEXT";
        public string TextString { get; set; } = "";
        public double Height { get; set; } = 2.5;
        public double Rotation { get; set; }
        public TextHorizontalMode HorizontalMode { get; set; }
        public TextVerticalMode VerticalMode { get; set; }
        public Point3d AlignmentPoint { get; set; }

        /// <summary>Approximate width: 0.6 of the height per character.</summary>
        private double TextWidth => (TextString ?? "").Length * Height * 0.6;

        /// <summary>The left baseline point; for a justified text it follows from the alignment point.</summary>
        public Point3d Position
        {
            get
            {
                if (HorizontalMode == TextHorizontalMode.TextLeft && VerticalMode == TextVerticalMode.TextBase) return position;
                double x = -(int)HorizontalMode / 2.0 * TextWidth, y = -(VerticalMode == TextVerticalMode.TextTop ? 1 : VerticalMode == TextVerticalMode.TextVerticalMid ? 0.5 : 0) * Height, c = Math.Cos(Rotation), s = Math.Sin(Rotation);
                return new Point3d(AlignmentPoint.X + x * c - y * s, AlignmentPoint.Y + x * s + y * c, AlignmentPoint.Z);
            }
            set => position = value;
        }

        public override Extents3d GeometricExtents => Box(Position, TextWidth, Height, 0, 0, Rotation);
    }

    public class AttributeReference : DBText
    {
        internal override string DxfName => "ATTRIB";
        public string Tag { get; set; } = "";
    }

    public class MText : Entity
    {
        internal override string DxfName => "MTEXT";
        public string Contents { get; set; } = "";
        public Point3d Location { get; set; }
        public double TextHeight { get; set; } = 2.5;
        public double Width { get; set; }
        public double Rotation { get; set; }
        public AttachmentPoint Attachment => AttachmentPoint.TopLeft;

        /// <summary>The contents without formatting codes; \P paragraphs become line breaks.</summary>
        public string Text
        {
            get
            {
                string s = Regex.Replace(Contents ?? "", @"\\[ACcFfHhLlOoQqTtWwKkSs][^;\\{}]*;?", m => m.Value.StartsWith("\\S") ? m.Value.Substring(2).TrimEnd(';').Replace('^', '/').Replace('#', '/') : "");
                s = Regex.Replace(s, @"\\P", "\r\n").Replace("\\~", " ").Replace("{", "").Replace("}", "");
                return s.Replace("\\\\", "\\");
            }
        }

        private string[] Lines => Text.Split(new[] { "\r\n" }, StringSplitOptions.None);
        /// <summary>Height of the lines at AutoCAD's line spacing (5/3 of the text height between baselines).</summary>
        public double ActualHeight => TextHeight * (1 + (Lines.Length - 1) * 5.0 / 3);
        public double ActualWidth { get { double w = Lines.Max(l => l.Length) * TextHeight * 0.6; return Width > 0 ? Math.Min(w, Width) : w; } }

        /// <summary>The box hangs from Location (its top left corner).</summary>
        public override Extents3d GeometricExtents => Box(Location, ActualWidth, ActualHeight, 0, 1, Rotation);
    }

    /// <summary>A block insertion (nothing here makes one; the plug-in reads them).</summary>
    public class BlockReference : Entity
    {
        internal override string DxfName => "INSERT";
        public Point3d Position { get; set; }
        public ObjectId BlockTableRecord { get; set; }
        public List<ObjectId> AttributeCollection { get; } = new List<ObjectId>();
        public override Extents3d GeometricExtents => new Extents3d(Position, Position);
    }
}
