// Stand-in for the AutoCAD .NET API, Autodesk.AutoCAD.DatabaseServices: in-memory objects of a drawing (block table, block definitions with attribute definitions, block references with attributes) and transactions that drop what they added unless committed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    public enum AnnotativeStates { NotApplicable, False, True }

    public enum DuplicateRecordCloning { Replace }

    public enum DwgVersion { Current }

    public struct ObjectId
    {
        internal ObjectId(DBObject obj)
        {
            Object = obj;
        }

        internal DBObject Object { get; }

        public static ObjectId Null => default;

        public bool IsNull => Object == null;

        public Database Database => Object?.Database;

        /// <summary>
        /// Returns the object with no transaction required, whereas AutoCAD's ObjectId.GetObject
        /// throws when no transaction is active.
        /// </summary>
        public DBObject GetObject(OpenMode mode)
        {
            if (Object == null)
                throw new InvalidOperationException("eNullObjectId");
            Object.OpenedFor = mode;
            return Object;
        }
    }

    public class ObjectIdCollection : List<ObjectId>
    {
    }

    public sealed class IdMapping : IDisposable
    {
        internal Dictionary<DBObject, DBObject> Clones { get; } = new Dictionary<DBObject, DBObject>();

        public void Dispose() => Clones.Clear();
    }

    public class DBObject : IDisposable
    {
        public Database Database { get; internal set; }

        internal IList Owner { get; set; }

        internal OpenMode OpenedFor { get; set; }

        public ObjectId ObjectId => new ObjectId(this);

        public virtual Extents3d? Bounds => null;

        public void DowngradeOpen() => OpenedFor = OpenMode.ForRead;

        public void Dispose() => OpenedFor = OpenMode.ForRead;
    }

    public class Entity : DBObject
    {
        public string Layer { get; set; } = "0";
    }

    public class BlockTable : DBObject, IEnumerable<ObjectId>
    {
        internal List<BlockTableRecord> Records { get; } = new List<BlockTableRecord>();

        internal BlockTableRecord Find(string name) => Records.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        public bool Has(string name) => Find(name) != null;

        public ObjectId this[string name] => (Find(name) ?? throw new KeyNotFoundException("eKeyNotFound: " + name)).ObjectId;

        internal BlockTableRecord Add(string name)
        {
            var record = new BlockTableRecord { Name = name, Database = Database, Owner = Records };
            Records.Add(record);
            return record;
        }

        public IEnumerator<ObjectId> GetEnumerator() => Records.Select(r => r.ObjectId).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        internal const string ModelSpace = "*Model_Space";

        internal List<Entity> Entities { get; } = new List<Entity>();

        internal Extents3d Extents { get; set; }

        public string Name { get; set; }

        public bool IsLayout => Name.StartsWith("*Model_Space", StringComparison.OrdinalIgnoreCase) || Name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase);

        public bool IsAnonymous => Name.StartsWith("*") && !IsLayout;

        public AnnotativeStates Annotative { get; set; } = AnnotativeStates.False;

        public bool HasAttributeDefinitions => Entities.OfType<AttributeDefinition>().Any();

        public ObjectId AppendEntity(Entity entity)
        {
            entity.Database = Database;
            entity.Owner = Entities;
            Entities.Add(entity);
            return entity.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() => Entities.Select(e => e.ObjectId).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockReference : Entity
    {
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
        }

        public Point3d Position { get; set; }

        public ObjectId BlockTableRecord { get; }

        public string Name => ((BlockTableRecord)BlockTableRecord.Object).Name;

        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);

        public double Rotation { get; set; }

        public Matrix3d BlockTransform => new Matrix3d(ScaleFactors, Rotation, Position);

        public AttributeCollection AttributeCollection { get; } = new AttributeCollection();

        public override Extents3d? Bounds
        {
            get
            {
                var e = ((BlockTableRecord)BlockTableRecord.Object).Extents;
                var corners = new[] { e.MinPoint, e.MaxPoint, new Point3d(e.MinPoint.X, e.MaxPoint.Y, 0), new Point3d(e.MaxPoint.X, e.MinPoint.Y, 0) }
                    .Select(p => p.TransformBy(BlockTransform)).ToArray();
                return new Extents3d(new Point3d(corners.Min(p => p.X), corners.Min(p => p.Y), 0), new Point3d(corners.Max(p => p.X), corners.Max(p => p.Y), 0));
            }
        }
    }

    public class AttributeCollection : IEnumerable<AttributeReference>
    {
        private readonly List<AttributeReference> _items = new List<AttributeReference>();

        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            attribute.Owner = _items;
            _items.Add(attribute);
            return attribute.ObjectId;
        }

        public IEnumerator<AttributeReference> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class AttributeDefinition : Entity
    {
        public string Tag { get; set; }
        public string TextString { get; set; } = "";
        public Point3d Position { get; set; }
        public double Rotation { get; set; }
    }

    public class AttributeReference : Entity
    {
        public string Tag { get; set; }
        public string TextString { get; set; } = "";
        public Point3d Position { get; set; }
        public double Rotation { get; set; }

        /// <summary>
        /// Copies only tag, text, layer, position and rotation, while AutoCAD's version also copies
        /// the definition's other text properties such as height and style.
        /// </summary>
        public void SetAttributeFromBlock(AttributeDefinition definition, Matrix3d blockTransform)
        {
            Tag = definition.Tag;
            TextString = definition.TextString;
            Layer = definition.Layer;
            Position = definition.Position.TransformBy(blockTransform);
            Rotation = definition.Rotation + blockTransform.Rotation;
        }

        /// <summary>
        /// Only sets the database, while AutoCAD also recomputes where non-left-justified attribute
        /// text sits.
        /// </summary>
        public void AdjustAlignment(Database db) => Database = db;
    }

    public class ObjectContextCollection
    {
    }

    public class ObjectContextManager
    {
        /// <summary>
        /// Any name gives a new empty collection, while AutoCAD returns the registered collection,
        /// such as the annotation scales.
        /// </summary>
        public ObjectContextCollection GetContextCollection(string name) => new ObjectContextCollection();
    }

    public class Transaction : IDisposable
    {
        private readonly TransactionManager _manager;
        private bool _committed;
        internal List<DBObject> Added { get; } = new List<DBObject>();

        internal Transaction(TransactionManager manager)
        {
            _manager = manager;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode) => id.GetObject(mode);

        public void Commit()
        {
            _committed = true;
            _manager.End(this);
        }

        /// <summary>
        /// An uncommitted end only removes objects added through AddNewlyCreatedDBObject and leaves
        /// property changes in place, unlike an AutoCAD abort, which undoes every change made in
        /// the transaction.
        /// </summary>
        public void Dispose()
        {
            if (_committed) return;
            foreach (var obj in Added)
                obj.Owner?.Remove(obj);
            Added.Clear();
            _manager.End(this);
        }
    }

    public class TransactionManager
    {
        private readonly List<Transaction> _open = new List<Transaction>();

        public Transaction StartTransaction()
        {
            var trans = new Transaction(this);
            _open.Add(trans);
            return trans;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => id.GetObject(mode);

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add && _open.Count > 0)
                _open[_open.Count - 1].Added.Add(obj);
        }

        internal void End(Transaction trans)
        {
            var index = _open.IndexOf(trans);
            if (index < 0) return;
            _open.RemoveAt(index);
            if (index > 0)
                _open[index - 1].Added.AddRange(trans.Added);
        }
    }
}
