using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Reflection;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using ICSharpCode.SharpZipLib.Zip;

using BRIVINO.Catastro.Geometria;
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Formulario
{    
    sealed class Utility
    {
        Utility ()
        {
        }

        #region propiedades estaticas

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator in WKT text, stored attributes and
        /// parsing, whatever the Windows regional settings are.
        /// </summary>
        public static NumberFormatInfo NFI = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
        public static DateTimeFormatInfo DTFI = System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat;
            
        /// <summary>
        /// "#,##0.0#" shows one or two decimals: 1234.5 becomes "1,234.5". NumFormato2 always shows
        /// two: "1,234.50".
        /// </summary>
        public static string NumFormato = "#,##0.0#";

        public static string NumFormato2 = "#,##0.00";

        public static string FormatoFecha = "dd/MM/yyyy";


        public static Editor Editor
        {
            get
            {
                return Autodesk.AutoCAD.ApplicationServices.Core.Application.
                    DocumentManager.MdiActiveDocument.Editor;
            }
        }

        public static Document Document
        {
            get
            {
                return Autodesk.AutoCAD.ApplicationServices.
                    Core.Application.DocumentManager.MdiActiveDocument;
            }
        }

        #endregion

        #region metodos estaticos

        /// <summary>
        /// Devuelve los elementos de una enumeracion en una lista
        /// </summary>
        /// <typeparam name="T">Tipo del Enum</typeparam>
        /// <returns>la lista de elementos</returns>
        public static IEnumerable<T> EnumToList<T>()
        {
            Type enumType = typeof(T);

            // Only direct enum types pass this check. Any other T throws before any value is read.
            if (enumType.BaseType != typeof(Enum))
                throw new ArgumentException("T debe ser de tipo System.Enum");

            Array enumValArray = Enum.GetValues(enumType);
            List<T> enumValList = new List<T>(enumValArray.Length);

            // Values are read as int, so an enum with a different underlying type throws
            // InvalidCastException here.
            foreach (int val in enumValArray)
            {
                enumValList.Add((T)Enum.Parse(enumType, val.ToString()));
            }
            return enumValList;
        }

        public static String GetEnumDescription(Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());

            // A value that is not a single named member, such as a combination of flags, has no
            // field, so the result is an empty string.
            if (fi == null) return String.Empty;

            DescriptionAttribute[] attributes =
                (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }


        /// <summary>
        /// Llena un texto con ceros a la izquierda
        /// </summary>
        /// <param name="numero">el numero a llenar con ceros</param>
        /// <param name="length">la longitud de caracteres total</param>
        /// <returns></returns>
        public static string FillCeros(int numero, int length)
        {
            string num_txt = numero.ToString();
            return FillCeros(num_txt, length);
        }


        public static string FillCeros(string txt, int length)
        {
            string num_txt = txt;

            while (num_txt.Length < length) num_txt = "0" + num_txt;

            return num_txt;
        }

        public static string NumberToString(decimal dec, string formato)
        {
            // A null format uses the default invariant text for the number.
            if (formato != null)
            {
                return dec.ToString(formato, NFI);
            }
            else
                return dec.ToString(NFI);
        }

        public static string NumberToString(double num, string formato)
        {
            if (formato != null)
            {
                return num.ToString(formato, NFI);
            }
            else
                return num.ToString(NFI);
        }

        /// <summary>
        /// Convierte una cadena de texto en un numero
        /// </summary>
        /// <param name="strnumber">la cadena de texto</param>
        /// <returns>El numero convertido</returns>
        public static double StringToDouble(string strnumber)
        {
            double num;

            // Only digits and one decimal point are accepted: "-5" or "1,000" fail and give 0.0,
            // which cannot be told apart from a real zero.
            if (
                Double.TryParse(strnumber, NumberStyles.AllowDecimalPoint, NFI, out num)
                )
            {
                return num;
            }

            return 0.0D;
        }

        /// <summary>
        /// Calcula la distancia entre dos puntos
        /// </summary>
        /// <param name="p1">el punto 1</param>
        /// <param name="p2">el punto2</param>
        /// <returns>la distancia entre los puntos</returns>
        public static Double Distance(Point2d p1, Point2d p2)
        {
            // Plain Euclidean distance: (0,0) to (3,4) gives 5.
            return Math.Sqrt(
                    Math.Pow(p2.X - p1.X, 2) +
                    Math.Pow(p2.Y - p1.Y, 2)
                );
        }

        /// <summary>
        /// Calcula el angulo entre dos puntos, medido del Punto1 al Punto2
        /// </summary>
        /// <param name="p1">el primer punto</param>
        /// <param name="p2">el segundo punto</param>
        /// <returns>el angulo entre los dos puntos, medido 
        /// desde el Punto1 al Punto2</returns>
        public static Double Angle(Point2d p1, Point2d p2)
        {
            double cx = p2.X - p1.X;
            double cy = p2.Y - p1.Y;

            Vector2d v = new Vector2d(cx, cy);

            // Vector2d.Angle is measured counterclockwise from +X in the range 0 to 2π, so equal
            // points give 0.
            return v.Angle;
        }


        /// <summary>
        /// Calcula punto en coordenadas polares 
        /// </summary>
        /// <param name="Po">punto de origen</param>
        /// <param name="angulo">angulo en radianes</param>
        /// <param name="distancia">distancia</param>
        /// <returns>el punto en coordenadas polares</returns>
        public static Point2d PolarPoint(Point2d Po, double angulo, double distancia)
        {
            // The angle is in radians from +X, counterclockwise: origin, π/2 and 3 give (0, 3).
            double cx = Po.X + Math.Cos(angulo) * distancia;
            double cy = Po.Y + Math.Sin(angulo) * distancia;

            Point2d p = new Point2d(cx, cy);

            return p;
        }

        /// <summary>
        /// Convierte de grados a radianes
        /// </summary>
        /// <param name="angulo">angulo en grados</param>
        /// <returns>angulo en radianes</returns>
        public static Double ToRadians(double angulo)
        {
            // 180° becomes π.
            return Math.PI * angulo / 180d;
        }

        /// <summary>
        /// Convierte de radianes a grados
        /// </summary>
        /// <param name="angulo">angulo en radianes</param>
        /// <returns>el angulo en grados</returns>
        public static double ToDegrees(double angulo)
        {
            return 180d * angulo / Math.PI;
        }

        public class SegInfo
        {
            public double IncludedAngle;
            public double HeightArc;
            public double ChordLength;
            public double RadiusArc;

            public Point2d Center;

            public double StartAngle;
            public double EndAngle;
        }

        /// <summary>
        /// Calcula la longitud de los segmentos totales de los puntos
        /// </summary>
        /// <param name="pts">los puntos</param>
        /// <returns>la longitud de los segmentos totales</returns>
        public static double LengthSegments(List<Point2d> pts)
        {
            double Length = 0D;

            // With no pair of points there is no segment to add, so the length is 0.
            if (pts.Count < 2) 
                return 0;

            for (int i = 0; i <= pts.Count - 2; i++)
            {
                Length += Distance(pts[i], pts[i + 1]);
            }

            return Length;
        }

        /// <summary>
        /// Calcula el punto medio del total de los segmentos de puntos
        /// </summary>
        /// <param name="pts">los puntos</param>
        /// <param name="angulo">el angulo que forma el segmento al que pertenece el punto medio</param>
        /// <returns>El punto medio del total de los segmentos</returns>
        public static Point2d MidPointSegments(List<Point2d> pts, out double angulo)
        {
            // The angle stays 0 for a single point or a zero-length path.
            angulo = 0D;

            if (pts.Count == 1)
            {
                return pts[0];
            }

            double Length = LengthSegments(pts);

            // When all points coincide, the length is zero, so the first point is returned and the
            // angle stays 0.
            if (Length == 0) return pts[0];

            Length = Length / 2;

            double cLength = 0D;

            for (int i = 0; i <= pts.Count - 2; i++)
            {
                Point2d p1 = pts[i];
                Point2d p2 = pts[i + 1];

                double len = Distance(p1, p2);

                // This finds the segment that crosses half the total length and walks along it by
                // the remaining distance. Example: segments of 4 and 6 give a half length of 5, so
                // the point is 1 unit into the second segment.
                if ((cLength + len) > Length)
                {
                    double ang = Angle(p1, p2);
                    angulo = ang;
                    return PolarPoint(p1, ang, Length - cLength);
                }

                cLength += len;
            }

            // Fallback result when no segment passes half the length.
            return new Point2d(0, 0);
        }

        /// <summary>
        /// Calcula el punto medio entre dos puntos
        /// </summary>
        /// <param name="p1">el primer punto</param>
        /// <param name="p2">el segundo punto</param>
        /// <returns>el punto medio entre los dos puntos</returns>
        public static Point2d MidPoint(Point2d p1, Point2d p2)
        {
            return new Point2d(
                p1.X + (p2.X - p1.X) * 0.5D,
                p1.Y + (p2.Y - p1.Y) * 0.5D
            );
        }

        /// <summary>
        /// Calcula el area formada por los segmentos
        /// </summary>
        /// <param name="pts">segmentos</param>
        /// <returns>el area</returns>
        public static double AreaSegments(List<Point2d> pts)
        {
            // Fewer than three points cannot enclose an area, so the result is 0.
            if (pts.Count < 3) return 0;

            List<Point2d> lpuntos = new List<Point2d>();

            foreach (Point2d p in pts) lpuntos.Add(p);

            Point2d p1 = lpuntos[lpuntos.Count - 1];
            // The ring is closed on a copy, so the caller's list is left unchanged. If the last
            // point already equals the first, no point is added.
            if (p1 != lpuntos[0]) lpuntos.Add(lpuntos[0]);

            double Area = 0D;

            for (int i = 0; i <= lpuntos.Count - 2; i++)
            {
                p1 = lpuntos[i];
                Point2d p2 = lpuntos[i + 1];

                // Trapezoid form of the shoelace sum. The sign follows the orientation: the square
                // (0,0),(1,0),(1,1),(0,1) gives −1, so counterclockwise rings come out negative
                // and clockwise rings positive.
                Area += (p2.X - p1.X) * (p2.Y + p1.Y) / 2D;
            }

            return Area;
        }

        /// <summary>
        /// Calcula las coordenadas del centroide del Poligono definido por los segmentos
        /// </summary>
        /// <param name="pts">segmentos</param>
        /// <returns>las coordenadas del centroide</returns>
        public static Point2d CentroidSegments(List<Point2d> pts)
        {
            // The signed area from AreaSegments is the divisor below. When it is zero, the code
            // returns early so it never divides by zero.
            double Area = AreaSegments(pts);

            if (Area == 0)
            {
                // For a degenerate polygon the first point stands in for the centroid, and an
                // empty list gives the origin.
                if (pts.Count > 0)
                    return pts[0];
                else
                    return new Point2d(0, 0);
            }

            int i = 0;
            double Cx = 0D;
            double Cy = 0D;

            // Only consecutive pairs in the list as given are summed, so the list is expected to
            // repeat the first point at the end.
            for (i = 0; i <= pts.Count - 2; i++)
            {
                Point2d p1 = pts[i];
                Point2d p2 = pts[i + 1];

                Cx += (p1.Y - p2.Y) * (Math.Pow(p1.X, 2) + p1.X * p2.X + Math.Pow(p2.X, 2)) / (6 * Area);
                Cy += (p2.X - p1.X) * (Math.Pow(p1.Y, 2) + p1.Y * p2.Y + Math.Pow(p2.Y, 2)) / (6 * Area);
            }

            return new Point2d(Cx, Cy);
        }

        /// <summary>
        /// Crea una poliliena a partir de una lista de puntos 2d
        /// </summary>
        /// <param name="pts">la lista de puntos 2d</param>
        /// <returns>la poliliena</returns>
        public static Polyline MakePolyline(List<Point2d> pts)
        {
            return MakePolyline(pts, false);
        }

        /// <summary>
        /// Crea una poliliena a partir de una lista de puntos 2d
        /// </summary>
        /// <param name="pts">la lista de puntos 2d</param>
        /// <param name="closed">si la poliliena estaria cerrada o no</param>
        /// <returns>la poliliena</returns>
        public static Polyline MakePolyline(List<Point2d> pts, bool closed)
        {
            // The vertex count sets the initial capacity. Widths are zero and every segment is
            // straight.
            Polyline p = new Polyline(pts.Count);
            p.SetDatabaseDefaults();

            for (int i = 0; i < pts.Count; i++)
            {
                p.AddVertexAt(i, pts[i], 0, 0, 0);
            }

            p.Layer = "0";
            // Colour index 256 means ByLayer, so the polyline takes the colour of layer "0".
            p.ColorIndex = 256;
            p.Closed = closed;

            return p;
        }

        /// <summary>
        /// Construye un segmento a partir de dos puntos y un bulge
        /// </summary>
        /// <param name="p1">punto 1</param>
        /// <param name="p2">punto 2</param>
        /// <param name="bulge">buldge</param>
        /// <returns>el segmento</returns>
        public static Utility.SegInfo SegInfoFromPoints(Point2d p1, Point2d p2, double bulge)
        {
            SegInfo seg = new SegInfo();

            // Bulge is the tangent of a quarter of the included angle, so the angle is
            // 4·atan(|bulge|). Bulge 1 gives 4·π/4 = π, a half circle. The height (sagitta) is
            // half the chord times |bulge|: chord 10 with bulge 1 gives height 5.
            double angleArc = Math.Atan(Math.Abs(bulge)) * 4;
            double chordlength = Distance(p1, p2);
            double heightArc = chordlength / 2 * Math.Abs(bulge);

            seg.IncludedAngle = angleArc;
            seg.HeightArc = heightArc;
            seg.ChordLength = chordlength;

            // A bulge of zero or within 1e-8 of zero is treated as straight. RadiusArc, Center and
            // the start and end angles then keep their default zero values, so callers must not
            // use them.
            if (bulge != 0 && Math.Abs(bulge) > 0.00000001)
            {
                //Calculo de parametros del arco
                double half = chordlength / 2;
                // Radius from half chord h and sagitta s is (h² + s²) / (2s). For chord 10 and
                // sagitta 5 that is (25 + 25) / 10 = 5, so the arc is a half circle of radius 5.
                double radiusArc = (Math.Pow(half, 2) + Math.Pow(heightArc, 2)) / (heightArc * 2);
                double hypotenuse = half / Math.Sin(angleArc / 2);

                seg.RadiusArc = radiusArc;

                // The line from p1 to the center makes (π − θ)/2 with the chord, θ being the
                // included angle. A positive bulge puts the center to the left of p1→p2 and a
                // negative bulge to the right.
                double ang = (Math.PI - angleArc) / 2d;
                double angleArcCenter =  (bulge >= 0) ? Angle(p1, p2) + ang : Angle(p1, p2) - ang;

                Point2d center = PolarPoint(p1, angleArcCenter, radiusArc);
                seg.Center = center;
                seg.StartAngle = Angle(center, p1);
                seg.EndAngle = Angle(center, p2);
            }

            return seg;
        }

        /// <summary>
        /// Transforma un segmento (porpuntos inicial y final + bulge) en una serie de puntos
        /// </summary>
        /// <param name="p1">punto inicio del segmento</param>
        /// <param name="p2">punto final del segmento</param>
        /// <param name="bulge">bulge del segmento</param>
        /// <param name="stepAngle">interval angulo en grados</param>
        /// <returns>la serie de puntos</returns>
        public static List<Point2d> ToSegments(Point2d p1, Point2d p2, double bulge, double stepAngle)
        {
            List<Point2d> pts = new List<Point2d>();

            SegInfo seg = SegInfoFromPoints(p1, p2, bulge);

            // The number of pieces is the included angle divided by the step, rounded. A 90° arc
            // with a 2° step gives 45 pieces. An arc smaller than half a step rounds to zero
            // pieces and adds no points.
            double segments = Math.Round(seg.IncludedAngle / ToRadians(stepAngle));

            double AngleSteps = seg.IncludedAngle / segments;

            double ccenter1 = Utility.Angle(seg.Center, p1);

            // Points go from the arc start in the direction given by the bulge sign. The end point
            // p2 is never added, so the caller adds the next vertex.
            for (int i = 0; i < segments; i++)
            {
                pts.Add(PolarPoint(seg.Center, (bulge > 0) ? ccenter1 + (i * AngleSteps) : ccenter1 - (i * AngleSteps), seg.RadiusArc));
            }

            return pts;
        }

        /// <summary>
        /// Transforma un arco en una serie de segmentos
        /// </summary>
        /// <param name="ca">arco</param>
        /// <param name="stepAngle">intervalo angular en grados</param>
        /// <returns>la serie de puntos que forman los segmentos</returns>
        public static List<Point2d> ToSegments(CircularArc2d ca, double stepAngle)
        {
            List<Point2d> pts = new List<Point2d>();

            // The count comes from the end angle minus the start angle, rounded to whole steps.
            // The spacing then divides that span evenly, so the last step can differ slightly from
            // stepAngle.
            double segments = Math.Round((ca.EndAngle - ca.StartAngle) / ToRadians(stepAngle));

            double AngleSteps = (ca.EndAngle - ca.StartAngle) / segments;
            double ccenter1 = Utility.Angle(ca.Center, ca.StartPoint);

            for (int i = 0; i < segments; i++)
            {
                // Clockwise arcs step backwards from the angle of the start point. The end point
                // of the arc is not added, because the next polyline vertex follows.
                pts.Add(PolarPoint(ca.Center, ca.IsClockWise ? ccenter1 - (i * AngleSteps) : ccenter1 + (i * AngleSteps), ca.Radius));
            }

            // A span of less than half a step rounds to zero pieces. Adding the start point keeps
            // at least one point for that vertex, so the vertex is not lost.
            if(pts.Count == 0) pts.Add(PolarPoint(ca.Center, ccenter1, ca.Radius));

            return pts;
        }

        /// <summary>
        /// Transforma un arco de circulo en una serie de segmentos
        /// </summary>
        /// <param name="arco">arco</param>
        /// <param name="stepAngle">intervalo angular</param>
        /// <returns>la serie de puntos en forma de segmentos</returns>
        public static List<Point2d> ToSegments(Arc arco, double stepAngle)
        {
            List<Point2d> pts = new List<Point2d>();

            // TotalAngle divided by the step, rounded. A 180° arc at 2° gives 90 pieces, and the
            // end point is appended after the loop.
            double segments = Math.Round(arco.TotalAngle / ToRadians(stepAngle));

            double AngleSteps = arco.TotalAngle / segments;
            double startangle = arco.StartAngle;
            Point2d center = new Point2d(arco.Center.X, arco.Center.Y);

            for (int i = 0; i < segments; i++)
            {
                pts.Add(PolarPoint(center, arco.EndAngle < 0 ? startangle - (i * AngleSteps) : startangle + (i * AngleSteps), arco.Radius));
            }

            // The exact end point closes the run, because the loop only reaches the last step
            // short of the end.
            pts.Add(new Point2d(arco.EndPoint.X, arco.EndPoint.Y));

            return pts;
        }

        /// <summary>
        /// Transforma un circulo en una serie de segmentos
        /// </summary>
        /// <param name="circulo">el circulo</param>
        /// <param name="stepAngle">intervalo angular</param>
        /// <returns>la serie de puntos en forma de segmentos</returns>
        public static List<Point2d> ToSegments(Circle circulo, double stepAngle)
        {
            List<Point2d> pts = new List<Point2d>();

            // A full turn at 2° gives 180 pieces, each 2π/180 apart, starting at the angle of
            // StartPoint.
            double segments = Math.Round(360D / stepAngle);

            double AngleSteps = (2 * Math.PI) / segments;

            double startangle = Utility.Angle(new Point2d(circulo.Center.X, circulo.Center.Y), new Point2d(circulo.StartPoint.X, circulo.StartPoint.Y));

            Point2d center = new Point2d(circulo.Center.X, circulo.Center.Y);

            for (int i = 0; i < segments; i++)
            {
                pts.Add(PolarPoint(center, startangle + (i * AngleSteps), circulo.Radius));
            }

            // Repeating the start point closes the ring, so the list can be used directly as a WKT
            // polygon ring.
            pts.Add(new Point2d(circulo.StartPoint.X, circulo.StartPoint.Y));

            return pts;
        }

        /// <summary>
        /// Transforma una poliliena en una serie de segmentos
        /// </summary>
        /// <param name="poly">la poliliena</param>
        /// <param name="stepAngle">intervalo angular</param>
        /// <returns>la serie de puntos en forma de segmentos</returns>
        public static List<Point2d> ToSegments(Polyline poly, double stepAngle)
        {
            List<Point2d> pts = new List<Point2d>();

            int nv = poly.NumberOfVertices;

            for (int i = 0; i < nv; i++)
            {
                Point2d p1 = poly.GetPoint2dAt(i);

                if (poly.HasBulges)
                {
                    double bulge = poly.GetBulgeAt(i);
                    // On an open polyline the last vertex has no following segment, so its bulge
                    // is ignored.
                    if (i == nv - 1 && poly.Closed == false) bulge = 0;

                    if (bulge != 0)
                    {
                        // For a bulged vertex only the arc points are added. The arc result
                        // already starts at this vertex, so p1 is not added twice.
                        CircularArc2d ca = poly.GetArcSegment2dAt(i);

                        List<Point2d> lpts = ToSegments(ca, stepAngle);
                        foreach (Point2d p in lpts)
                        {
                            pts.Add(p);
                        }
                    }
                    else
                    {
                        pts.Add(p1);
                    }
                }
                else
                {
                    pts.Add(p1);
                }

            }

            // A closed polyline gets its first vertex repeated at the end, so the first and last
            // points of the ring match.
            if (poly.Closed)
            {
                Point2d p = poly.GetPoint2dAt(0);
                pts.Add(p);
            }

            return pts;
        }

        /// <summary>
        /// Transforma una linea entre dos puntos en una serie de segmentos
        /// </summary>
        /// <param name="lin">la linea</param>
        /// <returns>la serie de puntos</returns>
        public static List<Point2d> ToSegments(Line lin)
        {
            List<Point2d> pts = new List<Point2d>();

            Point3d p1 = lin.StartPoint;
            pts.Add(new Point2d(p1.X, p1.Y));

            Point3d p2 = lin.EndPoint;
            pts.Add(new Point2d(p2.X, p2.Y));

            return pts;
        }

        /// <summary>
        /// Transforma una entidad de tipo poliliena, arco, circulo y linea en una serie de segmentos
        /// (polylinas: segmentos circulales y arcos de circulos son convertidos en segmentos rectos
        /// circulos, arcos: son convertidos enn segmentos rectos
        /// linea: es convertida en segmentos rectos
        /// </summary>
        /// <param name="ent">entidad</param>
        /// <param name="stepAngle">intervalo angular</param>
        /// <returns>la serie de puntos</returns>
        public static List<Point2d> ToSegments(Entity ent, double stepAngle)
        {
            if (ent is Polyline)
            {
                Polyline poly = ent as Polyline;
                return Utility.ToSegments(poly, stepAngle);
            }
            else if (ent is Arc)
            {
                Arc arco = ent as Arc;
                return Utility.ToSegments(arco, stepAngle);
            }
            else if (ent is Line)
            {
                Line lin = ent as Line;
                return Utility.ToSegments(lin);
            }
            else if (ent is Circle)
            {
                Circle circle = ent as Circle;
                return Utility.ToSegments(circle, stepAngle);
            }

            return null;
        }

        /// <summary>
        /// Construye un texto con las coordenadas de la entidad en formato WKT(poligono)
        /// </summary>
        /// <param name="ent">la entidad</param>
        /// <returns>el texto</returns>
        public static string GetWKTPolygon(Entity ent)
        {
            NumberFormatInfo NFI = Utility.NFI;

            string strpol = "POLYGON(({0}))";

            if (ent is Polyline)
            {
                Polyline p = ent as Polyline;

                // An open polyline cannot form a polygon ring, so the result is null.
                if (p.Closed == false) return null;

                StringBuilder sb = new StringBuilder();

                // Arcs are split into 2° pieces. ToSegments repeats the first vertex for a closed
                // polyline, so the ring is closed as WKT requires.
                List<Point2d> lpts = Utility.ToSegments(p, 2D);

                foreach(Point2d pts in lpts)
                {
                    // WKT separates X and Y with a space and points with commas. The trailing
                    // comma is trimmed below.
                    sb.Append(pts.X.ToString(NFI) + " " + pts.Y.ToString(NFI) + ",");
                }

                string strw = strpol.Replace("{0}", sb.ToString().TrimEnd(",".ToCharArray()));

                return strw;
            }
            else if (ent is Circle)
            {
                Circle c = ent as Circle;

                List<Point2d> lpts = Utility.ToSegments(c, 2D);

                StringBuilder sb = new StringBuilder();

                foreach (Point2d pts in lpts)
                {
                    sb.Append(pts.X.ToString(NFI) + " " + pts.Y.ToString(NFI) + ",");
                }

                string strw = strpol.Replace("{0}", sb.ToString().TrimEnd(",".ToCharArray()));

                return strw;
            }

            return null;
        }

        /// <summary>
        /// Construye un texto con las coordenadas de la entidad en formato WKT(linea)
        /// </summary>
        /// <param name="ent">la entidad</param>
        /// <returns>el texto</returns>
        public static string GetWKTLineString(Entity ent)
        {
            NumberFormatInfo NFI = Utility.NFI;

            string strlin = "LINESTRING({0})";
            StringBuilder sb = new StringBuilder();

            if (ent is Polyline)
            {
                Polyline p = ent as Polyline;

                // An open polyline keeps its arcs split at 2°. A closed one passed here would also
                // repeat its first point.
                List<Point2d> lpts = Utility.ToSegments(p, 2D);

                foreach (Point2d pts in lpts)
                {
                    sb.Append(pts.X.ToString(NFI) + " " + pts.Y.ToString(NFI) + ",");
                }

                string strw = strlin.Replace("{0}", sb.ToString().TrimEnd(",".ToCharArray()));

                return strw;
            }
            else if (ent is Arc)
            {
                Arc arc = ent as Arc;

                List<Point2d> lpts = Utility.ToSegments(arc, 2D);

                foreach (Point2d pts in lpts)
                {
                    sb.Append(pts.X.ToString(NFI) + " " + pts.Y.ToString(NFI) + ",");
                }

                string strw = strlin.Replace("{0}", sb.ToString().TrimEnd(",".ToCharArray()));

                return strw;
            }
            else if (ent is Line)
            {
                Line line = ent as Line;

                // A line needs only its two end points, so it is written directly without
                // splitting.
                sb.Append(line.StartPoint.X.ToString(NFI) + " " + line.StartPoint.Y.ToString(NFI));
                sb.Append(",");
                sb.Append(line.EndPoint.X.ToString(NFI) + " " + line.EndPoint.Y.ToString(NFI));

                string strw = strlin.Replace("{0}", sb.ToString().TrimEnd(",".ToCharArray()));

                return strw;
            }
            else if (ent is Circle)
            {
                Circle c = ent as Circle;

                List<Point2d> lpts = Utility.ToSegments(c, 2D);

                foreach (Point2d pts in lpts)
                {
                    sb.Append(pts.X.ToString(NFI) + " " + pts.Y.ToString(NFI) + ",");
                }

                string strw = strlin.Replace("{0}", sb.ToString().TrimEnd(",".ToCharArray()));

                return strw;
            }

            return null;
        }

        /// <summary>
        /// Construye un texto con las coordenadas de la entidad en formato WKT
        /// </summary>
        /// <param name="ent">la entidad</param>
        /// <returns>el texto</returns>
        public static string GetWKTString(Entity ent)
        {
            if (ent is Polyline)
            {
                Polyline p = ent as Polyline;

                // Closed polylines and circles become POLYGON, open shapes become LINESTRING, and
                // points become POINT. Other entity types give null.
                if (p.Closed)
                {
                    return Utility.GetWKTPolygon(ent);
                }
                else
                {
                    return Utility.GetWKTLineString(ent);
                }
            }
            else if (ent is Circle)
            {
                return Utility.GetWKTPolygon(ent);
            }
            else if (ent is Arc)
            {
                return Utility.GetWKTLineString(ent);
            }
            else if (ent is Line)
            {
                return Utility.GetWKTLineString(ent);
            }
            else if (ent is DBPoint)
            {
                DBPoint p = ent as DBPoint;
                return string.Concat("POINT(",p.Position.X.ToString(Utility.NFI)," ", p.Position.Y.ToString(Utility.NFI),")");
            }

            return null;
        }

        /// <summary>
        /// Guarda los parametros del color de la entidad en el diccionario
        /// </summary>
        /// <param name="ent">entidad</param>
        /// <param name="entidad">entidad donde se guardan los parametros</param>
        public static void SaveColorEntity(Entity ent, Entidad entidad)
        {
            int ColorIndex = ent.ColorIndex;
            Autodesk.AutoCAD.Colors.Color c = ent.Color;
            EntityColor c2 = ent.EntityColor;

            // The true colour and the entity colour are both stored as "R,G,B" text next to the
            // ACI index.
            string strcolor = string.Format("{0},{1},{2}",
                    c.ColorValue.R,
                    c.ColorValue.G,
                    c.ColorValue.B
                );

            string strentitycolor = string.Format("{0},{1},{2}",
                c2.Red,
                c2.Green,
                c2.Blue
                );

            entidad.SetAttribute(
                    "ColorIndex",
                    ColorIndex.ToString(NFI)
                );

            entidad.SetAttribute(
                   "RgbColor",
                   strcolor
               );

            entidad.SetAttribute(
                   "EntityColor",
                    strentitycolor
               );
        }

        /// <summary>
        /// Guarda el grosor de linea en el diccionario
        /// </summary>
        /// <param name="ent"></param>
        /// <param name="entidad"></param>
        public static void SaveLineWeight(Entity ent, Entidad entidad)
        {
            // LineWeight values of zero or below are the special ByLayer, ByBlock and default
            // settings, so only real weights are stored.
            int linew = (int)ent.LineWeight;

            if (linew > 0)
            {
                entidad.SetAttribute(
                    "LineWeight",
                    linew.ToString(NFI)
                );
            }
        }

        /// <summary>
        /// Guarda parametros como el identificador de la entidad, la capa,
        /// el tipo de linea y el grosor de linea
        /// </summary>
        /// <param name="ent">la entidad</param>
        /// <param name="entidad">la entidad donde se guardan los parametros</param>
        public static void SaveCommonAtts(Entity ent, Entidad entidad)
        {
            // The handle is stored as text so the generic entity can be matched back to the
            // drawing object.
            entidad.SetAttribute(
                "Handle",
                ent.Handle.ToString()
            );

            entidad.SetAttribute(
                "LayerName",
                ent.Layer
            );

            entidad.SetAttribute(
                "LineType",
                ent.Linetype
            );

            entidad.SetAttribute(
                "LineWeight",
                ((int)ent.LineWeight).ToString(NFI)
            );
        }

        /// <summary>
        /// Convierte una entidad en una entidad generica de tipo Entidad
        /// </summary>
        /// <param name="ent">la entidad</param>
        /// <returns>la entidad convertida</returns>
        public static Entidad EntidadFromEntity(Entity ent)
        {
            if (ent is Polyline)
            {
                Polyline poly = ent as Polyline;

                PoliLinea el = new PoliLinea();

                el.SetAttribute(
                    "Handle",
                    poly.Handle.ToString()
                );
                el.SetAttribute(
                    "LayerName",
                    poly.Layer
                );
                el.SetAttribute(
                    "LineType",
                    poly.Linetype
                );
                el.SetAttribute(
                    "Superficie",
                    poly.Area.ToString(NFI)
                );
                el.SetAttribute(
                    "Longitud",
                    poly.Length.ToString(NFI)
                );
                // Elevation and Thickness are kept as attributes because PoliLinea carries only X
                // and Y per vertex.
                el.SetAttribute(
                    "Elevation",
                    poly.Elevation.ToString(NFI)
                );
                el.SetAttribute(
                    "Thickness",
                    poly.Thickness.ToString(NFI)
                );

                int nv = poly.NumberOfVertices;

                for (int i = 0; i < nv; i++)
                {
                    Point2d p1 = poly.GetPoint2dAt(i);

                    // The bulge is stored only when the polyline has arcs; otherwise each Vertice
                    // is created without one.
                    if (poly.HasBulges)
                    {
                        double bulge = poly.GetBulgeAt(i);
                        el.Vertices.Add(new Vertice(p1.X, p1.Y, bulge));
                    }
                    else
                    {
                        el.Vertices.Add(new Vertice(p1.X, p1.Y));
                    }
                }

                el.Closed = poly.Closed;

                return (Entidad)el;
            }
            else if (ent is Circle)
            {
                Circle c = ent as Circle;

                // The generic circle is 2D. The Z of the center is kept only in the "CenterZ"
                // attribute that GetElevacionYAltura reads.
                Punto ctr = new Punto(c.Center.X,c.Center.Y);
                Circulo esfera = new Circulo(ctr, c.Radius);
                esfera.SetAttribute(
                    "Handle",
                    c.Handle.Value.ToString()
                );
                esfera.SetAttribute(
                    "LayerName", 
                    c.Layer
                );
                esfera.SetAttribute(
                    "LineType",
                    c.Linetype
                );
                esfera.SetAttribute(
                    "Longitud",
                    c.Circumference.ToString(NFI)
                );
                esfera.SetAttribute(
                     "Superficie",
                     c.Area.ToString(NFI)
                );
                esfera.SetAttribute(
                     "CenterZ",
                     c.Center.Z.ToString(NFI)
                    );
                    esfera.SetAttribute(
                    "Thickness",
                    c.Thickness.ToString(NFI)
                );

                return esfera;
            }
            else if (ent is Line)
            {
                Line line = ent as Line;

                Linea el = new Linea();
                el.PuntoInicio = new Punto(line.StartPoint.X, line.StartPoint.Y);
                el.PuntoFinal = new Punto(line.EndPoint.X, line.EndPoint.Y);

                 el.SetAttribute(
                    "Handle",
                    line.Handle.Value.ToString()
                );
                el.SetAttribute(
                    "LayerName",
                    line.Layer
                );
                el.SetAttribute(
                    "LineType",
                    line.Linetype
                );
                 el.SetAttribute(
                    "Longitud",
                    line.Length.ToString(NFI)
                 );

                return el;
            }
            else if (ent is Arc)
            {
                Arc arc = ent as Arc;

                // Start and end angles are passed as stored in the drawing, in radians.
                Arco arco = new Arco(new Punto(arc.Center.X, arc.Center.Y), arc.Radius, arc.StartAngle, arc.EndAngle);

                arco.SetAttribute(
                   "Handle",
                   arc.Handle.Value.ToString()
                );
                arco.SetAttribute(
                    "LayerName",
                    arc.Layer
                );
                arco.SetAttribute(
                    "LineType",
                    arc.Linetype
                );
                arco.SetAttribute(
                    "Longitud",
                    arc.Length.ToString(NFI)
                 );

                return arco;
            }
            else if (ent is DBText)
            {
                DBText t = ent as DBText;

                ETexto tex = new ETexto(); 
                
                tex.Posicion = new Punto(t.Position.X, t.Position.Y);
                tex.AlturaTexto = t.Height;
                tex.Rotacion = t.Rotation;
                // Rotation is in radians, as DBText stores it.
                tex.Texto = t.TextString;

                tex.SetAttribute(
                   "Handle",
                   t.Handle.Value.ToString()
                );
                tex.SetAttribute(
                   "LayerName",
                   t.Layer
                   );

                return tex;
            }
            else if (ent is MText)
            {
                MText t = ent as MText;

                MLTexto tex = new MLTexto();

                tex.Posicion = new Punto(t.Location.X, t.Location.Y);
                tex.Ancho = t.Width;
                tex.AlturaTexto = t.TextHeight;
                tex.Rotacion = t.Rotation;
                tex.Contenido = t.Contents;

                tex.SetAttribute(
                   "Handle",
                   t.Handle.Value.ToString()
                );
                tex.SetAttribute(
                   "LayerName",
                   t.Layer
                   );
                // Rendered size and attachment are kept as attributes because MLTexto has no
                // fields for them.
                tex.SetAttribute(
                    "ActualHeight",
                    t.ActualHeight.ToString(NFI)
                 );
                tex.SetAttribute(
                    "ActualWidth",
                    t.ActualWidth.ToString(NFI)
                 );
                tex.SetAttribute(
                    "Attachment",
                    t.Attachment.ToString()
                 );

                return tex;
            }

            return null;
        }

        /// <summary>
        /// Convierte la entidad generica Entidad en una entidad de tipo Entity
        /// </summary>
        /// <param name="entidad">la entidad generica</param>
        /// <returns>la entidad convertida</returns>
        public static Entity EntityFromEntidad(Entidad entidad)
        {
            if (entidad is PoliLinea)
            {
                PoliLinea p = entidad as PoliLinea;

                // The vertex count only sets the initial capacity, and the vertices are added in
                // list order with their bulges.
                Polyline poly = new Polyline(p.NumeroVertices);

                poly.SetDatabaseDefaults();

                for (int i = 0; i < p.Vertices.Count; i++)
                {
                    Vertice v = p.Vertices[i];

                    Point2d ptp = new Point2d(v.X, v.Y);

                    poly.AddVertexAt(i, ptp, v.Bulge, 0, 0);
                }

                poly.Closed = p.Closed;

                return poly;
            }
            else if (entidad is Circulo)
            {
                Circulo circ = entidad as Circulo;

                Circle c = new Circle();
                c.SetDatabaseDefaults();
                c.Radius = circ.Radio;
                // Z is always set to 0, so elevation kept in attributes is not restored here.
                c.Center = new Point3d(circ.Centro.X, circ.Centro.Y, 0);

                return c;
            }
            else if (entidad is Linea)
            {
                Linea linea = entidad as Linea;

                Line l = new Line();
                l.SetDatabaseDefaults();
                l.StartPoint = new Point3d(linea.PuntoInicio.X, linea.PuntoInicio.Y,0);
                l.EndPoint = new Point3d(linea.PuntoFinal.X, linea.PuntoFinal.Y, 0);

                return l;
            }
            else if (entidad is Arco)
            {
                Arco arco = entidad as Arco;

                Arc c = new Arc(new Point3d(arco.Centro.X, arco.Centro.Y, 0), arco.Radio, arco.AnguloInicial, arco.AnguloFinal);
                c.SetDatabaseDefaults();

                return c;
            }
            else if (entidad is ETexto)
            {
                ETexto texto = entidad as ETexto;

                DBText tx = new DBText();
                tx.SetDatabaseDefaults();
                // An empty text entity is given a single space in place of null text.
                tx.TextString = texto.Texto ?? " ";
                tx.Height = texto.AlturaTexto;
                tx.Position = new Point3d(texto.Posicion.X, texto.Posicion.Y, 0);
                tx.Rotation = texto.Rotacion;

                return tx;
            }
            else if (entidad is MLTexto)
            {
                MLTexto texto = entidad as MLTexto;

                MText tx = new MText();
                tx.SetDatabaseDefaults();
                tx.Location = new Point3d(texto.Posicion.X, texto.Posicion.Y, 0);
                tx.Contents = texto.Contenido ?? " ";
                tx.TextHeight = texto.AlturaTexto;
                tx.Width = texto.Ancho;
                tx.Rotation = texto.Rotacion;

                return tx;
            }

            return null;
        }

        /// <summary>
        /// Hace un zoom en la ventana definida por los puntos minimo y maximo
        /// </summary>
        /// <param name="ed">editor</param>
        /// <param name="min">punto minimo</param>
        /// <param name="max">punto maximo</param>
        public static void ZoomWin(Editor ed, Point3d min, Point3d max)
        {
            Point2d minPt = new Point2d(min.X, min.Y);
            Point2d maxPt = new Point2d(max.X, max.Y);
            ViewTableRecord view = new ViewTableRecord();

            // The view center is the middle of the window, and its height and width are the window
            // extents in the current coordinates.
            view.CenterPoint = minPt + ((maxPt - minPt) / 2.0);
            view.Height = maxPt.Y - minPt.Y;
            view.Width = maxPt.X - minPt.X;

            // A window of under one unit, such as a point or a horizontal or vertical line, is
            // widened to 2 units so the view never has zero size.
            if (view.Height < 1) view.Height = 2;
            if (view.Width < 1) view.Width = 2;
            ed.SetCurrentView(view);
        }

        /// <summary>
        /// Hace un zoom a una entidad
        /// </summary>
        /// <param name="ed">el editor</param>
        /// <param name="ent">la entidad</param>
        public static void ZoomToEntity(Editor ed, Entity ent)
        {
            Extents3d ex = ent.GeometricExtents;
            // GeometricExtents are in world coordinates. Applying the inverse of the current UCS
            // brings them into the coordinates the view is set in.
            ex.TransformBy(ed.CurrentUserCoordinateSystem.Inverse());

            Point3d p1 = ex.MinPoint;
            Point3d p2 = ex.MaxPoint;

            Utility.ZoomWin(ed, p1, p2);
        }


        /// <summary>
        /// Obtiene el envelope de la entidad
        /// </summary>
        /// <param name="ed">el editor</param>
        /// <param name="ent">la entidad</param>
        public static Envelope EntityEnvelope(Editor ed, Entity ent)
        {
            Envelope env = new Envelope();

            Extents3d ex = ent.GeometricExtents;
            // The same UCS conversion as in ZoomToEntity, so the envelope is in current-view
            // coordinates and not world coordinates.
            ex.TransformBy(ed.CurrentUserCoordinateSystem.Inverse());

            env.Extend(ex.MinPoint.X, ex.MinPoint.Y);
            env.Extend(ex.MaxPoint.X, ex.MaxPoint.Y);

            return env;
        }

        /// <summary>
        /// Crea una entidad texto (DBText)
        /// </summary>
        /// <param name="texto">el texto</param>
        /// <param name="capa">la capa donde se coloca la entidad texto</param>
        /// <param name="colorindex">color</param>
        /// <param name="altura">la altura del texto</param>
        /// <param name="posicion">la posicion del vertice del texto</param>
        /// <param name="rotacion">la rotacion del texto</param>
        /// <param name="hor_mode">el alineamiento horizontal</param>
        /// <param name="vert_mode">el alineamiento vertical</param>
        public static DBText MakeDBText(string texto, string capa, int colorindex, double altura, Point3d posicion, double rotacion, TextHorizontalMode hor_mode, TextVerticalMode vert_mode)
        {
            DBText id = new DBText();

            id.SetDatabaseDefaults();
            id.TextString = texto;
            id.Layer = capa;
            id.ColorIndex = colorindex;
            id.Height = altura;
            id.Rotation = rotacion;
            id.Position = posicion;
            id.HorizontalMode = hor_mode;
            // Any alignment other than left needs AlignmentPoint. It is set to the same point as
            // Position.
            if (id.HorizontalMode != 0)
            {
                id.AlignmentPoint = new Point3d(posicion.X, posicion.Y, posicion.Z);
            }
            id.VerticalMode = vert_mode;

            return id;
        }

        /// <summary>
        /// Crea una entidad texto multilinea (MText)
        /// </summary>
        /// <param name="contents">el texto</param>
        /// <param name="capa">la capa donde se coloca la entidad</param>
        /// <param name="colorindex">color</param>
        /// <param name="alturatexto">la altura del texto</param>
        /// <param name="posicion">la posicion del vertice del texto</param>
        /// <param name="ancho">el ancho del cuadro de texto</param>
        /// <param name="rotacion">la rotacion del cuadro de texto</param>
        public static MText MakeMText(string contents, string capa, int colorindex, double alturatexto, Point3d posicion, double ancho, double rotacion)
        {
            MText tm = new MText();

            tm.SetDatabaseDefaults();
            tm.Location = posicion;
            tm.Contents = contents;
            tm.Layer = capa;
            tm.ColorIndex = colorindex;
            tm.TextHeight = alturatexto;
            tm.Width = ancho;
            tm.Rotation = rotacion;

            return tm;
        }

        public static string[] getPoligonTextValues(Editor acEditor, Transaction acTrans, Point3dCollection ptscol, string[] capas, bool soloNumeros)
        {
            List<string> lvals = new List<string>();

            List<TypedValue> acTpdVal = new List<TypedValue>();
            // The filter matches (TEXT or MTEXT) and (layer equal to one of the names in capas).
            acTpdVal.Add(new TypedValue((Int32)DxfCode.Operator, "<AND"));
            acTpdVal.Add(new TypedValue((Int32)DxfCode.Operator, "<OR"));
            acTpdVal.Add(new TypedValue((Int32)DxfCode.Start, "TEXT"));
            acTpdVal.Add(new TypedValue((Int32)DxfCode.Start, "MTEXT"));
            acTpdVal.Add(new TypedValue((Int32)DxfCode.Operator, "OR>"));
            acTpdVal.Add(new TypedValue((Int32)DxfCode.Operator, "<OR"));
            foreach (String capa in capas) acTpdVal.Add(new TypedValue((Int32)DxfCode.LayerName, capa));
            acTpdVal.Add(new TypedValue((Int32)DxfCode.Operator, "OR>"));
            acTpdVal.Add(new TypedValue((Int32)DxfCode.Operator, "AND>"));

            SelectionFilter acFilter = new SelectionFilter(acTpdVal.ToArray());

            // Only text touching or inside the crossing polygon is taken. A cancelled or empty
            // selection returns an empty array.
            PromptSelectionResult acFilterRes = acEditor.SelectCrossingPolygon(ptscol, acFilter);

            if (acFilterRes.Status == PromptStatus.OK)
            {
                Database acCurDb = acEditor.Document.Database;

                // With soloNumeros set, only values made entirely of ASCII-style digits are kept
                // after trimming, such as "123" but not "12A" or "1.5".
                string expresion = @"^\d+$";

                for (int i = 0; i < acFilterRes.Value.Count; i++)
                {
                    SelectedObject selobj = acFilterRes.Value[i];

                    DBObject dbo = acTrans.GetObject(selobj.ObjectId, OpenMode.ForRead);

                    string val;
                    DBText dt = dbo as DBText;
                    if (dt != null)
                    {
                        val = dt.TextString.Trim();

                        if (soloNumeros)
                        {
                            if (System.Text.RegularExpressions.Regex.IsMatch(val, expresion))
                                lvals.Add(val);
                        }
                        else
                        {
                            lvals.Add(val);
                        }
                    }

                    MText mt = dbo as MText;
                    if (mt != null)
                    {
                        // Text gives the MText content without formatting codes, so the digit test
                        // sees plain characters.
                        val = mt.Text.Trim();

                        if (soloNumeros)
                        {
                            if (System.Text.RegularExpressions.Regex.IsMatch(val, expresion))
                                lvals.Add(val);
                        }
                        else
                        {
                            lvals.Add(val);
                        }
                    }
                }
            }

            return lvals.ToArray();
        }

        /// <summary>
        /// Construye una cadena de texto con el codigo de control para el registro de predio
        /// </summary>
        /// <param name="treg">el tipo de registro</param>
        /// <returns>el codigo de control</returns>
        public static string MakeCodigoControl(TipoRegistroPredio treg)
        {
            string controlCode = "";
            switch (treg)
            {
                case TipoRegistroPredio.Normal:
                    controlCode = "N-";
                    break;
                case TipoRegistroPredio.Lote_Trabajo:
                    controlCode = "LT-";
                    break;
                case TipoRegistroPredio.Picuna:
                    controlCode = "PU-";
                    break;
                case TipoRegistroPredio.Matriz:
                    controlCode = "MT-";
                    break;
                case TipoRegistroPredio.Cpriv:
                    controlCode = "PH-";
                    break;
            }

            // The code is the prefix for the type followed by the hexadecimal count of 100 ns
            // ticks since 1 January 2012 in local time. Two calls within the same tick give the
            // same code, and an unlisted type gives no prefix.
            TimeSpan ts = (DateTime.Now - new DateTime(2012, 01, 01));
            long t = ts.Ticks;
            controlCode += t.ToString("X");

            return controlCode;
        }

        /// <summary>
        /// Obtiene la superficie de una entidad
        /// </summary>
        /// <param name="ent">la entidad spoligono (poliliena o circulo)</param>
        /// <param name="superficie">la superficie en la raferencia</param>
        /// <returns></returns>
        public static bool GetAreaPoligono(Entity ent, out double superficie, StringBuilder msg)
        {
            superficie = 0;

            if (VerificarPoligono(ent, msg))
            {
                // VerificarPoligono has already limited ent to a closed Polyline or a Circle, so
                // exactly one of these two lines adds an area.
                superficie += ent is Polyline ? (ent as Polyline).Area : 0;
                superficie += ent is Circle ? (ent as Circle).Area : 0;
                return true;
            }

            return false;
        }

        public static bool GetAreaPoligono2(Transaction trans, Entity ent, out double superficie, StringBuilder msg)
        {
            superficie = 0;

            if (GetAreaPoligono(ent, out superficie, msg))
            {
                PoligonoVacio poly = AcXRecord.GetPoligonoVacio(trans, ent);
                // Polygons marked as interior voids return a negative area, so adding the areas of
                // a lot and its holes subtracts the holes.
                if(poly == PoligonoVacio.Interior) superficie = superficie * -1D;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Verifica que la entidad sea valida como poligono
        /// </summary>
        /// <param name="ent">la entidad</param>
        /// <param name="msg">un mensaje</param>
        /// <returns>verdadero si la entidad es poligono, falso si no lo es</returns>
        public static bool VerificarPoligono(Entity ent, StringBuilder msg)
        {
            string typename = ent.GetType().Name;

            // Only polylines and circles count as polygons. The reason for rejection goes to msg
            // when msg is not null.
            if (!(ent is Polyline || ent is Circle))
            {
                if(msg != null) msg.AppendLine("La entidad '" + typename + "' en la capa '" + ent.Layer + "' no es valida.");
                return false;
            }

            if (ent is Polyline && (ent as Polyline).Closed == false)
            {
                if (msg != null) msg.AppendLine("La entidad '" + typename + "' en la capa '" + ent.Layer + "' debe estar cerrada.");
                return false;
            }

            return true;
        } 

        /// <summary>
        /// Establece el estilo de las entidades que poligonos
        /// </summary>
        /// <param name="entidad">la entidad</param>
        /// <param name="estilo">el estilo</param>
        public static void SetEstiloPoligono(Entidad entidad, EstiloRelleno estilo)
        {
            // Stores the numeric value of the style as text.
            entidad.SetAttribute("EstiloRelleno", ((int)(estilo)).ToString());
        }

        /// <summary>
        /// Actualiza el valor de un atributo dentro de un block
        /// </summary>
        /// <param name="btrId">el id del bloque</param>
        /// <param name="blockName">el nombre del bloque</param>
        /// <param name="attbName">el nombre del atributo</param>
        /// <param name="attbValue">el valor del atributo</param>
        /// <returns></returns>
        public static int UpdateAttributesInBlock(ObjectId btrId, string blockName, string attbName, string attbValue)
        {
            int ct = 0;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // The transaction belongs to the active document, so btrId must come from that
            // document's database.
            Transaction trans = doc.TransactionManager.StartTransaction();
            using (trans)
            {
                BlockTableRecord btr =
                  (BlockTableRecord)trans.GetObject(btrId, OpenMode.ForRead);
                
                foreach (ObjectId entId in btr)
                {
                    Entity ent = trans.GetObject(entId, OpenMode.ForRead) as Entity;
                    if (ent != null)
                    {
                        BlockReference br = ent as BlockReference;

                        if (br != null)
                        {
                            BlockTableRecord brec=
                              (BlockTableRecord)trans.GetObject(
                                br.BlockTableRecord,
                                OpenMode.ForRead
                              );

                            // Check the block name, to see whether it's
                            // the block we need 
                            if (brec.Name.ToUpper() == blockName)
                            {
                                // If so, loop through the attributes
                                foreach (ObjectId arId in br.AttributeCollection)
                                {
                                    DBObject obj = trans.GetObject(arId, OpenMode.ForRead);
                                    AttributeReference ar = obj as AttributeReference;
                                    if (ar != null)
                                    {
                                        // If the attribute tag is the one
                                        // we're interested in, update its value
                                        if (ar.Tag.ToUpper() == attbName)
                                        {
                                            // The attribute is opened for write only while its
                                            // text changes, then returned to read.
                                            ar.UpgradeOpen();
                                            ar.TextString = attbValue;
                                            ar.DowngradeOpen();

                                            // The count is the number of attribute references
                                            // updated.
                                            ct++;
                                        }
                                    }
                                }
                            }

                            // Recurse for nested blocks
                            ct += UpdateAttributesInBlock(br.BlockTableRecord, blockName, attbName, attbValue);                            
                        }
                    }
                }
                // Commit keeps the attribute changes. Without it the transaction would roll them
                // back when it is disposed.
                trans.Commit();
            }

            return ct;
        }

        /// <summary>
        /// Construye y devuelve un objeto FileDialog para buscar archivos KML
        /// </summary>
        /// <returns>FileDialog</returns>
        public static OpenFileDialog MakeOpenDialogKML()
        {
            // Both .KML and .KMZ are offered. KMZ files are unzipped through DecompressKmzFile.
            string filterkml = "Archivos KML (*.KML;*.KMZ)|*.KML;*.KMZ|Google KML (*.KML)|*.KML|KML Comprimido (*.KMZ)|*.KMZ";

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = filterkml;
            ofd.Multiselect = false;
            ofd.Title = "Importar Archivos Google KML";

            return ofd;
        }

        /// <summary>
        /// Construye y devuelve un objeto FileDialog para buscar archivos GML u XML
        /// </summary>
        /// <returns>FileDialog</returns>
        public static OpenFileDialog MakeOpenDialogGML()
        {
            string filtergml = "Archivos GML (*.XML;*.GML)|*.XML;*.GML|Archivo XML (*.XML)|*.XML|Archivo GML (*.GML)|*.GML";

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = filtergml;
            ofd.Multiselect = false;
            ofd.Title = "Importar poligono de Lote XML/GML";

            return ofd;
        }

        /// <summary>
        /// Construye y devuelve un objeto FileDialog para buscar archivos FDRZ o FDRC
        /// </summary>
        /// <returns>FileDialog</returns>
        public static OpenFileDialog MakeOpenDialogoFDRC()
        {
            string filter = "Formularios de Registro Catastral (*.FDRZ;*.FDRC;*.FDRX)|*.FDRZ;*.FDRC;*.FDRX|FURC Comprimido (*.FDRZ)|*.FDRZ|FURC Binario (*.FDRC)|*.FDRC|FURC XML (*.FDRX)|*.FDRX";

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = filter;
            ofd.Multiselect = false;
            ofd.Title = "Abrir Formulario de Registro Catastral";

            return ofd;
        }

        /// <summary>
        /// Construye y devuelve un objeto FileDialog para guardar formularios FDRC o FDRZ
        /// </summary>
        /// <returns>FileDialog</returns>
        public static SaveFileDialog MakeSaveDialogFDRC()
        {
            // Only the compressed and binary forms can be saved, although the open dialog also
            // accepts FDRX.
            string filter = "Formulario Catastro Comprimido (*.fdrz)|*.fdrz|Formulario Catastro Binario (*.fdrc)|*.fdrc";

            SaveFileDialog ofd = new SaveFileDialog();
            ofd.Filter = filter;
            ofd.Title = "Guardar Formulario de Registro Catastral";

            return ofd;
        }
        /// <summary>
        /// Descomprime un archivo KMZ y devuelve un documento XML a partir
        /// del archivo doc.kml del archivo comprimido
        /// </summary>
        /// <param name="archivokmz">la ruta del archivo KMZ</param>
        /// <returns>el documento XML</returns>
        public static XmlDocument DecompressKmzFile(string archivokmz)
        {
            XmlDocument docKmz = new XmlDocument();

            FileInfo fi = new FileInfo(archivokmz);

            // Only the entry named "doc.kml" is read. If it is missing, the result is null and the
            // MemoryStream constructor throws ArgumentNullException.
            byte[] b = GetFileFromZip(archivokmz, "doc.kml");

            // The KML text is loaded from memory, so nothing is extracted to disk.
            MemoryStream ms = new MemoryStream(b);

            docKmz.Load(ms);

            b = null;
            ms.Dispose();
            ms = null;

            return docKmz;
        }

        /// <summary>
        /// Crea un archivo KMZ o ZIP a partir de un archivo dado
        /// </summary>
        /// <param name="zipPath">la ruta de destino</param>
        /// <param name="sourceFilePath">archivo fuente</param>
        public static void ZipitKml(string zipPath, string sourceFilePath)
        {
            // Any existing file is removed first, so ZipFile.Create writes a new archive.
            if (File.Exists(zipPath))
                File.Delete(zipPath);

            using (ZipFile zF = ZipFile.Create(zipPath))
            {
                zF.BeginUpdate();
                // The source file is stored under the name "doc.kml", the same name
                // DecompressKmzFile reads back.
                zF.Add(sourceFilePath, "doc.kml");
                zF.CommitUpdate();
                zF.Close();
            }            
        }

        /// <summary>
        /// Obtiene un archivo desde un archivo KMZ o ZIP
        /// </summary>
        /// <param name="zipPath">la ruta del archivo KMZ/ZIP</param>
        /// <param name="fileName">el nombre de archivo a buscar</param>
        /// <returns></returns>
        public static byte[] GetFileFromZip(string zipPath, string fileName)
        {
            byte[] result = null;

            // The entry is located by exact name inside the archive. A missing entry gives a null
            // result.
            using (ZipFile f = new ZipFile(zipPath))
            {
                ZipEntry ze = f.GetEntry(fileName);

                if (ze != null)
                {
                    using (System.IO.Stream inputStream = f.GetInputStream(ze))
                    {
                        // The buffer is sized from the uncompressed size recorded for the entry.
                        result = new byte[ze.Size];
                        ICSharpCode.SharpZipLib.Core.StreamUtils.ReadFully(inputStream, result);
                    }
                }
            }

            return result;
        }

        #endregion

        #region utilidades

        /// <summary>
        /// Convierte una cadena en fecha
        /// </summary>
        /// <param name="valor">la cadena</param>
        /// <param name="fecha">fecha resultante</param>
        /// <returns></returns>
        public static bool GetFecha(string valor, out DateTime fecha)
        {
            // Parsing uses invariant-culture date rules and not FormatoFecha.
            return DateTime.TryParse(valor, DTFI, DateTimeStyles.None, out fecha);
        }

        /// <summary>
        /// Convierte una cadena en valor doble
        /// </summary>
        /// <param name="valor">la cadena</param>
        /// <param name="dbl">valor double resultante</param>
        /// <returns></returns>
        public static bool GetDoble(string valor, out double dbl)
        {
            // NumberStyles.Number also allows a sign, spaces and thousands separators, so
            // "1,234.5" parses as 1234.5.
            return Double.TryParse(valor, NumberStyles.Number, NFI, out dbl);
        }

        /// <summary>
        /// Convierte una cadena en valor decimal
        /// </summary>
        /// <param name="valor">la cadena</param>
        /// <param name="dcm">valor decimal resultante</param>
        /// <returns></returns>
        public static bool GetDecimal(string valor, out decimal dcm)
        {
            return decimal.TryParse(valor, NumberStyles.Number, NFI, out dcm);
        }

        /// <summary>
        /// Convierte una cadena en un valor entero
        /// </summary>
        /// <param name="valor">la cadena</param>
        /// <param name="entero">el valor entero</param>
        /// <returns></returns>
        public static bool GetEntero(string valor, out int entero)
        {
            return int.TryParse(valor,NumberStyles.Integer, NFI, out entero);
        }

        /// <summary>
        /// Obtiene los valores de Altura y de Elevacion para las entidades Circulo y Polilinea, 'entidad' el generico puede tener el Thickness y la Elevation pero tambien
        /// como Attributos del generico, atributos que han sido agregados en el Building de los bloques
        /// </summary>
        /// <param name="entidad">la entidad generica</param>
        /// <param name="elevacion">la propiedad elevacion que perteneces a la entidad Entity (D3250V102300)</param>
        /// <param name="altura">la propiedad Thickness que pertenece a la entidad Entity (B-ALTURA)</param>
        /// <returns>verdadero si que la entidad es de tipo Circulo o Polilinea de lo contrario devuleve falso y los valores de salida son cero (0)</returns>
        public static bool GetElevacionYAltura(Entidad entidad, out double elevacion, out double altura)
        {
            bool valido = false;
            elevacion = 0;
            altura = 0;

            if (entidad is Circulo)
            {
                // Missing or unparsable values leave the output at 0, and the result is still true
                // for circles and polylines.
                if (entidad.Attributos.ContainsKey("Thickness")) GetDoble(entidad.Attributos["Thickness"], out altura);
                if (entidad.Attributos.ContainsKey("CenterZ")) GetDoble(entidad.Attributos["CenterZ"],out elevacion);

                valido = true;
            }

            if (entidad is PoliLinea)
            {
                if (entidad.Attributos.ContainsKey("Thickness")) GetDoble(entidad.Attributos["Thickness"], out altura);
                if (entidad.Attributos.ContainsKey("Elevation")) GetDoble(entidad.Attributos["Elevation"], out elevacion);

                valido = true;
            }

            return valido;
        }

        #endregion
    }
}
