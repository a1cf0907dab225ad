// Stand-in for ACadSharp.IO's DwgReader/DwgWriter: DWG can't be had, so a drawing is kept in a plain text form
// (first line "ACADSHARP <version>", then "LAYER|LTYPE|TEXTSTYLE|DIMSTYLE|MLINESTYLE<TAB>name" lines,
// then one line per entity: "<type><TAB><layer><TAB>Property=value..."; points as "x,y,z", point lists joined by ';').
using ACadSharp.Entities;
using ACadSharp.Tables;
using CSMath;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ACadSharp.IO
{
    public static class DwgReader
    {
        /// <summary>
        /// Parses the line-based text layout described above rather than binary DWG as ACadSharp's
        /// DwgReader does. A file whose first line lacks the "ACADSHARP " header throws
        /// InvalidDataException.
        /// </summary>
        public static CadDocument Read(string file)
        {
            var lines = File.ReadAllLines(file, Encoding.UTF8);
            if (lines.Length == 0 || !lines[0].StartsWith("ACADSHARP "))
            {
                throw new InvalidDataException("不是可读取的图纸文件：" + file);
            }
            var doc = new CadDocument();
            doc.Header.Version = (ACadVersion)Enum.Parse(typeof(ACadVersion), lines[0].Substring(10).Trim());
            foreach (var line in lines.Skip(1).Where(l => l.Length > 0))
            {
                var parts = line.Split('\t');
                switch (parts[0])
                {
                    case "LAYER": doc.Layers.GetOrAdd(parts[1]); break;
                    case "LTYPE": doc.LineTypes.GetOrAdd(parts[1]); break;
                    case "TEXTSTYLE": doc.TextStyles.GetOrAdd(parts[1]); break;
                    case "DIMSTYLE": doc.DimensionStyles.GetOrAdd(parts[1]); break;
                    case "MLINESTYLE": doc.MLineStyles.GetOrAdd(parts[1]); break;
                    default: doc.Entities.Add(ReadEntity(doc, parts)); break;
                }
            }
            return doc;
        }

        private static Entity ReadEntity(CadDocument doc, string[] parts)
        {
            var type = typeof(Entity).Assembly.GetType("ACadSharp.Entities." + parts[0]) ?? throw new InvalidDataException("未知图元：" + parts[0]);
            var entity = (Entity)Activator.CreateInstance(type);
            entity.Layer = doc.Layers.GetOrAdd(parts[1]);
            foreach (var field in parts.Skip(2))
            {
                var index = field.IndexOf('=');
                var property = type.GetProperty(field.Substring(0, index));
                var text = field.Substring(index + 1);
                var t = property.PropertyType;
                object value = t == typeof(XYZ) ? XYZ.Parse(text)
                    : t == typeof(double) ? double.Parse(text, CultureInfo.InvariantCulture)
                    : t == typeof(List<XYZ>) ? text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(XYZ.Parse).ToList()
                    : t == typeof(List<Vertex>) ? text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => new Vertex { Location = XYZ.Parse(p) }).ToList()
                    : t == typeof(TextStyle) ? new TextStyle { Name = text }
                    : t == typeof(DimensionStyle) ? new DimensionStyle { Name = text }
                    : text;
                property.SetValue(entity, value);
            }
            if (entity is MText mtext)
            {
                mtext.Style = doc.TextStyles.GetOrAdd(mtext.Style.Name);
            }
            else if (entity is Dimension dimension)
            {
                dimension.Style = doc.DimensionStyles.GetOrAdd(dimension.Style.Name);
            }
            return entity;
        }
    }

    public static class DwgWriter
    {
        /// <summary>
        /// Writes the same text layout instead of a DWG file. It emits the header version, the
        /// table names and, for each entity, its layer plus every public writable property that is
        /// not null.
        /// </summary>
        public static void Write(string file, CadDocument document)
        {
            var lines = new List<string> { "ACADSHARP " + document.Header.Version };
            lines.AddRange(document.Layers.Select(p => "LAYER\t" + p.Name));
            lines.AddRange(document.LineTypes.Select(p => "LTYPE\t" + p.Name));
            lines.AddRange(document.TextStyles.Select(p => "TEXTSTYLE\t" + p.Name));
            lines.AddRange(document.DimensionStyles.Select(p => "DIMSTYLE\t" + p.Name));
            lines.AddRange(document.MLineStyles.Select(p => "MLINESTYLE\t" + p.Name));
            foreach (var entity in document.Entities)
            {
                var fields = entity.GetType().GetProperties()
                    .Where(p => p.CanWrite && p.Name != nameof(Entity.Layer) && p.GetValue(entity) != null)
                    .Select(p => p.Name + "=" + Format(p.GetValue(entity)));
                lines.Add(string.Join("\t", new[] { entity.GetType().Name, entity.Layer.Name }.Concat(fields)));
            }
            File.WriteAllLines(file, lines, Encoding.UTF8);
        }

        private static string Format(object value) => value switch
        {
            TableEntry entry => entry.Name,
            IEnumerable<XYZ> points => string.Join(";", points),
            IEnumerable<Vertex> vertices => string.Join(";", vertices.Select(p => p.Location)),
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            _ => value.ToString().Replace('\t', ' ').Replace("\r", "").Replace('\n', ' ')
        };
    }
}
