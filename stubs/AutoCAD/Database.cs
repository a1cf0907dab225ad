// Stand-in for the AutoCAD .NET API, Autodesk.AutoCAD.DatabaseServices.Database: a drawing kept in the stand-in's own plain text form (tab-separated lines BLOCK/ATTDEF/ENDBLK for block definitions, INSERT/ATTRIB for block references in model space).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class Database : IDisposable
    {
        private readonly BlockTable _blockTable;

        /// <summary>
        /// Both flags are ignored and only model space is made, unlike AutoCAD, which can build a
        /// full default drawing with paper space, layers and other standard records.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            _blockTable = new BlockTable { Database = this };
            _blockTable.Add(BlockTableRecord.ModelSpace);
        }

        public ObjectId BlockTableId => _blockTable.ObjectId;

        public ObjectId CurrentSpaceId => _blockTable.Find(BlockTableRecord.ModelSpace).ObjectId;

        public TransactionManager TransactionManager { get; } = new TransactionManager();

        public ObjectContextManager ObjectContextManager { get; } = new ObjectContextManager();

        /// <summary>
        /// Unlike AutoCAD, no DWG is read here, and the code page and password arguments are
        /// ignored.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            var space = (BlockTableRecord)CurrentSpaceId.Object;
            BlockTableRecord block = null;
            BlockReference insert = null;
            using (var reader = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, fileSharing)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0 || line[0] == '#') continue;
                    var f = line.Split('\t');
                    switch (f[0])
                    {
                        case "BLOCK":
                            block = _blockTable.Find(f[1]) ?? _blockTable.Add(f[1]);
                            block.Extents = new Extents3d(Point(f, 2), Point(f, 4));
                            break;
                        case "ATTDEF":
                            block.AppendEntity(new AttributeDefinition { Tag = f[1], Position = Point(f, 2), Rotation = Number(f[4]), TextString = f[5] });
                            break;
                        case "ENDBLK":
                            block = null;
                            break;
                        case "INSERT":
                            insert = new BlockReference(Point(f, 2), _blockTable[f[1]]) { ScaleFactors = new Scale3d(Number(f[4])), Rotation = Number(f[5]), Layer = f[6] };
                            space.AppendEntity(insert);
                            break;
                        case "ATTRIB":
                            insert.AttributeCollection.AppendAttribute(new AttributeReference { Tag = f[1], Position = Point(f, 2), Rotation = Number(f[4]), TextString = f[5], Database = this });
                            break;
                        default:
                            throw new InvalidDataException(fileName + " 无法识别的行：" + line);
                    }
                }
            }
        }

        /// <summary>
        /// The DWG version is ignored and no DWG is written.
        /// </summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            var lines = new List<string> { "# AutoCAD 替身图形（纯文本）" };
            foreach (var record in _blockTable.Records.Where(r => !r.IsLayout))
            {
                lines.Add(Line("BLOCK", record.Name, record.Extents.MinPoint.X, record.Extents.MinPoint.Y, record.Extents.MaxPoint.X, record.Extents.MaxPoint.Y));
                foreach (var a in record.Entities.OfType<AttributeDefinition>())
                    lines.Add(Line("ATTDEF", a.Tag, a.Position.X, a.Position.Y, a.Rotation, a.TextString));
                lines.Add("ENDBLK");
            }
            foreach (var b in ((BlockTableRecord)CurrentSpaceId.Object).Entities.OfType<BlockReference>())
            {
                lines.Add(Line("INSERT", b.Name, b.Position.X, b.Position.Y, b.ScaleFactors.X, b.Rotation, b.Layer));
                foreach (var a in b.AttributeCollection)
                    lines.Add(Line("ATTRIB", a.Tag, a.Position.X, a.Position.Y, a.Rotation, a.TextString));
            }
            File.WriteAllLines(fileName, lines);
        }

        /// <summary>
        /// Only block records are cloned, keeping extents, annotative state and attribute
        /// definitions; same-name records are always emptied first and the deferred-translation
        /// flag is ignored, while AutoCAD copies every entity of each object.
        /// </summary>
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            var dest = (BlockTable)id.GetObject(OpenMode.ForWrite);
            foreach (var source in identifiers.Select(i => (BlockTableRecord)i.Object))
            {
                var clone = dest.Find(source.Name) ?? dest.Add(source.Name);
                clone.Entities.Clear();
                clone.Extents = source.Extents;
                clone.Annotative = source.Annotative;
                foreach (var a in source.Entities.OfType<AttributeDefinition>())
                    clone.AppendEntity(new AttributeDefinition { Tag = a.Tag, TextString = a.TextString, Position = a.Position, Rotation = a.Rotation, Layer = a.Layer });
                mapping.Clones[source] = clone;
            }
        }

        public void Dispose() => _blockTable.Records.Clear();

        private static double Number(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        private static Point3d Point(string[] f, int i) => new Point3d(Number(f[i]), Number(f[i + 1]), 0);

        private static string Line(params object[] fields) => string.Join("\t", fields.Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)));
    }
}
