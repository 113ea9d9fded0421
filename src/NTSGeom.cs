using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using IGeometry = NetTopologySuite.Geometries.Geometry;
using IGeometryFactory = NetTopologySuite.Geometries.GeometryFactory;
using IPoint = NetTopologySuite.Geometries.Point;
using ILineString = NetTopologySuite.Geometries.LineString;
using ILinearRing = NetTopologySuite.Geometries.LinearRing;
using IPolygon = NetTopologySuite.Geometries.Polygon;
using IMultiPolygon = NetTopologySuite.Geometries.MultiPolygon;
using NetTopologySuite.IO;
using ICoordinateSystem = ProjNet.CoordinateSystems.CoordinateSystem;
using ICoordinateSystemFactory = ProjNet.CoordinateSystems.CoordinateSystemFactory;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using System.Xml;
using System.Globalization;
using Autodesk.AutoCAD.Geometry;

namespace BRIVINO.Catastro.Formulario
{

    /// <summary>
    ///  Clase de Utilidades Netopoltogy Suite
    /// </summary>
    public sealed class NTSGeom
    {
        /// <summary>
        /// The constructor is private so that the class, which holds only static helpers, cannot be
        /// instantiated.
        /// </summary>
        private NTSGeom()
        {

        }

        /// <summary>
        ///  Convierte una entidad de Circulo o Polilinea Cerrada en un IPoligon
        /// </summary>
        /// <param name="ent"> Entidad a convertir</param>
        /// <returns>Objeto IPolygon</returns>
        public static IPolygon EntityToPolygon(Autodesk.AutoCAD.DatabaseServices.Entity ent)
        {
            var shell = EntityToLRing(ent);
            if (shell != null)
            {
                IPolygon p = new NetTopologySuite.Geometries.Polygon(shell);
                return p;
            }
            return null;
        }

        /// <summary>
        ///  Convierte una entidad de Circulo o Polilinea Cerrada en un ILineare
        /// </summary>
        public static ILinearRing EntityToLRing(Autodesk.AutoCAD.DatabaseServices.Entity ent)
        {


            List<Autodesk.AutoCAD.Geometry.Point2d> points = null;
            if (ent is Autodesk.AutoCAD.DatabaseServices.Polyline)
            {
                Autodesk.AutoCAD.DatabaseServices.Polyline pl = ent as Autodesk.AutoCAD.DatabaseServices.Polyline;
                // An open polyline yields no points, so the method returns null for it. Only
                // closed polylines and circles produce a ring.
                if (pl.Closed)
                    points = Utility.ToSegments(pl, 2d);
            }
            if (ent is Autodesk.AutoCAD.DatabaseServices.Circle)
            {
                Autodesk.AutoCAD.DatabaseServices.Circle cr = ent as Autodesk.AutoCAD.DatabaseServices.Circle;
                points = Utility.ToSegments(cr, 2d);
            }
            if (points != null)
            {
                List<Coordinate> coords;
                coords = Point2dToICoordinates(points);
                // NetTopologySuite requires a ring to have its first and last coordinates equal
                // and to hold at least four points. If the points do not meet that, the
                // constructor throws instead of returning null.
                ILinearRing shell = new LinearRing(coords.ToArray());
                return shell;
            }
            return null;
        }

        /// <summary>
        ///  Convierte una entidad Circulo, polilinea Cerrada o Polilinea Abierta en  una Coleccion de puntos 3d de AutoCad
        /// </summary>
        public static Autodesk.AutoCAD.Geometry.Point3dCollection EntityToPoinst3DColl(Autodesk.AutoCAD.DatabaseServices.Entity ent,bool close)
        {
            Autodesk.AutoCAD.Geometry.Point3dCollection coll = new Autodesk.AutoCAD.Geometry.Point3dCollection();
            // With close set, only closed polylines and circles give points. Any other entity
            // leaves the collection empty.
            if(close)
            {
                var ring = EntityToLRing(ent);
                if (ring != null)
                {
                    foreach (Coordinate c in ring.Coordinates)
                    {
                        // The Z coordinate is always set to zero, because the NetTopologySuite
                        // coordinates carry only X and Y.
                        coll.Add(new Autodesk.AutoCAD.Geometry.Point3d(c.X, c.Y, 0));
                    }
                }
            }
            else
            {
            var line = EntityToLineString(ent);
            if (line != null)
            {
                foreach (Coordinate c in line.Coordinates)
                {
                    coll.Add(new Autodesk.AutoCAD.Geometry.Point3d(c.X, c.Y, 0));
                }
            }
            }
            return coll;
        }

        /// <summary>
        ///  Convierte una entidad Pointo en  un IPoint ( Netopology)
        /// </summary>
        public static IPoint EntityToPoint(Autodesk.AutoCAD.DatabaseServices.Entity ent)
        {
            IPoint point = null;
            // For a block reference the insertion position is used, and elevation is dropped. Any
            // other entity type returns null.
            if (ent is Autodesk.AutoCAD.DatabaseServices.BlockReference)
            {
                Autodesk.AutoCAD.DatabaseServices.BlockReference pote = ent as Autodesk.AutoCAD.DatabaseServices.BlockReference;
                point = new Point(pote.Position.X, pote.Position.Y);
            }
            if (ent is Autodesk.AutoCAD.DatabaseServices.DBPoint)
            {
               Autodesk.AutoCAD.DatabaseServices.DBPoint pote = ent as Autodesk.AutoCAD.DatabaseServices.DBPoint;
               point = new Point(pote.Position.X, pote.Position.Y);
            }
            return point;
        }

        /// <summary>
        ///  Convierte una entidad Polilinea o Arco  en un ILineString
        /// </summary>
        public static ILineString EntityToLineString(Autodesk.AutoCAD.DatabaseServices.Entity ent)
        {
            List<Autodesk.AutoCAD.Geometry.Point2d> points = null;
            if (ent is Autodesk.AutoCAD.DatabaseServices.Polyline)
            {
                Autodesk.AutoCAD.DatabaseServices.Polyline pl = ent as Autodesk.AutoCAD.DatabaseServices.Polyline;
                points = Utility.ToSegments(pl, 2d);
            }
            if (ent is Autodesk.AutoCAD.DatabaseServices.Arc)
            {
                Autodesk.AutoCAD.DatabaseServices.Arc pl = ent as Autodesk.AutoCAD.DatabaseServices.Arc;
                points = Utility.ToSegments(pl, 2d);
            }
            // A Line always gives exactly two points, its start and its end.
            if (ent is Autodesk.AutoCAD.DatabaseServices.Line)
            {
                Autodesk.AutoCAD.DatabaseServices.Line pl = ent as Autodesk.AutoCAD.DatabaseServices.Line;
                points = new List<Autodesk.AutoCAD.Geometry.Point2d>();
                points.Add(new Autodesk.AutoCAD.Geometry.Point2d(pl.StartPoint.X, pl.StartPoint.Y));
                points.Add(new Autodesk.AutoCAD.Geometry.Point2d(pl.EndPoint.X, pl.EndPoint.Y));
                
            }
            // A circle is accepted here as well, so a closed ring can also be returned as a line
            // string.
            if (ent is Autodesk.AutoCAD.DatabaseServices.Circle)
            {
                Autodesk.AutoCAD.DatabaseServices.Circle cr = ent as Autodesk.AutoCAD.DatabaseServices.Circle;
                points = Utility.ToSegments(cr, 2d);
            }
            if (points != null)
            {
                List<Coordinate> coords;
                coords = Point2dToICoordinates(points);
                ILineString shell = new NetTopologySuite.Geometries.LineString(coords.ToArray());
                return shell;
            }
            return null;
        }

        /// <summary>
        ///  Convierte una una lista de Autodesk.AutoCAD.Geometry.Point2d en una lista de  Coordinate de Netopoligy
        /// </summary>
        public static List<Coordinate> Point2dToICoordinates(List<Autodesk.AutoCAD.Geometry.Point2d> puntos)
        {
            List<Coordinate> coords = new List<Coordinate>();
            foreach (Autodesk.AutoCAD.Geometry.Point2d point in puntos)
            {
                Coordinate picoord = new Coordinate(point.X, point.Y);
                coords.Add(picoord);
            }
            return coords;
        }

        /// <summary>
        ///  Convierte una entidad del catastro a Kml 
        /// </summary>
        /// <param name="ent">Entidad de catastro </param>
        /// <param name="docx">Documento Kml</param>
        public static XmlElement EntidadToKMLPlaceMark(BRIVINO.Catastro.Geometria.Entidad ent, XmlDocument docx, string color = "ffff5500", double widht = 2, double altura = 0)
        {
            string KmlNS = "http://www.opengis.net/kml/2.2";

            // The transformation is built on every call, so exporting many parcels repeats the WKT
            // parsing each time. False selects the UTM to WGS84 direction that this export needs.
            ICoordinateTransformation TransProj = CreateTransform_UTM32719_to_WGS84(false);
            NumberFormatInfo nf = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
            var coords = ent.Coordenadas();
            List<string> lista = new List<string>();
            foreach (BRIVINO.Catastro.Geometria.IPunto p in coords)
            {
                // Each parcel vertex is taken as UTM zone 19S easting and northing in metres. It
                // comes out as longitude and latitude in degrees, in that order, which is the
                // order KML expects.
                double[] reproj = TransProj.MathTransform.Transform(new double[] { p.X, p.Y });
                // Invariant culture keeps the decimal separator a point, whatever the machine
                // locale is. A comma separator would collide with the commas that separate the
                // values inside a KML tuple.
                lista.Add(reproj[0].ToString(nf) + "," + reproj[1].ToString(nf) + "," + altura.ToString(nf));
            }

            XmlElement Placemark = docx.CreateElement("Placemark", KmlNS);
            //Creacion del Objeto Style para el placemark
            XmlElement style = docx.CreateElement("Style", KmlNS);
            //Creacion del Objeto Linestyle para el Desing del poligono
            XmlElement linestyle = docx.CreateElement("LineStyle", KmlNS);
            XmlElement color1 = docx.CreateElement("color", KmlNS);
            // KML reads colour as eight hex digits in alpha, blue, green, red order, so callers
            // must pass it in that order and not as RGB.
            color1.AppendChild(docx.CreateTextNode(color));
            linestyle.AppendChild(color1);
            XmlElement linewidht = docx.CreateElement("width", KmlNS);
            linewidht.AppendChild(docx.CreateTextNode(widht.ToString(nf)));
            linestyle.AppendChild(linewidht);
            style.AppendChild(linestyle);

            XmlElement PolyStyle = docx.CreateElement("PolyStyle", KmlNS);
            XmlElement fill = docx.CreateElement("fill", KmlNS);
            // Zero turns the polygon fill off, so the parcel shows only as an outline drawn with
            // the LineStyle above.
            fill.AppendChild(docx.CreateTextNode("0"));

            PolyStyle.AppendChild(fill);
            style.AppendChild(PolyStyle);

            Placemark.AppendChild(style);
            //Fin del style

            //Creaion del elemento Poligono
            XmlElement Poligono = docx.CreateElement("Polygon", KmlNS);

            XmlElement outerBoundaryIs = docx.CreateElement("outerBoundaryIs", KmlNS);
            XmlElement LinearRing = docx.CreateElement("LinearRing", KmlNS);
            XmlElement coordinates = docx.CreateElement("coordinates", KmlNS);

            // KML coordinate tuples are separated by whitespace, and the two spaces are accepted
            // like one. The ring is written exactly as the entity returns its vertices, so closing
            // it by repeating the first vertex is left to the entity's coordinates.
            coordinates.AppendChild(docx.CreateTextNode(String.Join("  ", lista.ToArray())));

            LinearRing.AppendChild(coordinates);
            outerBoundaryIs.AppendChild(LinearRing);
            Poligono.AppendChild(outerBoundaryIs);
            Placemark.AppendChild(Poligono);
            return Placemark;
        }

        /// <summary>
        /// Crea una Coordinate Transformation para Proyectar UTM 32719 to WGS84
        /// </summary>
        public static ICoordinateTransformation CreateTransform_UTM32719_to_WGS84(bool reverse = false)
        {
            CoordinateSystemFactory cFac = new CoordinateSystemFactory();

            string WKT = @"
PROJCS[""WGS 84 / UTM zone 19S"",
    GEOGCS[""WGS 84"",
        DATUM[""WGS_1984"",
            SPHEROID[""WGS 84"",6378137,298.257223563,
                AUTHORITY[""EPSG"",""7030""]],
            AUTHORITY[""EPSG"",""6326""]],
        PRIMEM[""Greenwich"",0,
            AUTHORITY[""EPSG"",""8901""]],
        UNIT[""degree"",0.0174532925199433,
            AUTHORITY[""EPSG"",""9122""]],
        AUTHORITY[""EPSG"",""4326""]],
    PROJECTION[""Transverse_Mercator""],
    PARAMETER[""latitude_of_origin"",0],
    PARAMETER[""central_meridian"",-69],
    PARAMETER[""scale_factor"",0.9996],
    PARAMETER[""false_easting"",500000],
    PARAMETER[""false_northing"",10000000],
    UNIT[""metre"",1,
        AUTHORITY[""EPSG"",""9001""]],
    AXIS[""Easting"",EAST],
    AXIS[""Northing"",NORTH],
    AUTHORITY[""EPSG"",""32719""]]
";
            ICoordinateSystem UTM1 = cFac.CreateFromWkt(WKT);

            string WKT1 = @"
GEOGCS[""WGS 84"",
    DATUM[""WGS_1984"",
        SPHEROID[""WGS 84"",6378137,298.257223563,
            AUTHORITY[""EPSG"",""7030""]],
        AUTHORITY[""EPSG"",""6326""]],
    PRIMEM[""Greenwich"",0,
        AUTHORITY[""EPSG"",""8901""]],
    UNIT[""degree"",0.0174532925199433,
        AUTHORITY[""EPSG"",""9122""]],
    AUTHORITY[""EPSG"",""4326""]]
";
            ICoordinateSystem cs1 = cFac.CreateFromWkt(WKT1);

            CoordinateTransformationFactory ctfac = new CoordinateTransformationFactory();


            ICoordinateTransformation trans;
            if (!reverse)
            {
                // Forward means from UTM zone 19S to geographic WGS84; reverse swaps source and
                // target.
                trans = ctfac.CreateFromCoordinateSystems(UTM1, cs1);

            }
            else
            {
                trans = ctfac.CreateFromCoordinateSystems(cs1, UTM1);
            }
            return trans;

        }

        /// <summary>
        /// COnvierte una cadena de texto de coordenadas kml en una lista de Autodesk.AutoCAD.Geometry
        /// </summary>
        /// <param name="kmlcoords">Cadena de text de coordenadas, de etiqutea corrodinates de kml</param>
        /// <param name="toUTM">indica si se debe proyectar a UTM</param>
        /// <returns>Lista de coordenadas</returns>
        public static List<Autodesk.AutoCAD.Geometry.Point2d> StringToCoordinates(string kmlcoords, bool toUTM)
        {
            ICoordinateTransformation Trans = null;
            if (toUTM)
            {
                ICoordinateSystemFactory cosf = new CoordinateSystemFactory();
                string UTM32719WKT = "PROJCS[\"WGS 84 / UTM zone 19S\",GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563,AUTHORITY[\"EPSG\",\"7030\"]],AUTHORITY[\"EPSG\",\"6326\"]],PRIMEM[\"Greenwich\",0,AUTHORITY[\"EPSG\",\"8901\"]],UNIT[\"degree\",0.01745329251994328,AUTHORITY[\"EPSG\",\"9122\"]],AUTHORITY[\"EPSG\",\"4326\"]],UNIT[\"metre\",1,AUTHORITY[\"EPSG\",\"9001\"]],PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",-69],PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",10000000],AUTHORITY[\"EPSG\",\"32719\"],AXIS[\"Easting\",EAST],AXIS[\"Northing\",NORTH]]";
                ICoordinateSystem UTM1_80 = cosf.CreateFromWkt(UTM32719WKT);

                string WGS84WKT = "GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563,AUTHORITY[\"EPSG\",\"7030\"]],AUTHORITY[\"EPSG\",\"6326\"]],PRIMEM[\"Greenwich\",0,AUTHORITY[\"EPSG\",\"8901\"]],UNIT[\"degree\",0.01745329251994328,AUTHORITY[\"EPSG\",\"9122\"]],AUTHORITY[\"EPSG\",\"4326\"]]";
                ICoordinateSystem cs1 = cosf.CreateFromWkt(WGS84WKT);

                CoordinateTransformationFactory ctfac = new CoordinateTransformationFactory();
                // Here the direction is WGS84 to UTM zone 19S, the reverse of the KML export.
                Trans = ctfac.CreateFromCoordinateSystems(cs1, UTM1_80);
            }

            NumberFormatInfo nf = Utility.NFI;
            List<Autodesk.AutoCAD.Geometry.Point2d> Result = new List<Autodesk.AutoCAD.Geometry.Point2d>();
            string test = kmlcoords.Trim();
            // Tuples are split on spaces, tabs and newlines. Empty pieces from repeated separators
            // are dropped by the length check below, and so is any piece without a comma.
            string[] dates = test.Split(" \t\n".ToCharArray());
            foreach (string ret in dates)
            {
                string[] tmp = ret.Split(",".ToCharArray());
                if (tmp.Length > 1)
                {
                    // Only the first two values of each tuple are read; any altitude is ignored. A
                    // value that is not a number makes double.Parse throw, and that aborts the
                    // whole string.
                    double x = double.Parse(tmp[0], nf);
                    double y = double.Parse(tmp[1], nf);
                    if (toUTM)
                    {
                        // KML lists longitude before latitude, so x is the longitude. It goes
                        // first into the transformation, which returns easting and then northing.
                        double[] pOrigin = { x, y };
                        double[] pResult = Trans.MathTransform.Transform(pOrigin);
                        Result.Add(new Point2d(pResult[0], pResult[1]));
                    }
                    else
                    {
                        Result.Add(new Point2d(x, y));
                    }
                }

            }
            return Result;
        }

        /// <summary>
        /// Determians si una coordenada se encuentra dentro de un poligono
        /// </summary>
        /// <param name="x">Coordenada X </param>
        /// <param name="y">Coordenada Y </param>
        /// <param name="ent">Entidad en la que se desea realizar el caluculo</param>
        /// <returns>verdadero o falso</returns>
        public static bool CoordinateInPolygon(double x, double y, Autodesk.AutoCAD.DatabaseServices.Entity ent)
        {
            IGeometryFactory factory = new GeometryFactory();
            IGeometry pt = factory.CreatePoint(new Coordinate(x, y));
            IPolygon poly = EntityToPolygon(ent);
            if (poly != null)
            {
                // Within returns false for a point exactly on the boundary. Only strictly interior
                // points count as inside.
                return pt.Within(poly);
            }
            // An entity that does not form a polygon is treated as not containing the point.
            return false;
        }

        /// <summary>
        /// Realiza la difrencia entre dos entidades poligonos
        /// </summary>
        /// <param name="entA">Poligono A</param>
        /// <param name="entB">Poligono B</param>
        /// <returns>Retorna la diferencia entre los dos poligonos</returns>
        public static IGeometry DifferencetEntities(Autodesk.AutoCAD.DatabaseServices.Entity entA, Autodesk.AutoCAD.DatabaseServices.Entity entB)
        {
            IPolygon polyA = EntityToPolygon(entA);
            IPolygon polyB = EntityToPolygon(entB);
            // If either entity does not convert to a polygon, the operation returns null rather
            // than an empty geometry.
            if (polyA != null && polyB != null)
            {
                // The result may be a MultiPolygon or an empty geometry, not only a single
                // polygon.
                IGeometry GeoOfDiff = polyA.Difference(polyB);
                return GeoOfDiff;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Realiza la interseccion entre dos entidades poligonos
        /// </summary>
        /// <param name="entA">Poligono A</param>
        /// <param name="entB">Poligono B</param>
        /// <returns>Retorna la interseccion entre los dos poligonos</returns>
        public static IGeometry IntersectEntities(Autodesk.AutoCAD.DatabaseServices.Entity entA, Autodesk.AutoCAD.DatabaseServices.Entity entB)
        {
            IPolygon polyA = EntityToPolygon(entA);
            IPolygon polyB = EntityToPolygon(entB);
            if (polyA != null && polyB != null)
            {
                IGeometry InterGeo = (polyA).Intersection(polyB);
                return InterGeo;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Realiza la union entre dos entidades poligonos
        /// </summary>
        /// <param name="entA">Poligono A</param>
        /// <param name="entB">Poligono B</param>
        /// <returns>Retorna la uion de los dos poligonos</returns>
        public static IGeometry UnionEntities(Autodesk.AutoCAD.DatabaseServices.Entity entA, Autodesk.AutoCAD.DatabaseServices.Entity entB)
        {
            IPolygon polyA = EntityToPolygon(entA);
            IPolygon polyB = EntityToPolygon(entB);
            if (polyA != null && polyB != null)
            {
                IGeometry GeoOfUnion = polyA.Union(polyB);
                return GeoOfUnion;
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// Realiza la union de un grupo de entidades poligonos
        /// </summary>
        /// <param name="entities">Lista de entidades </param>
        /// <param name="vacios">Las entidades que deben restarse</param>
        /// <returns>Retorna la difrencia o la dunion de un grupo de entidades con otro </returns>
        public static IGeometry UnionEntities(List<Autodesk.AutoCAD.DatabaseServices.Entity> entities,List<Autodesk.AutoCAD.DatabaseServices.Entity> vacios)
        {
            if (entities == null)
                return null;
            IGeometry unionGEometry = null;
            IGeometry poly = null;
            foreach (Autodesk.AutoCAD.DatabaseServices.Entity ent in entities)
            {
                // The first entity that converts to a polygon seeds the union. If the seed entity
                // is not a closed polyline or circle, the result stays null and the next entity is
                // tried as the seed.
                if (unionGEometry == null)
                {
                    unionGEometry = EntityToPolygon(ent);
                }
                else
                {
                    poly = EntityToPolygon(ent);
                    if (poly != null)
                    {
                        IGeometry temp = unionGEometry.Union(poly);
                        // A union that comes out empty is discarded, and the accumulated geometry
                        // is kept unchanged.
                        if (!temp.IsEmpty)
                            unionGEometry = temp;
                    }
                }
            }
            // The holes are applied only after every entity has been unioned. Subtracting inside
            // the first loop could let a later entity fill a hole back in.
            if (unionGEometry != null && vacios != null)
            {
                foreach (Autodesk.AutoCAD.DatabaseServices.Entity ent in vacios)
                {
                    poly = EntityToPolygon(ent);
                    if (poly != null)
                    {
                        // Holes are subtracted one at a time from the accumulated union. A hole
                        // that would remove everything yields an empty result, which is skipped,
                        // so the geometry is left as it was instead of becoming empty.
                        IGeometry temp = unionGEometry.Difference(poly);
                        if (!temp.IsEmpty)
                            unionGEometry = temp;
                    }   
                }
            }
            return unionGEometry;
        }
        /// <summary>
        /// Convierte un nodo gml en un objeto igeometry
        /// </summary>
        /// <param name="node">Nodo Gml</param>
        /// <returns>Objeto IGeometry</returns>
        public static IGeometry GetGMLGeometry(XmlNode node)
        {
            IGeometry igeom = null;
            try
            {
                // The whole node, including its own element tag, is handed to the GML2 reader.
                string gml = node.OuterXml;
                NetTopologySuite.IO.GML2.GMLReader reader = new NetTopologySuite.IO.GML2.GMLReader();
                igeom = reader.Read(gml);
            }
            catch
            {
                // Any failure while reading, such as malformed or unsupported GML, is returned as
                // null instead of being thrown.
                igeom = null;

            }
            return igeom;
        }

        /// <summary>
        /// Convierte un igeometry a una lista  Point2d de Autodesk.AutoCAD
        /// </summary>
        /// <param name="igeom">IGeometry</param>
        /// <returns>Retorna una lista de coordenadas</returns>
        public static List<Autodesk.AutoCAD.Geometry.Point2d> IGeometryToCoordinates(IGeometry igeom)
        {
            // A null geometry passes through as null, so the wrappers below return null when
            // either entity did not convert.
            if (igeom == null)
                return null;
            List<Autodesk.AutoCAD.Geometry.Point2d> points = new List<Autodesk.AutoCAD.Geometry.Point2d>();
            // All coordinates of the geometry are flattened into one list. With holes or several
            // parts, the rings follow one after another with nothing marking where one ring ends,
            // so the list is only a single outline when the result is one polygon without holes.
            foreach (Coordinate c in igeom.Coordinates)
            {
                points.Add(new Autodesk.AutoCAD.Geometry.Point2d(c.X, c.Y));
            }
            return points;
        }
        /// <summary>
        /// Convierte el resutado de una diferencia en una lista de puntos
        /// </summary>
        /// <param name="entA">Entidad principal</param>
        /// <param name="entB">Entidad que se desea restar</param>
        /// <returns>Retorna una lista de coordenadas</returns>
        public static List<Autodesk.AutoCAD.Geometry.Point2d> Substract(Autodesk.AutoCAD.DatabaseServices.Entity entA, Autodesk.AutoCAD.DatabaseServices.Entity entB)
        {
            IGeometry result = DifferencetEntities(entA, entB);
            return IGeometryToCoordinates(result);
        }

        /// <summary>
        /// Convierte el resutado de una interseccion en una lista de puntos.
        /// </summary>
        /// <param name="entA">Entidad principal</param>
        /// <param name="entB">Entidad con la que intersecta</param>
        /// <returns>Retorna una lista de coordenadas</returns>
        public static List<Autodesk.AutoCAD.Geometry.Point2d> Intersects(Autodesk.AutoCAD.DatabaseServices.Entity entA, Autodesk.AutoCAD.DatabaseServices.Entity entB)
        {
            IGeometry result = IntersectEntities(entA, entB);
            return IGeometryToCoordinates(result);
        }

        /// <summary>
        /// Convierte el resutado de una union en una lista de puntos.
        /// </summary>
        /// <param name="entA">Entidad principal</param>
        /// <param name="entB">Entidad que se unira</param>
        /// <returns>Retorna una lista de coordenadas</returns>
        public static List<Autodesk.AutoCAD.Geometry.Point2d> Union(Autodesk.AutoCAD.DatabaseServices.Entity entA, Autodesk.AutoCAD.DatabaseServices.Entity entB)
        {
            IGeometry result = UnionEntities(entA, entB);
            return IGeometryToCoordinates(result);
        }


        /// <summary>
        /// Convierte una lista de entidades de Autocad en un Poligono
        /// </summary>
        /// <param name="entities">Lista de entidades</param>
        /// <returns>Retorna un poligono</returns>
        public static IPolygon EntitiesToPolygon(List<Autodesk.AutoCAD.DatabaseServices.Entity> entities)
        {
            ILinearRing shell = null;
            var lrs = new List<ILinearRing>();
            IPolygon polygon = null;
            IPolygon poly = null;
            foreach (Autodesk.AutoCAD.DatabaseServices.Entity ent in entities)
            {
                ILinearRing coords = NTSGeom.EntityToLRing(ent);
                if (coords != null)
                {
                    poly = new NetTopologySuite.Geometries.Polygon(coords);
                    // The first convertible ring becomes the outer shell of the polygon.
                    if (shell == null && polygon == null)
                    {
                        shell = coords;
                        polygon = poly;
                        continue;
                    }
                    // A ring inside the current shell is kept as a hole. A ring that encloses the
                    // current shell takes its place, and the old shell becomes a hole. A ring that
                    // neither contains nor is contained by the shell is left out of the result.
                    if (polygon.Contains(poly))
                    {
                        lrs.Add(coords);
                    }
                    else if (poly.Contains(polygon))
                    {
                        lrs.Add(shell);
                        shell = coords;
                        polygon = poly;
                    }
                }
            }
            if (shell != null)
            {
                var polyresult = new NetTopologySuite.Geometries.Polygon(shell, lrs.ToArray());
                return polyresult;
            }


            return null;
        }

        /// <summary>
        /// Convierte una lista y un entidad en un Poligono
        /// </summary>
        /// <param name="entAnilloExterno">Entidad del anillo externo</param>
        /// <param name="anillosinternos"> Entidades interiores</param>
        /// <returns>Retorna un poligono</returns>
        public static IPolygon EntitiesToPolygon(Autodesk.AutoCAD.DatabaseServices.Entity entAnilloExterno, List<Autodesk.AutoCAD.DatabaseServices.Entity> anillosinternos)
        {
            if (entAnilloExterno == null)
                return null;

            ILinearRing shell = EntityToLRing(entAnilloExterno);
            var lrs = new List<ILinearRing>();

            // The list of inner rings must not be null, because foreach over a null list throws.
            // Entities that do not form a closed ring are skipped.
            foreach (Autodesk.AutoCAD.DatabaseServices.Entity ent in anillosinternos)
            {
                ILinearRing coords = NTSGeom.EntityToLRing(ent);
                if (coords != null)
                {
                    lrs.Add(coords);
                }
            }
            // If the outer entity is not a closed polyline or circle, the method returns null even
            // when inner rings were found.
            if (shell != null)
            {
                var polyresult = new NetTopologySuite.Geometries.Polygon(shell, lrs.ToArray());
                return polyresult;
            }
            return null;
        }

        /// <summary>
        /// Convierte una lista de entidades en un multipoligono 
        /// </summary>
        /// <param name="entities">lista de entidades </param>
        /// <returns>Retorna un multipoligono</returns>
        public static IMultiPolygon EntitiesToMultiPolygon(List<Autodesk.AutoCAD.DatabaseServices.Entity> entities)
        {
            List<IPolygon> listpoly = new List<IPolygon>();
            foreach (Autodesk.AutoCAD.DatabaseServices.Entity ent in entities)
            {
                IPolygon coordsp = NTSGeom.EntityToPolygon(ent);
                if (coordsp != null)
                {
                    listpoly.Add(coordsp);
                }
            }

            // If no entity converts, the result is an empty multipolygon, not null.
            IMultiPolygon mpolyresult = new NetTopologySuite.Geometries.MultiPolygon(listpoly.ToArray());
            return mpolyresult;
        }

    }
}
