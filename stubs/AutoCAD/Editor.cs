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
    public enum PromptStatus { OK = 5100, None = 5000, Cancel = -5002, Error = -5001, Keyword = -5005, Modeless = 5027, Other = 5028 }

    public class Keyword
    {
        internal Keyword(string global, string local, string display) { GlobalName = global; LocalName = local; DisplayName = display; }
        public string GlobalName { get; }
        public string LocalName { get; }
        public string DisplayName { get; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
    }

    public class KeywordCollection : IEnumerable<Keyword>
    {
        private readonly List<Keyword> list = new List<Keyword>();
        public int Count => list.Count;
        public Keyword this[int index] => list[index];
        /// <summary>Global name of the keyword an empty answer gives.</summary>
        public string Default { get; set; }
        public void Add(string globalAndLocalName) { Add(globalAndLocalName, globalAndLocalName, globalAndLocalName); }
        public void Add(string globalName, string localName) { Add(globalName, localName, localName); }
        public void Add(string globalName, string localName, string displayName) { list.Add(new Keyword(globalName, localName, displayName)); }
        public void Clear() { list.Clear(); }

        public string GetDisplayString(bool showNoDefault) =>
            list.Count == 0 ? "" : "[" + string.Join("/", list.Where(k => k.Visible).Select(k => k.DisplayName)) + "]";

        /// <summary>Global name of the keyword the answer names: in full (any case), or by a prefix of one local name only.</summary>
        internal string Match(string s)
        {
            IEnumerable<Keyword> ks = list.Where(k => k.Enabled);
            Keyword k1 = ks.FirstOrDefault(k => Eq(k.LocalName, s) || Eq(k.GlobalName, s) || Eq(k.DisplayName, s) || Eq("_" + k.GlobalName, s));
            if (k1 != null) return k1.GlobalName;
            List<Keyword> m = ks.Where(k => k.LocalName.StartsWith(s, StringComparison.OrdinalIgnoreCase)).ToList();
            return m.Count == 1 ? m[0].GlobalName : null;
        }

        private static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        public IEnumerator<Keyword> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; } = true;
        public bool AllowArbitraryInput { get; set; }
    }

    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
        public bool AllowSpaces { get; set; }
        public string DefaultValue { get; set; } = "";
        public bool UseDefaultValue { get; set; }
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
    }

    public abstract class PromptNumericalOptions : PromptOptions
    {
        protected PromptNumericalOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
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

    public class PromptDistanceOptions : PromptNumericalOptions
    {
        public PromptDistanceOptions(string message) : base(message) { }
        public double DefaultValue { get; set; }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public bool UseDashedLine { get; set; }
        public bool Only2d { get; set; }
    }

    public class PromptAngleOptions : PromptOptions
    {
        public PromptAngleOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public bool AllowZero { get; set; } = true;
        public bool UseDefaultValue { get; set; }
        /// <summary>In radians.</summary>
        public double DefaultValue { get; set; }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public bool UseDashedLine { get; set; }
    }

    public class PromptCornerOptions : PromptOptions
    {
        public PromptCornerOptions(string message, Point3d basePoint) : base(message) { BasePoint = basePoint; }
        public Point3d BasePoint { get; set; }
        public bool AllowNone { get; set; }
        public bool UseDashedLine { get; set; }
        public bool LimitsChecked { get; set; }
    }

    public class PromptPointOptions : PromptCornerOptions
    {
        public PromptPointOptions(string message) : base(message, Point3d.Origin) { }
        public bool UseBasePoint { get; set; }
    }

    public class PromptEntityOptions : PromptOptions
    {
        internal string reject = "\nEntidad no válida.";
        internal readonly List<Tuple<Type, bool>> allowed = new List<Tuple<Type, bool>>();
        public PromptEntityOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public bool AllowObjectOnLockedLayer { get; set; }
        public void SetRejectMessage(string message) { reject = message; }
        public void AddAllowedClass(Type type, bool exactMatch) { allowed.Add(Tuple.Create(type, exactMatch)); }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
        public string MessageForRemoval { get; set; }
        public bool SingleOnly { get; set; }
        public bool SinglePickInSpace { get; set; }
        public bool AllowDuplicates { get; set; }
        public bool RejectObjectsOnLockedLayers { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string text) { Status = status; StringResult = text; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
        public override string ToString() => "(" + Status + "," + StringResult + ")";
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
        internal PromptEntityResult(PromptStatus s, string text, ObjectId id, Point3d p) : base(s, text) { ObjectId = id; PickedPoint = p; }
        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
    }

    public class SelectedObject
    {
        public SelectedObject(ObjectId id) { ObjectId = id; }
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

    /// <summary>A list of DXF-coded conditions: 0 type, 8 layer, 6 linetype, 1 text, 2 block, 62 colour, 38/39/40/70 numbers, -4 groups and relational operators.</summary>
    public class SelectionFilter
    {
        private readonly TypedValue[] values;
        public SelectionFilter(TypedValue[] value) { values = value ?? new TypedValue[0]; }
        public TypedValue[] GetFilter() => values;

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
                    if (s.StartsWith("<")) { r.Add(Group(e, ref i, s.Substring(1))); continue; }
                    if (s.EndsWith(">")) break;
                    if (i < values.Length) r.Add(Test(e, values[i++], s));
                    continue;
                }
                r.Add(Test(e, tv, "="));
            }
            switch (op)
            {
                case "OR": return r.Any(x => x);
                case "XOR": return r.Count(x => x) == 1;
                case "NOT": return !r.All(x => x);
                default: return r.All(x => x);
            }
        }

        private static object Field(Entity e, int code)
        {
            switch (code)
            {
                case 0: return e.DxfName;
                case 8: return e.Layer;
                case 6: return e.Linetype;
                case 1: return e is DBText t ? t.TextString : (e as MText)?.Contents;
                case 2: return (e as BlockReference)?.Name;
                case 410: return "Model";
                case 62: return (double)e.ColorIndex;
                case 370: return (double)(int)e.LineWeight;
                case 38: return e is Polyline p ? p.Elevation : (double?)null;
                case 39: return e is Polyline p2 ? p2.Thickness : e is Circle c ? c.Thickness : e is Line l ? l.Thickness : e is Arc a ? a.Thickness : (double?)null;
                case 40: return e is Circle c2 ? c2.Radius : e is Arc a2 ? a2.Radius : e is DBText t2 ? t2.Height : (e as MText)?.TextHeight;
                case 70: return e is Polyline p3 ? (p3.Closed ? 1.0 : 0.0) : (double?)null;
                default: return null;
            }
        }

        private static bool Test(Entity e, TypedValue tv, string op)
        {
            object f = Field(e, tv.TypeCode);
            if (f == null) return false;
            if (f is string s)
            {
                bool m = WcMatch(s, Convert.ToString(tv.Value, CultureInfo.InvariantCulture));
                return op == "=" || op == "*" ? m || op == "*" : !m;
            }
            double x = (double)f, v = Convert.ToDouble(tv.Value, CultureInfo.InvariantCulture);
            switch (op)
            {
                case "*": return true;
                case "=": return x == v;
                case "!=": case "/=": case "<>": return x != v;
                case "<": return x < v;
                case "<=": return x <= v;
                case ">": return x > v;
                case ">=": return x >= v;
                case "&": return ((long)x & (long)v) != 0;
                case "&=": return ((long)x & (long)v) == (long)v;
                default: return false;
            }
        }

        /// <summary>AutoCAD's wildcard match, case-insensitive: # digit, @ letter, . other, * any run, ? one, ~ negates (first) or a [class], ` escapes, ',' separates.</summary>
        internal static bool WcMatch(string s, string pattern)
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
        private ViewTableRecord view = new ViewTableRecord { Height = 100, Width = 100 };

        internal Editor(Document document) { Document = document; }

        public Document Document { get; }
        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        /// <summary>Writes to the console; with parameters the message is a composite format.</summary>
        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Out.Write(parameter != null && parameter.Length > 0 ? string.Format(message, parameter) : message);
        }

        public void SetCurrentView(ViewTableRecord value) { view = value; }
        public ViewTableRecord GetCurrentView() => new ViewTableRecord { CenterPoint = view.CenterPoint, Height = view.Height, Width = view.Width };
        public void Regen() { }
        public void UpdateScreen() { }

        private static string Num(double d) => d.ToString("0.####", CultureInfo.InvariantCulture);

        private static string Compose(string message, KeywordCollection kws, string def)
        {
            string m = message ?? "";
            if (kws != null && kws.Count > 0) m = m.TrimEnd(' ', ':') + " " + kws.GetDisplayString(false);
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
                if (o.AllowArbitraryInput) return PromptStatus.Keyword;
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

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));

        public PromptPointResult GetPoint(PromptPointOptions options) => GetCorner(options);

        public PromptPointResult GetCorner(PromptCornerOptions options)
        {
            Point3d p = Point3d.Origin;
            string text;
            PromptStatus st = Ask(options, null, options.AllowNone, s => TryPoint(s, out p) ? null : "\nSe requiere un punto (x,y) u opción.", out text);
            return new PromptPointResult(st, st == PromptStatus.OK ? null : text, p);
        }

        public PromptDoubleResult GetDouble(string message) => GetDouble(new PromptDoubleOptions(message));

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            double v = 0;
            string text;
            PromptStatus st = Ask(options, options.UseDefaultValue ? Num(options.DefaultValue) : null, options.UseDefaultValue || options.AllowNone,
                s => !TryNumber(s, out v) ? "\nSe requiere un número u opción." : Limits(v, options), out text);
            return Numeric(st, text, v, options.UseDefaultValue, options.DefaultValue);
        }

        private static PromptDoubleResult Numeric(PromptStatus st, string text, double v, bool useDef, double def)
        {
            if (st == PromptStatus.None && useDef) return new PromptDoubleResult(PromptStatus.OK, null, def);
            return new PromptDoubleResult(st, st == PromptStatus.OK ? null : text, v);
        }

        /// <summary>A number, or a point: its distance from the base point (or from a second point asked for).</summary>
        public PromptDoubleResult GetDistance(PromptDistanceOptions options)
        {
            double v = 0;
            string text;
            PromptStatus st = Ask(options, options.UseDefaultValue ? Num(options.DefaultValue) : null, options.UseDefaultValue || options.AllowNone, s =>
            {
                Point3d p;
                if (TryNumber(s, out v)) return Limits(v, options);
                if (!TryPoint(s, out p)) return "\nSe requiere una distancia, un punto u opción.";
                if (options.UseBasePoint) { v = p.DistanceTo(options.BasePoint); return Limits(v, options); }
                PromptPointResult r = GetPoint(new PromptPointOptions("\nEspecifique segundo punto: "));
                if (r.Status != PromptStatus.OK) return "\nSe requiere un segundo punto.";
                v = p.DistanceTo(r.Value);
                return Limits(v, options);
            }, out text);
            return Numeric(st, text, v, options.UseDefaultValue, options.DefaultValue);
        }

        public PromptDoubleResult GetDistance(string message) => GetDistance(new PromptDistanceOptions(message));

        /// <summary>An angle typed in degrees (counterclockwise from east), or a point seen from the base point; the value is in radians.</summary>
        public PromptDoubleResult GetAngle(PromptAngleOptions options)
        {
            double v = 0;
            string text;
            PromptStatus st = Ask(options, options.UseDefaultValue ? Num(options.DefaultValue * 180 / Math.PI) : null, options.UseDefaultValue || options.AllowNone, s =>
            {
                Point3d p;
                if (TryNumber(s, out v)) v = v * Math.PI / 180;
                else if (options.UseBasePoint && TryPoint(s, out p)) v = new Vector2d(p.X - options.BasePoint.X, p.Y - options.BasePoint.Y).Angle;
                else return "\nSe requiere un ángulo u opción.";
                return !options.AllowZero && v == 0 ? "\nEl valor debe ser distinto de cero." : null;
            }, out text);
            return Numeric(st, text, v, options.UseDefaultValue, options.DefaultValue);
        }

        public PromptDoubleResult GetAngle(string message) => GetAngle(new PromptAngleOptions(message));

        public PromptIntegerResult GetInteger(string message) => GetInteger(new PromptIntegerOptions(message));

        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            int v = 0;
            string text;
            PromptStatus st = Ask(options, options.UseDefaultValue ? options.DefaultValue.ToString(CultureInfo.InvariantCulture) : null, options.UseDefaultValue || options.AllowNone, s =>
            {
                if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) return "\nSe requiere un número entero u opción.";
                if (v < options.LowerLimit || v > options.UpperLimit) return "\nSe requiere un entero entre " + options.LowerLimit + " y " + options.UpperLimit + ".";
                return Limits(v, options);
            }, out text);
            if (st == PromptStatus.None && options.UseDefaultValue) return new PromptIntegerResult(PromptStatus.OK, null, options.DefaultValue);
            return new PromptIntegerResult(st, st == PromptStatus.OK ? null : text, v);
        }

        public PromptResult GetString(string message) => GetString(new PromptStringOptions(message));

        /// <summary>The answer line (up to the first space unless AllowSpaces); keywords are not matched.</summary>
        public PromptResult GetString(PromptStringOptions options)
        {
            string prompt = Compose(options.Message, null, options.UseDefaultValue && options.DefaultValue != "" ? options.DefaultValue : null);
            string s = AcadStub.Input.Next(prompt);
            if (s == null) return new PromptResult(PromptStatus.Cancel, null);
            s = options.AllowSpaces ? s.Trim() : s.Trim().Split(' ')[0];
            if (s.Length == 0 && options.UseDefaultValue) s = options.DefaultValue;
            return new PromptResult(PromptStatus.OK, s);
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

        /// <summary>An entity named by its handle (hex); only the allowed classes when some are given.</summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            ObjectId id = ObjectId.Null;
            string text;
            PromptStatus st = Ask(options, null, options.AllowNone, s =>
            {
                Entity e = ByHandle(s);
                if (e == null) return "\nNo se encontró ninguna entidad.";
                if (options.allowed.Count > 0 && !options.allowed.Any(a => a.Item2 ? e.GetType() == a.Item1 : a.Item1.IsInstanceOfType(e)))
                    return options.reject;
                id = e.ObjectId;
                return null;
            }, out text);
            Point3d picked = st == PromptStatus.OK ? ((Entity)id.obj).GeometricExtents.MinPoint : Point3d.Origin;
            return new PromptEntityResult(st, st == PromptStatus.OK ? null : text, id, picked);
        }

        private Entity ByHandle(string hex)
        {
            long h;
            ObjectId id;
            if (!long.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out h)) return null;
            if (!Document.Database.TryGetObjectId(new Handle(h), out id) || id.IsErased) return null;
            return id.obj as Entity;
        }

        private IEnumerable<Entity> ModelSpace()
        {
            Database db = Document.Database;
            BlockTable bt = (BlockTable)db.BlockTableId.obj;
            foreach (ObjectId id in (BlockTableRecord)bt[BlockTableRecord.ModelSpace].obj)
                yield return (Entity)id.obj;
        }

        private static PromptSelectionResult Result(IEnumerable<Entity> ents)
        {
            List<ObjectId> ids = ents.Select(e => e.ObjectId).ToList();
            return ids.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        public PromptSelectionResult SelectAll() => SelectAll(null);

        public PromptSelectionResult SelectAll(SelectionFilter filter) => Result(ModelSpace().Where(e => filter == null || filter.Matches(e)));

        public PromptSelectionResult GetSelection() => GetSelection(new PromptSelectionOptions(), null);
        public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(new PromptSelectionOptions(), filter);
        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);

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

        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon) => SelectCrossingPolygon(polygon, null);

        /// <summary>The entities whose extents lie inside or cross the polygon.</summary>
        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon, SelectionFilter filter) =>
            Result(ModelSpace().Where(e => (filter == null || filter.Matches(e)) && Crosses(e, polygon)));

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
