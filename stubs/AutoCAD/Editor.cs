// Stand-in of the AutoCAD .NET API: Autodesk.AutoCAD.EditorInput (prompts answered through AcadStub.Input, selection filters evaluated over model space).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// Imitates the editor's prompts by reading answer lines through AcadStub.Input instead of
    /// taking input from a drawing screen. Each Get method hands a parser to Ask, which repeats the
    /// prompt until the line is a keyword, an accepted value or an allowed empty line, or until the
    /// input ends, and the status and value are then wrapped in a result object. Points are typed
    /// as x,y or x,y,z, and entities are named by their hex handle. SelectAll and crossing-polygon
    /// selections scan model space, testing entities with SelectionFilter's type and layer
    /// conditions. Messages and errors are written to the console.
    /// </summary>
    public enum PromptStatus { OK = 5100, None = 5000, Cancel = -5002, Error = -5001, Keyword = -5005 }

    public class KeywordCollection
    {
        private readonly List<string[]> list = new List<string[]>(); // global, local, display name
        /// <summary>Global name of the keyword an empty answer gives.</summary>
        public string Default { get; set; }
        public void Add(string globalAndLocalName) { Add(globalAndLocalName, globalAndLocalName, globalAndLocalName); }
        public void Add(string globalName, string localName) { Add(globalName, localName, localName); }
        public void Add(string globalName, string localName, string displayName) { list.Add(new[] { globalName, localName, displayName }); }

        internal string Display => list.Count == 0 ? null : "[" + string.Join("/", list.Select(k => k[2])) + "]";

        /// <summary>Global name of the keyword the answer names: in full (any case), or by a prefix of one local name only.</summary>
        internal string Match(string s)
        {
            string[] k1 = list.FirstOrDefault(k => k.Any(n => Eq(n, s)) || Eq("_" + k[0], s));
            if (k1 != null) return k1[0];
            List<string[]> m = list.Where(k => k[1].StartsWith(s, StringComparison.OrdinalIgnoreCase)).ToList();
            return m.Count == 1 ? m[0][0] : null;
        }

        private static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; } = true;
    }

    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
        public bool AllowSpaces { get; set; }
        /// <summary>Offered only with UseDefaultValue, which the plug-in never sets (as in AutoCAD, it is then ignored).</summary>
        public string DefaultValue { get; set; } = "";
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
    }

    public abstract class PromptNumericalOptions : PromptOptions
    {
        protected PromptNumericalOptions(string message) : base(message) { }
        public bool AllowZero { get; set; } = true;
        public bool AllowNegative { get; set; } = true;
        public bool UseDefaultValue { get; set; }
    }

    public class PromptIntegerOptions : PromptNumericalOptions
    {
        public PromptIntegerOptions(string message) : base(message) { }
        public int DefaultValue { get; set; }
        public int LowerLimit { get; set; } = int.MinValue;
        public int UpperLimit { get; set; } = int.MaxValue;
    }

    public class PromptDoubleOptions : PromptNumericalOptions
    {
        public PromptDoubleOptions(string message) : base(message) { }
        public double DefaultValue { get; set; }
    }

    public class PromptDistanceOptions : PromptOptions
    {
        public PromptDistanceOptions(string message) : base(message) { }
    }

    public class PromptAngleOptions : PromptOptions
    {
        public PromptAngleOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class PromptCornerOptions : PromptOptions
    {
        public PromptCornerOptions(string message, Point3d basePoint) : base(message) { BasePoint = basePoint; }
        public Point3d BasePoint { get; set; }
        public bool AllowNone { get; set; }
        public bool UseDashedLine { get; set; }
    }

    public class PromptPointOptions : PromptCornerOptions
    {
        public PromptPointOptions(string message) : base(message, Point3d.Origin) { }
        public bool UseBasePoint { get; set; }
    }

    public class PromptEntityOptions : PromptOptions
    {
        public PromptEntityOptions(string message) : base(message) { }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
        public string MessageForRemoval { get; set; }
        public bool SingleOnly { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string text) { Status = status; StringResult = text; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus s, string text, Point3d v) : base(s, text) { Value = v; }
        public Point3d Value { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus s, string text, double v) : base(s, text) { Value = v; }
        public double Value { get; }
    }

    public class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus s, string text, int v) : base(s, text) { Value = v; }
        public int Value { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus s, string text, ObjectId id) : base(s, text) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public class SelectionSet : IEnumerable<SelectedObject>
    {
        private readonly List<SelectedObject> items;
        internal SelectionSet(IEnumerable<ObjectId> ids) { items = ids.Select(i => new SelectedObject(i)).ToList(); }
        public int Count => items.Count;
        public SelectedObject this[int index] => items[index];
        public ObjectId[] GetObjectIds() => items.Select(i => i.ObjectId).ToArray();
        public IEnumerator<SelectedObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        /// <summary>The selection; null unless Status is OK.</summary>
        public SelectionSet Value { get; }
    }

    /// <summary>A list of DXF-coded conditions: 0 type and 8 layer (wildcard patterns), in -4 &lt;AND/&lt;OR groups.</summary>
    public class SelectionFilter
    {
        private readonly TypedValue[] values;
        public SelectionFilter(TypedValue[] value) { values = value; }

        internal bool Matches(Entity e)
        {
            int i = 0;
            return Group(e, ref i, "AND");
        }

        /// <summary>Evaluates items from i up to the group's closing operator and combines them by op.</summary>
        private bool Group(Entity e, ref int i, string op)
        {
            List<bool> r = new List<bool>();
            while (i < values.Length)
            {
                TypedValue tv = values[i++];
                if (tv.TypeCode == -4)
                {
                    string s = Convert.ToString(tv.Value).Trim().ToUpperInvariant();
                    if (s.EndsWith(">")) break;
                    r.Add(Group(e, ref i, s.Substring(1)));
                    continue;
                }
                // Only codes 0 and 8 are compared, and a condition with any other code always
                // counts as failed, unlike AutoCAD, which checks each DXF code against the
                // entity's own data.
                string f = tv.TypeCode == 0 ? e.DxfName : tv.TypeCode == 8 ? e.Layer : null;
                r.Add(f != null && WcMatch(f, Convert.ToString(tv.Value, CultureInfo.InvariantCulture)));
            }
            return op == "OR" ? r.Any(x => x) : r.All(x => x);
        }

        /// <summary>AutoCAD's wildcard match, case-insensitive: # digit, @ letter, . other, * any run, ? one, ~ negates (first) or a [class], ` escapes, ',' separates.</summary>
        private static bool WcMatch(string s, string pattern)
        {
            StringBuilder re = new StringBuilder();
            bool neg = false, start = true;
            List<bool> hits = new List<bool>();
            Action close = () => { hits.Add(Regex.IsMatch(s, "^" + re + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline) != neg); re.Clear(); neg = false; start = true; };
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (c == '~' && start) { neg = true; start = false; continue; }
                start = false;
                switch (c)
                {
                    case ',': close(); break;
                    case '`': if (++i < pattern.Length) re.Append(Regex.Escape(pattern[i].ToString())); break;
                    case '#': re.Append("[0-9]"); break;
                    case '@': re.Append("[A-Za-z]"); break;
                    case '.': re.Append("[^A-Za-z0-9]"); break;
                    case '*': re.Append(".*"); break;
                    case '?': re.Append("."); break;
                    case '[':
                        int j = pattern.IndexOf(']', i + 2);
                        if (j < 0) { re.Append("\\["); break; }
                        string cls = pattern.Substring(i + 1, j - i - 1);
                        bool not = cls.StartsWith("~") && cls.Length > 1;
                        re.Append(not ? "[^" : "[").Append(Regex.Escape(not ? cls.Substring(1) : cls).Replace("\\-", "-").Replace("]", "\\]")).Append("]");
                        i = j;
                        break;
                    default: re.Append(Regex.Escape(c.ToString())); break;
                }
            }
            close();
            return hits.Any(h => h);
        }
    }

    public sealed class Editor
    {
        internal Editor(Document document) { Document = document; }

        public Document Document { get; }
        /// <summary>
        /// This stub always returns the identity matrix, unlike AutoCAD, which returns the current
        /// UCS, so UCS-to-WCS transforms made with it change nothing here.
        /// </summary>
        public Matrix3d CurrentUserCoordinateSystem => Matrix3d.Identity;

        /// <summary>Writes to the console; with parameters the message is a composite format.</summary>
        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Out.Write(parameter != null && parameter.Length > 0 ? string.Format(message, parameter) : message);
        }

        /// <summary>There is no screen: the view changes nothing seen.</summary>
        public void SetCurrentView(ViewTableRecord value) { }

        private static string Compose(string message, KeywordCollection kws, string def)
        {
            string m = message ?? "";
            if (kws?.Display != null) m = m.TrimEnd(' ', ':') + " " + kws.Display;
            if (def != null) m = m.TrimEnd(' ', ':') + " <" + def + ">";
            return m == message ? m : m + ": ";
        }

        /// <summary>
        /// Asks until an answer is taken: Cancel at the end of input; None for an empty line when emptyOk;
        /// Keyword (text = global name) for a keyword; OK when parse accepts the line (returns null), else its message is shown and the prompt repeats.
        /// </summary>
        private PromptStatus Ask(PromptOptions o, string def, bool emptyOk, Func<string, string> parse, out string text)
        {
            string prompt = Compose(o.Message, o.AppendKeywordsToMessage ? o.Keywords : null, def);
            while (true)
            {
                text = AcadStub.Input.Next(prompt);
                if (text == null) return PromptStatus.Cancel;
                text = text.Trim();
                if (text.Length == 0)
                {
                    if (emptyOk) return PromptStatus.None;
                    WriteMessage("\nSe requiere un valor.");
                    continue;
                }
                string kw = o.Keywords.Match(text);
                if (kw != null) { text = kw; return PromptStatus.Keyword; }
                string err = parse(text);
                if (err == null) return PromptStatus.OK;
                WriteMessage(err);
            }
        }

        private static bool TryNumber(string s, out double v) =>
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);

        private static bool TryPoint(string s, out Point3d p)
        {
            p = Point3d.Origin;
            string[] parts = s.Split(',');
            double[] c = new double[3];
            if (parts.Length < 2 || parts.Length > 3) return false;
            for (int i = 0; i < parts.Length; i++)
                if (!TryNumber(parts[i].Trim(), out c[i])) return false;
            p = new Point3d(c[0], c[1], c[2]);
            return true;
        }

        private static string Limits(double v, PromptNumericalOptions o)
        {
            if (!o.AllowNegative && v < 0) return "\nEl valor debe ser positivo.";
            if (!o.AllowZero && v == 0) return "\nEl valor debe ser distinto de cero.";
            return null;
        }

        public PromptPointResult GetPoint(PromptPointOptions options) => GetCorner(options);

        public PromptPointResult GetCorner(PromptCornerOptions options)
        {
            Point3d p = Point3d.Origin;
            string text;
            PromptStatus st = Ask(options, null, options.AllowNone, s => TryPoint(s, out p) ? null : "\nSe requiere un punto (x,y) u opción.", out text);
            return new PromptPointResult(st, st == PromptStatus.OK ? null : text, p);
        }

        private static PromptDoubleResult Numeric(PromptStatus st, string text, double v, bool useDef = false, double def = 0)
        {
            if (st == PromptStatus.None && useDef) return new PromptDoubleResult(PromptStatus.OK, null, def);
            return new PromptDoubleResult(st, st == PromptStatus.OK ? null : text, v);
        }

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            double v = 0;
            string text;
            PromptStatus st = Ask(options, options.UseDefaultValue ? options.DefaultValue.ToString("0.####", CultureInfo.InvariantCulture) : null, options.UseDefaultValue,
                s => !TryNumber(s, out v) ? "\nSe requiere un número u opción." : Limits(v, options), out text);
            return Numeric(st, text, v, options.UseDefaultValue, options.DefaultValue);
        }

        /// <summary>A number, or a point and then a second point: their distance.</summary>
        public PromptDoubleResult GetDistance(PromptDistanceOptions options)
        {
            double v = 0;
            string text;
            PromptStatus st = Ask(options, null, false, s =>
            {
                Point3d p;
                if (TryNumber(s, out v)) return null;
                if (!TryPoint(s, out p)) return "\nSe requiere una distancia, un punto u opción.";
                PromptPointResult r = GetPoint(new PromptPointOptions("\nEspecifique segundo punto: "));
                if (r.Status != PromptStatus.OK) return "\nSe requiere un segundo punto.";
                v = p.DistanceTo(r.Value);
                return null;
            }, out text);
            return Numeric(st, text, v);
        }

        /// <summary>An angle typed in degrees (counterclockwise from east), or a point seen from the base point; the value is in radians.</summary>
        public PromptDoubleResult GetAngle(PromptAngleOptions options)
        {
            double v = 0;
            string text;
            PromptStatus st = Ask(options, null, false, s =>
            {
                Point3d p;
                if (TryNumber(s, out v)) v = v * Math.PI / 180;
                else if (options.UseBasePoint && TryPoint(s, out p)) v = new Vector2d(p.X - options.BasePoint.X, p.Y - options.BasePoint.Y).Angle;
                else return "\nSe requiere un ángulo u opción.";
                return null;
            }, out text);
            return Numeric(st, text, v);
        }

        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            int v = 0;
            string text;
            PromptStatus st = Ask(options, options.UseDefaultValue ? options.DefaultValue.ToString(CultureInfo.InvariantCulture) : null, options.UseDefaultValue, s =>
            {
                if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) return "\nSe requiere un número entero u opción.";
                if (v < options.LowerLimit || v > options.UpperLimit) return "\nSe requiere un entero entre " + options.LowerLimit + " y " + options.UpperLimit + ".";
                return Limits(v, options);
            }, out text);
            if (st == PromptStatus.None && options.UseDefaultValue) return new PromptIntegerResult(PromptStatus.OK, null, options.DefaultValue);
            return new PromptIntegerResult(st, st == PromptStatus.OK ? null : text, v);
        }

        /// <summary>The answer line (up to the first space unless AllowSpaces); keywords are not matched.</summary>
        public PromptResult GetString(PromptStringOptions options)
        {
            string s = AcadStub.Input.Next(options.Message);
            if (s == null) return new PromptResult(PromptStatus.Cancel, null);
            return new PromptResult(PromptStatus.OK, options.AllowSpaces ? s.Trim() : s.Trim().Split(' ')[0]);
        }

        /// <summary>A keyword (StringResult = its global name); an empty line gives the default keyword, or None when allowed.</summary>
        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            string def = options.Keywords.Default;
            string text;
            PromptStatus st = Ask(options, def, def != null || options.AllowNone, s => "\nOpción no válida.", out text);
            if (st == PromptStatus.Keyword) return new PromptResult(PromptStatus.OK, text);
            if (st == PromptStatus.None && def != null) return new PromptResult(PromptStatus.OK, def);
            return new PromptResult(st, st == PromptStatus.Cancel ? null : "");
        }

        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));

        /// <summary>An entity named by its handle (hex).</summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            ObjectId id = ObjectId.Null;
            string text;
            PromptStatus st = Ask(options, null, false, s =>
            {
                Entity e = ByHandle(s);
                if (e == null) return "\nNo se encontró ninguna entidad.";
                id = e.ObjectId;
                return null;
            }, out text);
            return new PromptEntityResult(st, st == PromptStatus.OK ? null : text, id);
        }

        private Entity ByHandle(string hex) =>
            long.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long h) ? Document.Database.Find(h) as Entity : null;

        private IEnumerable<Entity> ModelSpace()
        {
            Database db = Document.Database;
            foreach (ObjectId id in (BlockTableRecord)((BlockTable)db.BlockTableId.obj)[BlockTableRecord.ModelSpace].obj)
                yield return (Entity)id.obj;
        }

        private static PromptSelectionResult Result(IEnumerable<Entity> ents)
        {
            List<ObjectId> ids = ents.Select(e => e.ObjectId).ToList();
            return ids.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        /// <summary>
        /// Scans model space only, unlike AutoCAD's SelectAll, which also takes entities from paper
        /// space layouts unless the filter restricts the layout.
        /// </summary>
        public PromptSelectionResult SelectAll(SelectionFilter filter) => Result(ModelSpace().Where(filter.Matches));

        /// <summary>One answer line: handles (hex) separated by spaces or commas, or ALL; the filter then applies, and SingleOnly keeps the first.</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            string s = AcadStub.Input.Next(options.MessageForAdding ?? "\nDesignar objetos: ");
            if (s == null) return new PromptSelectionResult(PromptStatus.Cancel, null);
            List<Entity> found = new List<Entity>();
            if (s.Trim().Equals("ALL", StringComparison.OrdinalIgnoreCase) || s.Trim().Equals("TODO", StringComparison.OrdinalIgnoreCase))
                found.AddRange(ModelSpace());
            else
                foreach (string h in s.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Entity e = ByHandle(h);
                    if (e == null) WriteMessage("\nNo se encontró la entidad {0}.", h);
                    else if (!found.Contains(e)) found.Add(e);
                }
            List<Entity> kept = found.Where(e => filter == null || filter.Matches(e)).ToList();
            WriteMessage("\n{0} encontrado(s)" + (kept.Count < found.Count ? ", {1} filtrado(s)" : "") + "\n", found.Count, found.Count - kept.Count);
            return Result(options.SingleOnly ? kept.Take(1) : kept);
        }

        /// <summary>The entities whose extents lie inside or cross the polygon.</summary>
        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon, SelectionFilter filter) =>
            Result(ModelSpace().Where(e => filter.Matches(e) && Crosses(e, polygon)));

        /// <summary>
        /// Tests the entity's extent box, not its geometry, so a diagonal line whose box meets the
        /// polygon is picked even where the line itself stays outside it, unlike AutoCAD, which
        /// tests the drawn geometry; an entity whose extents throw is never picked.
        /// </summary>
        private static bool Crosses(Entity e, Point3dCollection pg)
        {
            Extents3d x;
            try { x = e.GeometricExtents; } catch (Autodesk.AutoCAD.Runtime.Exception) { return false; }
            double x0 = x.MinPoint.X, y0 = x.MinPoint.Y, x1 = x.MaxPoint.X, y1 = x.MaxPoint.Y;
            Point2d[] box = { new Point2d(x0, y0), new Point2d(x1, y0), new Point2d(x1, y1), new Point2d(x0, y1) };
            Point2d[] poly = pg.Select(p => new Point2d(p.X, p.Y)).ToArray();
            if (poly.Any(p => p.X >= x0 && p.X <= x1 && p.Y >= y0 && p.Y <= y1)) return true;
            if (box.Any(b => Inside(poly, b))) return true;
            for (int i = 0; i < poly.Length; i++)
                for (int j = 0; j < 4; j++)
                    if (Cross(poly[i], poly[(i + 1) % poly.Length], box[j], box[(j + 1) % 4])) return true;
            return false;
        }

        private static bool Inside(Point2d[] poly, Point2d p)
        {
            bool c = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y) && p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    c = !c;
            return c;
        }

        private static double Side(Point2d a, Point2d b, Point2d c) => Math.Sign((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X));

        private static bool Cross(Point2d a, Point2d b, Point2d c, Point2d d) =>
            Side(a, b, c) * Side(a, b, d) <= 0 && Side(c, d, a) * Side(c, d, b) <= 0
            && Math.Max(a.X, b.X) >= Math.Min(c.X, d.X) && Math.Max(c.X, d.X) >= Math.Min(a.X, b.X)
            && Math.Max(a.Y, b.Y) >= Math.Min(c.Y, d.Y) && Math.Max(c.Y, d.Y) >= Math.Min(a.Y, b.Y);
    }
}
