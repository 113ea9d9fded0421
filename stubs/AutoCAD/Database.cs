// Stand-in of the AutoCAD .NET API: Autodesk.AutoCAD.DatabaseServices (drawing database, transactions, tables, dictionaries).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1 }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() => Value.ToString("X");
    }

    public struct ObjectId
    {
        internal readonly DBObject obj;
        internal ObjectId(DBObject o) { obj = o; }
        public static ObjectId Null => new ObjectId(null);
        public bool IsNull => obj == null;
        internal bool IsErased => obj != null && obj.erased;
        public Handle Handle => obj == null ? new Handle(0) : obj.Handle;
        public static bool operator ==(ObjectId a, ObjectId b) => a.obj == b.obj;
        public static bool operator !=(ObjectId a, ObjectId b) => a.obj != b.obj;
        public override bool Equals(object o) => o is ObjectId id && id.obj == obj;
        public override int GetHashCode() => obj == null ? 0 : obj.GetHashCode();
    }

    public class DBObject : IDisposable
    {
        internal Database db;
        internal bool erased;
        internal DBDictionary xdict;

        public Database Database => db;
        public Handle Handle { get; internal set; }
        public ObjectId ObjectId => db == null ? ObjectId.Null : new ObjectId(this);
        public bool IsWriteEnabled { get; internal set; } = true;
        public ObjectId ExtensionDictionary => xdict == null || xdict.erased ? ObjectId.Null : xdict.ObjectId;

        /// <summary>eWasOpenForWrite when the object is already open for write (a new object is).</summary>
        public void UpgradeOpen()
        {
            if (IsWriteEnabled) throw new AcException(ErrorStatus.WasOpenForWrite);
            IsWriteEnabled = true;
            db?.TransactionManager.TopTransaction?.Save(this);
        }
        public void DowngradeOpen() { IsWriteEnabled = false; }

        public void CreateExtensionDictionary()
        {
            if (db == null) throw new AcException(ErrorStatus.NotInDatabase);
            if (!ExtensionDictionary.IsNull) return;
            DBDictionary d = new DBDictionary();
            db.Register(d, () => xdict = null);
            xdict = d;
        }

        /// <summary>Erases the object; the open transaction undoes it when aborted.</summary>
        public void Erase()
        {
            if (db == null) throw new AcException(ErrorStatus.NotInDatabase);
            if (erased) return;
            erased = true;
            db.Log(() => erased = false);
        }

        internal virtual object Copy() => MemberwiseClone();

        /// <summary>
        /// This does nothing here, whereas in the library Dispose releases the wrapped native
        /// object and deletes it when it never became database-resident.
        /// </summary>
        public void Dispose() { }
    }

    public class Database
    {
        private long nextHandle = 1;
        private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();

        /// <summary>A new drawing: model space, linetypes ByBlock, ByLayer and Continuous, and layer "0" current.</summary>
        internal Database()
        {
            TransactionManager = new TransactionManager();
            // Only model space is created here, while a new drawing in the library also has paper
            // space and default styles such as the Standard text style.
            BlockTableId = Register(new BlockTable(), null);
            LayerTableId = Register(new LayerTable(), null);
            LinetypeTableId = Register(new LinetypeTable(), null);
            NamedObjectsDictionaryId = Register(new DBDictionary(), null);
            ((BlockTable)BlockTableId.obj).AddRecord(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            LinetypeTable lt = (LinetypeTable)LinetypeTableId.obj;
            foreach (string n in new[] { "ByBlock", "ByLayer", "Continuous" })
                lt.AddRecord(new LinetypeTableRecord { Name = n });
            Clayer = ((LayerTable)LayerTableId.obj).AddRecord(new LayerTableRecord { Name = "0", LinetypeObjectId = lt["Continuous"] });
        }

        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId LinetypeTableId { get; }
        public ObjectId NamedObjectsDictionaryId { get; }
        public ObjectId Clayer { get; set; }
        public double Userr4 { get; set; }
        public int Useri5 { get; set; }
        public string Filename { get; internal set; }

        /// <summary>Makes an object database-resident with a new handle; the open transaction drops it when aborted.</summary>
        internal ObjectId Register(DBObject o, Action unlink)
        {
            if (o.db != null) throw new AcException(ErrorStatus.AlreadyInDb);
            long h = nextHandle++;
            o.db = this;
            o.Handle = new Handle(h);
            objects[h] = o;
            if (unlink != null)
                Log(() => { unlink(); objects.Remove(h); o.erased = true; });
            return o.ObjectId;
        }

        /// <summary>Records how to undo a change, in the innermost open transaction.</summary>
        internal void Log(Action undo)
        {
            TransactionManager.TopTransaction?.undo.Add(undo);
        }

        /// <summary>The live object of a handle, or null.</summary>
        internal DBObject Find(long handle) => objects.TryGetValue(handle, out DBObject o) && !o.erased ? o : null;

        /// <summary>
        /// createIfNotFound and identifier are ignored here: an unknown handle, or one whose object
        /// is erased, throws eUnknownHandle, whereas the library creates an id when
        /// createIfNotFound is true.
        /// </summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier) =>
            Find(objHandle.Value)?.ObjectId ?? throw new AcException(ErrorStatus.UnknownHandle);

        /// <summary>Adds the named linetype to the linetype table (the definition file is not read).</summary>
        public void LoadLineTypeFile(string linetypeName, string filename)
        {
            ((LinetypeTable)LinetypeTableId.obj).AddRecord(new LinetypeTableRecord { Name = linetypeName });
        }

    }

    public class TransactionManager
    {
        internal readonly List<Transaction> open = new List<Transaction>();
        internal Transaction TopTransaction => open.LastOrDefault();

        public Transaction StartTransaction()
        {
            Transaction t = new Transaction(this);
            open.Add(t);
            return t;
        }
    }

    /// <summary>Commit keeps the changes (handing their undo to the enclosing transaction); Dispose without Commit undoes additions,
    /// erasures and the property changes of objects opened for write.</summary>
    public class Transaction : IDisposable
    {
        private readonly TransactionManager mgr;
        internal readonly List<Action> undo = new List<Action>();
        private readonly HashSet<DBObject> saved = new HashSet<DBObject>();
        private bool done;
        internal Transaction(TransactionManager mgr) { this.mgr = mgr; }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            if (id.IsNull) throw new AcException(ErrorStatus.NullObjectId);
            if (id.IsErased) throw new AcException(ErrorStatus.WasErased);
            id.obj.IsWriteEnabled = mode == OpenMode.ForWrite;
            if (mode == OpenMode.ForWrite) Save(id.obj);
            return id.obj;
        }

        /// <summary>Keeps the object's state as first opened for write, to put it back if the transaction is aborted.</summary>
        internal void Save(DBObject o)
        {
            if (!saved.Add(o)) return;
            object copy = o.Copy();
            undo.Add(() =>
            {
                for (Type t = o.GetType(); t != null; t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(o, f.GetValue(copy));
            });
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            // This only checks residency, because undoing the addition was already logged when the
            // object was registered; the library instead hands the object to the transaction here
            // so that it is closed on commit or abort.
            if (obj.db == null) throw new AcException(ErrorStatus.NotInDatabase);
        }

        public void Commit()
        {
            done = true;
            int i = mgr.open.IndexOf(this);
            mgr.open.Remove(this);
            if (i > 0) mgr.open[i - 1].undo.AddRange(undo);
        }

        public void Dispose()
        {
            if (done) return;
            done = true;
            mgr.open.Remove(this);
            for (int i = undo.Count - 1; i >= 0; i--) undo[i]();
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> records = new List<ObjectId>();

        private IEnumerable<ObjectId> Live => records.Where(r => !r.IsErased);

        private ObjectId Find(string key) => Live.FirstOrDefault(r => string.Equals(((SymbolTableRecord)r.obj).Name, key, StringComparison.OrdinalIgnoreCase));

        public bool Has(string key) => !Find(key).IsNull;

        /// <summary>The record of that name (any case); eKeyNotFound when there is none.</summary>
        public ObjectId this[string key] => Has(key) ? Find(key) : throw new AcException(ErrorStatus.KeyNotFound);

        internal ObjectId AddRecord(SymbolTableRecord rec)
        {
            if (Has(rec.Name)) throw new AcException(ErrorStatus.DuplicateRecordName);
            ObjectId id = db.Register(rec, () => records.Remove(rec.ObjectId));
            records.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => Live.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockTable : SymbolTable
    {
    }

    public class LayerTable : SymbolTable
    {
        /// <summary>Adds the layer; one without a linetype gets Continuous.</summary>
        public ObjectId Add(LayerTableRecord value)
        {
            if (value.LinetypeObjectId.IsNull) value.LinetypeObjectId = ((SymbolTable)db.LinetypeTableId.obj)["Continuous"];
            return AddRecord(value);
        }
    }

    public class LinetypeTable : SymbolTable
    {
    }

    public class LinetypeTableRecord : SymbolTableRecord
    {
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public string Description { get; set; } = "";
        public bool IsOff { get; set; }
        public bool IsFrozen { get; set; }
        public ObjectId LinetypeObjectId { get; set; }
        public LineWeight LineWeight { get; set; } = LineWeight.ByLineWeightDefault;
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        private readonly List<ObjectId> entities = new List<ObjectId>();

        /// <summary>Adds the entity to the database, owned by this record.</summary>
        public ObjectId AppendEntity(Entity entity)
        {
            entity.OnAppend(db);
            ObjectId id = db.Register(entity, () => entities.Remove(entity.ObjectId));
            entities.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => entities.Where(e => !e.IsErased).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct DBDictionaryEntry
    {
        internal DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        private readonly List<DBDictionaryEntry> entries = new List<DBDictionaryEntry>();

        private int IndexOf(string key) => entries.FindIndex(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase) && !e.Value.IsErased);

        public bool Contains(string searchKey) => IndexOf(searchKey) >= 0;

        public ObjectId GetAt(string entryName)
        {
            int i = IndexOf(entryName);
            if (i < 0) throw new AcException(ErrorStatus.KeyNotFound);
            return entries[i].Value;
        }

        /// <summary>Adds the object under the key; an object already there is erased and replaced.</summary>
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            int i = IndexOf(searchKey);
            if (i >= 0)
            {
                DBObject old = entries[i].Value.obj;
                old.Erase();
                entries.RemoveAt(i);
                db.Log(() => entries.Add(new DBDictionaryEntry(searchKey, old.ObjectId)));
            }
            ObjectId id = db.Register(newValue, () => entries.RemoveAll(e => e.Value.obj == newValue));
            entries.Add(new DBDictionaryEntry(searchKey, id));
            return id;
        }

        public ObjectId Remove(string key)
        {
            ObjectId id = GetAt(key);
            DBDictionaryEntry e = entries[IndexOf(key)];
            entries.Remove(e);
            db.Log(() => entries.Add(e));
            return id;
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator() => entries.Where(e => !e.Value.IsErased).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Xrecord : DBObject
    {
        private TypedValue[] data = new TypedValue[0];

        /// <summary>A copy of the stored values; stored values take the type their group code stands for.</summary>
        public ResultBuffer Data
        {
            get => new ResultBuffer(data);
            set => data = value.AsArray().Select(tv => new TypedValue(tv.TypeCode, DxfValue(tv.TypeCode, tv.Value))).ToArray();
        }

        private static object DxfValue(int code, object v)
        {
            if (v == null || v is string || v is byte[]) return v;
            if ((code >= 60 && code <= 79) || (code >= 170 && code <= 179) || (code >= 270 && code <= 289) || (code >= 370 && code <= 409) || (code >= 1060 && code <= 1070))
                return Convert.ToInt16(v);
            if ((code >= 90 && code <= 99) || (code >= 420 && code <= 459) || code == 1071)
                return Convert.ToInt32(v);
            if ((code >= 38 && code <= 59) || (code >= 140 && code <= 149) || (code >= 460 && code <= 469) || (code >= 1040 && code <= 1042))
                return Convert.ToDouble(v);
            return v;
        }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
        public override string ToString() => "(" + TypeCode + "," + Value + ")";
    }

    public class ResultBuffer : IEnumerable, IDisposable
    {
        private readonly List<TypedValue> values = new List<TypedValue>();
        public ResultBuffer(params TypedValue[] values) { this.values.AddRange(values); }
        public void Add(TypedValue value) { values.Add(value); }
        public TypedValue[] AsArray() => values.ToArray();
        public override string ToString() => "(" + string.Concat(values) + ")";
        public ResultBufferEnumerator GetEnumerator() => new ResultBufferEnumerator(values.ToArray());
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public class ResultBufferEnumerator : IEnumerator
    {
        private readonly TypedValue[] values;
        private int i = -1;
        internal ResultBufferEnumerator(TypedValue[] v) { values = v; }
        public TypedValue Current => values[i];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++i < values.Length;
        public void Reset() { i = -1; }
    }

    public enum DxfCode
    {
        Operator = -4, Start = 0, Text = 1, LayerName = 8, Elevation = 38, Thickness = 39, Int32 = 90,
        Subclass = 100, ControlString = 102, BinaryChunk = 310, LayoutName = 410,
    }

    public enum LineWeight { ByLineWeightDefault = -3, ByLayer = -1 }

    public static class SymbolUtilityServices
    {
        /// <summary>Throws eInvalidInput for a name AutoCAD would refuse for a symbol table record.</summary>
        public static void ValidateSymbolName(string name, bool allowVerticalBar)
        {
            if (string.IsNullOrEmpty(name) || name.Length > 255 || name != name.Trim()
                || name.IndexOfAny((allowVerticalBar ? "<>/\\\":;?*=`," : "<>/\\\":;?*|=`,").ToCharArray()) >= 0)
                throw new AcException(ErrorStatus.InvalidInput);
        }
    }

    /// <summary>A view of the drawing (there is no screen: setting it changes nothing seen).</summary>
    public class ViewTableRecord
    {
        public Autodesk.AutoCAD.Geometry.Point2d CenterPoint { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
    }
}
