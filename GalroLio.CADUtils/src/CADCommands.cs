/*
 * Implements the LGZWB AutoCAD command. It loads a SimpleBendParameter from its JSON exchange
 * file, builds a new drawing from template blocks and writes any errors back into the same file.
 * Every block name used is first imported from TemplatePath into a fresh in-memory database. The
 * title block goes at the origin, the sheet-metal and purchase lists follow as columns of rows,
 * and the bending drawings fill a grid below the lowest list row. The result is saved to
 * OutputPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using GalroLio.CADUtils.Exchange;

namespace GalroLio.CADUtils
{
    // AutoCAD 命令：由 AutoCADScriptBuilder 生成的脚本 NETLOAD 后调用
    public class CADCommands
    {
        /// <summary>
        /// Spacing in drawing units, used between list columns, between the lists and the drawings,
        /// and between drawings and rows of drawings.
        /// </summary>
        private const double Gap = 10;

        // 简易折弯图：读取 SimpleBendParameter，从模板取块插入图框、钣金明细、折弯图、外购明细，保存到 OutputPath，错误写回参数
        [CommandMethod("LGZWB")]
        public void SimpleBendTable()
        {
            var parameter = Parameter.Read<SimpleBendParameter>();
            // Cleared first so the file written back holds only this run's errors; it is saved
            // even when drawing throws, with that message appended.
            parameter.Errors.Clear();
            try
            {
                DrawSimpleBendTable(parameter.Data, parameter.Errors);
            }
            catch (System.Exception ex)
            {
                parameter.Errors.Add("简易折弯图出图失败：" + ex.Message);
            }
            parameter.Save();
        }

        private static void DrawSimpleBendTable(SimpleBendTableData data, List<string> errors)
        {
            // Clamped to at least 1: a zero MaxRow would keep start += maxRow from advancing, and
            // a zero MaxCount would divide by zero in count % maxCount.
            var maxRow = Math.Max(1, data.MaxRow);
            var maxCount = Math.Max(1, data.MaxCount);
            using (var db = new Database(true, false))
            {
                // Imported once each before any insertion; empty names are dropped and repeats
                // collapse through Distinct.
                var blockNames = new[] { data.TitleBlock, data.SheetTitleBlock, data.SheetListBlock, data.PurchaseBlock, data.PurchaseListBlock }
                    .Concat(data.SheetBendingAttriDictLst.Select(b => b.Item1))
                    .Where(n => !string.IsNullOrEmpty(n))
                    .Distinct();
                foreach (var name in blockNames)
                    db.ImportBlocksFromDwg(data.TemplatePath, name);

                var missing = new HashSet<string>();
                // Inserts at scale 1 with no rotation; a null id is reported as a missing block,
                // once per name, through the missing set.
                ObjectId Insert(string name, Point3d position, Dictionary<string, string> values)
                {
                    // Copied into a case-insensitive dictionary so key lookups in it ignore case;
                    // null values insert with no attributes.
                    var attributes = values == null ? null : new Dictionary<string, string>(values, StringComparer.OrdinalIgnoreCase);
                    var id = db.InsertBlockReference(null, name, position, new Scale3d(1), 0, attributes);
                    if (id.IsNull && missing.Add(name))
                        errors.Add($"模板中缺少块：{name}");
                    return id;
                }
                // A null id measures zero, so a missing block takes no room; both open the object
                // and are only called inside the transaction below.
                double Height(ObjectId id) => id.IsNull ? 0 : id.GetObject(OpenMode.ForRead).GetHeight();
                double Width(ObjectId id) => id.IsNull ? 0 : id.GetObject(OpenMode.ForRead).GetWidth();

                // 明细表：表头 + 行，每列最多 maxRow 行，超出另起一列
                double x = 0, bottom = -Gap;
                // Each chunk of maxRow rows gets its own header at the current x and y = -Gap,
                // with rows stacked downward by their heights. Example: 45 rows with maxRow 20
                // give columns of 20, 20 and 5; after each one x moves right by the widest header
                // or row plus Gap, and bottom keeps the lowest y across both lists.
                void InsertList(string titleBlock, string listBlock, List<Dictionary<string, string>> rows)
                {
                    for (int start = 0; start < rows.Count; start += maxRow)
                    {
                        var head = Insert(titleBlock, new Point3d(x, -Gap, 0), null);
                        double y = -Gap - Height(head), width = Width(head);
                        foreach (var row in rows.Skip(start).Take(maxRow))
                        {
                            var id = Insert(listBlock, new Point3d(x, y, 0), row);
                            y -= Height(id);
                            width = Math.Max(width, Width(id));
                        }
                        x += width + Gap;
                        bottom = Math.Min(bottom, y);
                    }
                }

                using (var trans = db.TransactionManager.StartTransaction())
                {
                    // Both lists share x and bottom, so purchase columns continue to the right of
                    // the sheet-metal columns.
                    Insert(data.TitleBlock, Point3d.Origin, data.TitleAttriDict);
                    InsertList(data.SheetTitleBlock, data.SheetListBlock, data.SheetMetalAttriDictLst);
                    InsertList(data.PurchaseBlock, data.PurchaseListBlock, data.PurchaseAttriDictLst);

                    // 折弯图：明细表下方，每行最多 maxCount 个
                    double bx = 0, by = bottom - Gap, rowHeight = 0;
                    int count = 0;
                    foreach (var bending in data.SheetBendingAttriDictLst)
                    {
                        // An empty name means no block was matched; it is reported under its 标题
                        // value and takes no slot in the grid.
                        if (string.IsNullOrEmpty(bending.Item1))
                        {
                            errors.Add($"{(bending.Item2.TryGetValue("标题", out var title) ? title : "")}：未匹配到折弯图块");
                            continue;
                        }
                        var id = Insert(bending.Item1, new Point3d(bx, by, 0), bending.Item2);
                        if (id.IsNull) continue; // 模板中缺少的块不占位置
                        bx += Width(id) + Gap;
                        rowHeight = Math.Max(rowHeight, Height(id));
                        // Wraps after every maxCount placed drawings: with 4, the fifth starts
                        // again at x 0, one row lower by the tallest drawing plus Gap. Skipped
                        // entries are not counted.
                        if (++count % maxCount == 0)
                        {
                            bx = 0;
                            by -= rowHeight + Gap;
                            rowHeight = 0;
                        }
                    }
                    trans.Commit();
                }
                // Saved in the current DWG format only after the commit; an exception earlier
                // skips the save.
                db.SaveAs(data.OutputPath, DwgVersion.Current);
            }
        }
    }
}
