// Stand-in for ACadSharp's document model (CadDocument, header, tables, entities): only what DwgMergeUtils uses, kept in memory.
using ACadSharp.Entities;
using ACadSharp.Objects;
using ACadSharp.Tables;
using System;
using System.Collections;
using System.Collections.Generic;
using CSMath;
using System.Linq;

namespace ACadSharp
{
    public enum ACadVersion
    {
        AC1024 = 24
    }

    public class CadHeader
    {
        public ACadVersion Version { get; set; } = ACadVersion.AC1024;
    }

    public abstract class CadObject
    {
        public virtual object Clone() => MemberwiseClone();
    }

    public class CadDocument
    {
        public CadHeader Header { get; } = new CadHeader();
        /// <summary>
        /// Every table starts empty in this stub and holds only entries added or read later.
        /// ACadSharp's CadDocument constructor instead creates default entries such as layer "0"
        /// and the "Standard" text and dimension styles.
        /// </summary>
        public Table<Layer> Layers { get; } = new Table<Layer>();
        public Table<LineType> LineTypes { get; } = new Table<LineType>();
        public Table<TextStyle> TextStyles { get; } = new Table<TextStyle>();
        public Table<DimensionStyle> DimensionStyles { get; } = new Table<DimensionStyle>();
        public Table<MLineStyle> MLineStyles { get; } = new Table<MLineStyle>();
        public List<Entity> Entities { get; } = new List<Entity>();
    }
}

namespace ACadSharp.Tables
{
    public abstract class TableEntry : CadObject
    {
        public string Name { get; set; }
    }

    public class Layer : TableEntry { }
    public class LineType : TableEntry { }
    public class TextStyle : TableEntry { }
    public class DimensionStyle : TableEntry { }

    public class Table<T> : IEnumerable<T> where T : TableEntry, new()
    {
        private readonly List<T> _entries = new List<T>();

        public T this[string name] => _entries.First(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        public bool Contains(string name) => _entries.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        public void Add(T entry)
        {
            if (Contains(entry.Name))
            {
                throw new ArgumentException("表中已有同名项：" + entry.Name);
            }
            _entries.Add(entry);
        }

        internal T GetOrAdd(string name)
        {
            if (!Contains(name))
            {
                _entries.Add(new T { Name = name });
            }
            return this[name];
        }

        public IEnumerator<T> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace ACadSharp.Objects
{
    public class MLineStyle : ACadSharp.Tables.TableEntry { }
}

namespace ACadSharp.Entities
{
    public abstract class Entity : CadObject
    {
        public Layer Layer { get; set; } = new Layer { Name = "0" };
    }

    public interface IVertex
    {
        XYZ Location { get; set; }
    }

    public class Vertex : IVertex
    {
        public XYZ Location { get; set; }
    }

    public interface IPolyline
    {
        IEnumerable<IVertex> Vertices { get; }
    }

    public class Polyline : Entity, IPolyline
    {
        public List<Vertex> Vertices { get; set; } = new List<Vertex>();

        IEnumerable<IVertex> IPolyline.Vertices => Vertices;

        public override object Clone()
        {
            var clone = (Polyline)base.Clone();
            clone.Vertices = Vertices.Select(v => new Vertex { Location = v.Location }).ToList();
            return clone;
        }
    }

    public class TextEntity : Entity
    {
        public XYZ InsertPoint { get; set; }
        public string Value { get; set; }
    }

    public class Point : Entity
    {
        public XYZ Location { get; set; }
    }

    public class Line : Entity
    {
        public XYZ StartPoint { get; set; }
        public XYZ EndPoint { get; set; }
    }

    public class Circle : Entity
    {
        public XYZ Center { get; set; }
        public double Radius { get; set; }
    }

    public class Arc : Circle { }

    public class Ellipse : Entity
    {
        public XYZ Center { get; set; }
    }

    public class MText : Entity
    {
        public XYZ InsertPoint { get; set; }
        public TextStyle Style { get; set; } = new TextStyle { Name = "Standard" };
        public string Value { get; set; }
    }

    public class Insert : Entity
    {
        public XYZ InsertPoint { get; set; }
    }

    public class Dimension : Entity
    {
        public DimensionStyle Style { get; set; } = new DimensionStyle { Name = "Standard" };
        public XYZ InsertionPoint { get; set; }
        public XYZ DefinitionPoint { get; set; }
        public XYZ TextMiddlePoint { get; set; }
    }

    public class Solid : Entity
    {
        public XYZ FirstCorner { get; set; }
        public XYZ SecondCorner { get; set; }
        public XYZ ThirdCorner { get; set; }
        public XYZ FourthCorner { get; set; }
    }

    public class Spline : Entity
    {
        public List<XYZ> ControlPoints { get; set; } = new List<XYZ>();

        public override object Clone()
        {
            var clone = (Spline)base.Clone();
            clone.ControlPoints = new List<XYZ>(ControlPoints);
            return clone;
        }
    }
}
