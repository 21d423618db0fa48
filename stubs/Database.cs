// Stand-in for ZWCAD's .NET API (ZwSoft.ZwCAD.DatabaseServices): the drawing kept in memory, objects by ObjectId,
// transactions that hand out the objects (no undo).
// ReadDwgFile reads this stand-in's own plain text drawing format, one item a line, fields split by spaces:
//   LAYER <name> <red>,<green>,<blue>                               a layer and its colour
//   PLINE <layer> <closed 0|1> <x>,<y>,<bulge> <x>,<y>,<bulge> ...   a polyline in model space
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    public struct ObjectId
    {
        internal DBObject obj;
        internal ObjectId(DBObject o) { obj = o; }
        public static readonly ObjectId Null = new ObjectId();
    }

    public class ObjectIdCollection : List<ObjectId> { }
    public class DBObjectCollection : List<DBObject> { }

    public class DBObject
    {
        internal ObjectIdCollection reactors = new ObjectIdCollection();
        public Database Database { get; internal set; }
        public long Handle { get; internal set; }
        public ObjectId ObjectId { get { return new ObjectId(this); } }
        public ObjectId Id { get { return ObjectId; } }
        public bool IsErased { get; private set; }
        public ResultBuffer XData { get; set; }
        public void Erase() { IsErased = true; }
        public void UpgradeOpen() { }
        public ObjectIdCollection GetPersistentReactorIds() { return reactors; }

        public ResultBuffer GetXDataForApplication(string appName)
        {
            ResultBuffer rb = null;
            bool inApp = false;
            foreach (TypedValue tv in XData == null ? new TypedValue[0] : XData.AsArray())
            {
                if (tv.TypeCode == 1001) inApp = (string)tv.Value == appName;
                if (inApp) (rb = rb ?? new ResultBuffer()).Add(tv);
            }
            return rb;
        }

        public virtual object Clone()
        {
            DBObject c = (DBObject)MemberwiseClone();
            c.Database = null;
            c.Handle = 0;
            c.IsErased = false;
            c.reactors = new ObjectIdCollection();
            return c;
        }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = typeCode; Value = value; }
        public int TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer
    {
        readonly List<TypedValue> values;
        public ResultBuffer(params TypedValue[] values) { this.values = values.ToList(); }
        public void Add(TypedValue value) { values.Add(value); }
        public TypedValue[] AsArray() { return values.ToArray(); }
    }

    public enum LispDataType { Point2d = 5002, Text = 5005, SelectionSet = 5007 }

    public class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class SymbolTable : DBObject
    {
        internal Dictionary<string, ObjectId> records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        public bool Has(string name) { return records.ContainsKey(name); }
        public ObjectId this[string name] { get { return records[name]; } }
        public ObjectId Add(SymbolTableRecord record)
        {
            records[record.Name] = Database.AddDBObject(record);
            return record.ObjectId;
        }
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public bool IsLocked { get; set; }
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        readonly List<Entity> entities = new List<Entity>();
        public Point3d Origin { get; set; }
        public ObjectId AppendEntity(Entity entity)
        {
            entities.Add(entity);
            return Database.AddDBObject(entity);
        }
        public IEnumerator<ObjectId> GetEnumerator() { return entities.Where(e => !e.IsErased).Select(e => e.ObjectId).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Group : DBObject
    {
        readonly List<DBObject> members = new List<DBObject>();
        public void Append(ObjectId id)
        {
            members.Add(id.obj);
            id.obj.reactors.Add(ObjectId);
        }
        public void Append(ObjectIdCollection ids) { ids.ForEach(Append); }
        public ObjectId[] GetAllEntityIds() { return members.Where(o => !o.IsErased).Select(o => o.ObjectId).ToArray(); }
    }

    public class Transaction : IDisposable
    {
        readonly Database db;
        internal Transaction(Database db) { this.db = db; }
        /// <summary>
        /// The mode is not read and the stored object itself comes back, even when it is erased, so
        /// writing to an object opened ForRead does not throw here, unlike ZWCAD, which reports
        /// eNotOpenForWrite, and gives eWasErased for erased objects.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            if (id.obj == null) throw new InvalidOperationException("eNullObjectId");
            return id.obj;
        }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { if (add) db.AddDBObject(obj); }
        /// <summary>
        /// Commit and Dispose do nothing, so edits stay in place even when a transaction ends
        /// without Commit, unlike ZWCAD, where disposing an uncommitted transaction rolls its
        /// changes back.
        /// </summary>
        public void Commit() { }
        public void Dispose() { }
    }

    public class TransactionManager
    {
        readonly Database db;
        internal TransactionManager(Database db) { this.db = db; }
        public Transaction StartTransaction() { return new Transaction(db); }
    }

    public class Database : IDisposable
    {
        internal readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            BlockTableId = AddDBObject(new BlockTable());
            LayerTableId = AddDBObject(new LayerTable());
            Blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            Layers.Add(new LayerTableRecord { Name = "0" });
        }

        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public TransactionManager TransactionManager { get; }
        BlockTable Blocks { get { return (BlockTable)BlockTableId.obj; } }
        LayerTable Layers { get { return (LayerTable)LayerTableId.obj; } }
        BlockTableRecord ModelSpace { get { return (BlockTableRecord)Blocks[BlockTableRecord.ModelSpace].obj; } }

        /// <summary>Makes the object (and a block reference's attributes) part of this drawing, with a new handle.</summary>
        public ObjectId AddDBObject(DBObject obj)
        {
            if (obj.Database == null)
            {
                obj.Database = this;
                obj.Handle = objects.Count + 1;
                objects[obj.Handle] = obj;
                (obj as BlockReference)?.AttributeCollection.items.ForEach(a => AddDBObject(a));
            }
            return obj.ObjectId;
        }

        public void ReadDwgFile(string fileName, FileShare share, bool allowCPConversion, string password)
        {
            foreach (string[] f in File.ReadAllLines(fileName).Select(l => l.Split(' ')))
            {
                if (f[0] == "LAYER")
                {
                    byte[] rgb = f[2].Split(',').Select(byte.Parse).ToArray();
                    Layers.Add(new LayerTableRecord { Name = f[1], Color = Color.FromRgb(rgb[0], rgb[1], rgb[2]) });
                }
                else if (f[0] == "PLINE")
                {
                    Polyline pl = new Polyline { Layer = f[1], Closed = f[2] == "1" };
                    for (int i = 3; i < f.Length; i++)
                    {
                        double[] v = f[i].Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                        pl.AddVertexAt(i - 3, new Point2d(v[0], v[1]), v[2], 0, 0);
                    }
                    ModelSpace.AppendEntity(pl);
                }
            }
        }

        /// <summary>Defines a block of the source's model space and brings the source's layers that this drawing lacks.</summary>
        public ObjectId Insert(string blockName, Database source, bool preserveSourceDatabase)
        {
            BlockTableRecord btr = new BlockTableRecord { Name = blockName };
            ObjectId id = Blocks.Add(btr);
            foreach (ObjectId e in source.ModelSpace) btr.AppendEntity((Entity)e.obj.Clone());
            foreach (ObjectId l in source.Layers.records.Values)
                if (!Layers.Has(((LayerTableRecord)l.obj).Name)) Layers.Add((LayerTableRecord)l.obj.Clone());
            return id;
        }

        public void Dispose() { }
    }
}
