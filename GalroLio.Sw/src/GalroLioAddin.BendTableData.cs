/*
 * Builds a bend-table data object from an Excel mapping sheet and the unsuppressed components of
 * the active SolidWorks assembly, and rewrites Excel workbook files in place. InitBendTableData
 * reads the sheet rows keyed by column letter and fills the global title section first. It then
 * groups component documents into sheet-metal and purchased lists and hands each list to a section
 * filler. The sheet is split by marker text in column A: bending rows come first, then the global,
 * sheet-metal and purchase sections. Every filler writes into the same SimpleBendTableData.
 * RefreshFormula and DeleteParts load a workbook through NPOI and overwrite the same file.
 */
using GalroLio.CADUtils;
using GalroLio.Controls;
using GalroLio.Controls.ViewModels;
using GalroLio.Sw.Controls;
using GalroLio.Sw.Utils;
using MiniExcelLibs;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xarial.XCad.SolidWorks;

namespace GalroLio.Sw
{
    public sealed partial class GalroLioAddin : SwAddInEx, IHostApplication, ISwTemplatesService
    {
        #region 方法
        async Task InitBendTableData(string filePath, SimpleBendTableData data, Dictionary<string, object> inputs, ModelDoc2 activeDoc, Serilog.ILogger logger, bool isRefreshUnfoldSize, CancellationToken token)
        {
            // Only assemblies have components to collect, so any other document type stops the
            // whole build.
            if (activeDoc is not AssemblyDoc)
                throw new Exception("当前不是装配体");
            // The query is deferred, so the component walk runs again each time the sequence is
            // enumerated for the sheet-metal and purchase filters.
            var allCompDocs = activeDoc
                                .GetAllComp(false, true)
                                .Where(c => c.GetSuppression() != (int)swComponentSuppressionState_e.swComponentSuppressed)
                                .Select(c => c.IGetModelDoc())
                                .Where(d => d != null);

            // With useHeaderRow false, MiniExcel keys each row by column letter ("A", "B", …),
            // which every filler below relies on.
            var rows = (await MiniExcel.QueryAsync(filePath, useHeaderRow: false)).Cast<IDictionary<string, object>>();
            logger?.Information("加载全局属性对照关系...");
            AddTitleDict(rows, data, inputs);
            // The inputs must contain "quantity", or the indexer throws; a null value converts to
            // 0 and makes every count 0.
            int quantity = Convert.ToInt32(inputs["quantity"]);

            logger?.Information("加载钣金件明细对照关系...");
            // Documents with the same name collapse into one entry represented by the first
            // document; for example, 3 instances with quantity 2 give a count of 6.
            var sheetMetalDocs = allCompDocs.Where(d => d.IsSheetMetalPartByKeyValue("零件类别", "钣金件"))
                                            .GroupBy(GetCompName)
                                            .Select(groupDoc => (groupDoc.Key, groupDoc.First(), groupDoc.Count() * quantity)).ToArray();
            logger?.Information($"钣金件：{sheetMetalDocs.Length}个");
            // This runs before the bending list, so any refreshed unfold and bounding sizes are
            // already in place when bending parameters are read.
            AddSheetMetalBom(rows, data, sheetMetalDocs, isRefreshUnfoldSize, logger, token);


            logger?.Information("加载折弯图对照关系...");
            AddSheetBendingList(rows, data.SheetBendingAttriDictLst, sheetMetalDocs);

            logger?.Information("加载外购件明细对照关系...");
            var purchaseDocs = allCompDocs.Where(d => d.IsSheetMetalPartByKeyValue("零件类别", "外购件"))
                                          .GroupBy(GetCompName)
                                          .Select(groupDoc => (groupDoc.Key, groupDoc.First(), groupDoc.Count() * quantity)).ToArray();
            logger?.Information($"外购件：{purchaseDocs.Length}个");
            AddPurchaseBom(rows, data, purchaseDocs, logger, token);
        }

        /// <summary>
        /// Reads the document-level "名称" custom property and falls back to the file name without
        /// extension when it is empty, so unnamed parts still group by file.
        /// </summary>
        static string GetCompName(ModelDoc2 doc)
        {
            doc.Extension.CustomPropertyManager[""].Get2("名称", out _, out string value);
            if (string.IsNullOrEmpty(value))
            {
                value = Path.GetFileNameWithoutExtension(doc.GetPathName());
            }
            return value;
        }
        /// <summary>
        /// 初始化数据
        /// </summary>
        void InitDataDict((string CompName, ModelDoc2 CompDoc, int Count)[] docs, IDictionary<string, object>[] rows, Action<Dictionary<string, string>> callback, bool isRefreshUnfoldSize, Serilog.ILogger logger, CancellationToken token)
        {
            // For each component, maps sheet rows (column A = target column, column B = source) to
            // values and passes one dictionary per component to the callback. The zero-based
            // position becomes the 1-based serial number, so the order of docs decides the
            // numbering.
            var sumCount = docs.Length;
            foreach (var ((compName, compDoc, count), index) in docs.Select((x, i) => (x, i)))
            {
                token.ThrowIfCancellationRequested();
                Dictionary<string, string> dict = new Dictionary<string, string>();

                var customPropertyMgr = compDoc.Extension.CustomPropertyManager[""];
                if (isRefreshUnfoldSize)
                {
                    // The sizes are refreshed only for parts whose "零件类别" property is "钣金件", even
                    // when refreshing is requested.
                    if (customPropertyMgr.Get("零件类别") == "钣金件")
                    {
                        logger?.Information($"【{index + 1}/{sumCount}】【{compName}】更新展开尺寸...");
                        RefreshUnfoldSize(compDoc);
                        RefreshBoundingSize(compDoc);
                    }
                }
                // Checked again because the refresh above can take long.
                token.ThrowIfCancellationRequested();

                logger?.Information($"【{index + 1}/{sumCount}】【{compName}】读取属性...");
                foreach (var row in rows)
                {
                    var toColumn = row["A"]?.ToString();
                    var fromColumn = row["B"]?.ToString();

                    if (!string.IsNullOrEmpty(toColumn) && !string.IsNullOrEmpty(fromColumn))
                    {
                        // "序号", "名称" and "数量" are computed here. Any other source is looked up as
                        // a custom property (the resolved value), and a missing one becomes an
                        // empty string. A repeated target column keeps the last row's value.
                        var value = fromColumn switch
                        {
                            "序号" => $"{index + 1}",
                            "名称" => compName,
                            "数量" => $"{count}",
                            _ => customPropertyMgr.Get4(fromColumn, false, out _, out var str) ? str : ""
                        };
                        dict[toColumn] = value;
                    }
                }
                // With no usable mapping rows, nothing is added for this component.
                if (dict.Count > 0)
                {
                    callback?.Invoke(dict);
                }
            }
        }

        /// <summary>
        /// 添加外购表
        /// </summary>
        void AddPurchaseBom(IEnumerable<IDictionary<string, object>> rows,
                                    SimpleBendTableData data,
                                    (string CompName, ModelDoc2 CompDoc, int Count)[] purchaseDocs, Serilog.ILogger logger, CancellationToken token)
        {
            // The marker row's columns B and C name the purchase blocks, and the existing values
            // are kept when the marker or cell is absent.
            var purchaseRow = rows.FirstOrDefault(row => row["A"]?.ToString() == "外购明细对照关系");
            data.PurchaseBlock = purchaseRow?["B"]?.ToString() ?? data.PurchaseBlock;
            data.PurchaseListBlock = purchaseRow?["C"]?.ToString() ?? data.PurchaseListBlock;
            // The section starts two rows after the marker, which skips the marker and its header
            // row, and ends at the first row whose cells are all empty. Without a marker,
            // SkipWhile consumes everything and no rows remain.
            var listRows = rows.SkipWhile(row => row["A"]?.ToString() != "外购明细对照关系").Skip(2).TakeWhile(row => row.Values.Any(o => !string.IsNullOrEmpty(o?.ToString()))).ToArray();

            InitDataDict(purchaseDocs, listRows, data.PurchaseAttriDictLst.Add, false, logger, token);
        }
        /// <summary>
        /// 添加钣金表
        /// </summary>
        void AddSheetMetalBom(IEnumerable<IDictionary<string, object>> rows,
                                      SimpleBendTableData data,
                                      (string CompName, ModelDoc2 CompDoc, int Count)[] sheetMetalDocs,
                                      bool isRefreshUnfoldSize,
                                      Serilog.ILogger logger,
                                      CancellationToken token)
        {
            // Same layout as the purchase section: B and C name the blocks, and absent cells keep
            // the current values.
            var sheetMetalRow = rows.FirstOrDefault(row => row["A"]?.ToString() == "钣金明细对照关系");
            data.SheetTitleBlock = sheetMetalRow?["B"]?.ToString() ?? data.SheetTitleBlock;
            data.SheetListBlock = sheetMetalRow?["C"]?.ToString() ?? data.SheetListBlock;
            // The section ends at the purchase marker rather than at a blank row, so the two
            // sections must appear in this order.
            var listRows = rows.SkipWhile(row => row["A"]?.ToString() != "钣金明细对照关系")
                                         .Skip(2)
                                         .TakeWhile(row => row["A"]?.ToString() != "外购明细对照关系").ToArray();

            InitDataDict(sheetMetalDocs, listRows, data.SheetMetalAttriDictLst.Add, isRefreshUnfoldSize, logger, token);
        }

        /// <summary>
        /// Reads the global section: the marker row gives the title block (B), maximum rows (D) and
        /// maximum count (F). Unparsable numbers keep their previous values.
        /// </summary>
        static void AddTitleDict(IEnumerable<IDictionary<string, object>> rows, SimpleBendTableData data, Dictionary<string, object> inputs)
        {
            var globalRow = rows.FirstOrDefault(row => row["A"]?.ToString() == "全局属性对照关系");
            data.TitleBlock = globalRow?["B"]?.ToString() ?? data.TitleBlock;
            data.MaxRow = int.TryParse(globalRow?["D"]?.ToString(), out var r) ? r : data.MaxRow;
            data.MaxCount = int.TryParse(globalRow?["F"]?.ToString(), out var m) ? m : data.MaxCount;

            var globalRows = rows.SkipWhile(row => row["A"]?.ToString() != "全局属性对照关系")
                                 .Skip(2)
                                 .TakeWhile(row => row["A"]?.ToString() != "钣金明细对照关系").ToArray();
            foreach (var row in globalRows)
            {
                var toColumn = row["A"]?.ToString();
                var fromColumn = row["B"]?.ToString();
                if (!string.IsNullOrEmpty(toColumn) && !string.IsNullOrEmpty(fromColumn))
                {
                    // Column A names an input key and column B becomes the title dictionary key; a
                    // missing or null input yields "".
                    data.TitleAttriDict[fromColumn] = inputs.TryGetValue(toColumn, out var v) ? (v?.ToString() ?? "") : "";
                }
            }
        }

        /// <summary>
        /// Rows from the third row up to the global marker are grouped by component name in column
        /// A. Each sheet-metal part with a group yields one entry titled by column D, with the
        /// dictionary holding "标题" plus rounded parameter values.
        /// </summary>
        static void AddSheetBendingList(IEnumerable<IDictionary<string, object>> rows, List<Tuple<string, Dictionary<string, string>>> sheetBendingAttriDictLst, (string CompName, ModelDoc2 CompDoc, int Count)[] sheetMetalDocs)
        {
            var groups = rows.Skip(2)
                             .TakeWhile(row => row["A"]?.ToString() != "全局属性对照关系")
                             .Where(row => !string.IsNullOrEmpty(row["A"]?.ToString()))
                             .GroupBy(row => row["A"].ToString())
                             .ToArray();

            foreach (var (name, doc, _) in sheetMetalDocs)
            {
                // Components without matching rows produce no bending entry at all.
                var group = groups.FirstOrDefault(group => group.Key == name);
                if (group != null)
                {
                    var rowLst = ("", new Dictionary<string, string>() { { "标题", name } });
                    foreach (var row in group)
                    {
                        var bendingSchemeName = row["B"]?.ToString();
                        var bendingSchemeValue = row["C"]?.ToString();
                        // Rows whose scheme check fails are ignored; an empty scheme name always
                        // passes.
                        if (VerifyBendingScheme(doc, bendingSchemeName, bendingSchemeValue))
                        {
                            var toColumn = row["E"]?.ToString();
                            var fromColumn = row["F"]?.ToString();

                            if (!string.IsNullOrEmpty(toColumn))
                            {
                                var p = doc.IParameter(fromColumn);
                                // Column F names the parameter, rounded to two decimals (12.3456
                                // becomes "12.35"), and "0" is used when the parameter is not
                                // found.
                                rowLst.Item2[toColumn] = p != null ? Math.Round(p.Value, 2).ToString() : "0";
                                var title = row["D"]?.ToString();
                                if (!string.IsNullOrEmpty(title))
                                {
                                    // When several passing rows give a title, the last one wins;
                                    // with none, the title stays "".
                                    rowLst.Item1 = title;
                                }
                            }
                        }
                    }
                    // An entry is added even when no row passed, carrying only the "标题" value.
                    sheetBendingAttriDictLst.Add(new(rowLst.Item1, rowLst.Item2));
                }
            }
        }

        /// <summary>
        /// Compares a model value with the expected text in column C. The first character of the
        /// name picks the source: '#' for a dimension parameter, '&amp;' for an equation global
        /// variable, '%' for a custom property, and otherwise the whole name goes to the equation
        /// manager.
        /// </summary>
        static bool VerifyBendingScheme(ModelDoc2 doc, string bendingSchemeName, string bendingSchemeValue)
        {
            if (string.IsNullOrEmpty(bendingSchemeName))
                return true;

            string docValue;
            var eqMgr = doc.GetEquationMgr();
            if (bendingSchemeName[0] == '#')  //方程式
            {
                docValue = doc.IParameter(bendingSchemeName.Substring(1))?.Value.ToString();
            }
            else if (bendingSchemeName[0] == '&') //全局变量
            {
                docValue = eqMgr.GetValue(bendingSchemeName.Substring(1)).ToString();
            }
            else if (bendingSchemeName[0] == '%') //自定义属性
            {
                doc.Extension.CustomPropertyManager[""].Get2(bendingSchemeName.Substring(1), out _, out docValue);
            }
            else
            {
                docValue = eqMgr.GetValue(bendingSchemeName).ToString();
            }
            // The comparison is ordinal string equality, so numbers must match the exact text
            // produced by ToString. A missing '#' parameter gives null, which matches only a null
            // expected value.
            return docValue == bendingSchemeValue;
        }

        void RefreshFormula(string filePath)
        {
            IWorkbook currentWorkbook = null;
            try
            {
                // The file is copied into memory first, so File.Create below can truncate and
                // overwrite the same path.
                currentWorkbook = WorkbookFactory.Create(new MemoryStream(File.ReadAllBytes(filePath)));
                // Flags the first sheet so that Excel also recalculates on open, in addition to
                // the evaluation done here.
                currentWorkbook.GetSheetAt(0).ForceFormulaRecalculation = true;
                var formula = currentWorkbook.GetCreationHelper().CreateFormulaEvaluator();
                formula.EvaluateAll();
                using (var fileStream = File.Create(filePath))
                {
                    currentWorkbook.Write(fileStream, false);
                }
            }
            catch { }
            finally
            {
                currentWorkbook?.Close();
            }
        }

        /// <summary>
        /// 添加客户信息
        /// </summary>
        static void AddCustomerInfo(ModelDoc2 doc, Dictionary<string, object> inputs, string displayName, string docPath)
        {
            // The date uses the current culture's short date format, and the model name keeps its
            // extension.
            inputs["today"] = DateTime.Now.ToString("d");
            inputs["modelName"] = Path.GetFileName(docPath);
            inputs["displayName"] = displayName;
            var customPropertyMgr = doc.Extension.CustomPropertyManager[""];
            foreach (var (propName, inputKey) in ProductCustomerManager.Properties)
            {
                var value = customPropertyMgr.Get(propName);
                if (!string.IsNullOrEmpty(value))
                {
                    // A parsable delivery date is normalised to the short date format; unparsable
                    // text is kept as is.
                    if (propName == "交货日期" && DateTime.TryParse(value, out var date))
                    {
                        value = date.ToString("d");
                    }
                    inputs[inputKey] = value;
                }
                else if (propName == "柜体数量")
                {
                    inputs[inputKey] = 1;
                }
            }
        }

        /// <summary>
        /// 隐藏模板中要删除的零件
        /// </summary>
        void DeleteParts(string templatePath, List<string> toDeleteParts)
        {
            IWorkbook currentWorkbook = null;
            try
            {
                currentWorkbook = WorkbookFactory.Create(new MemoryStream(File.ReadAllBytes(templatePath)));
                var sheet = currentWorkbook.GetSheetAt(0);
                // Walks rows bottom-up and reads the third column's text. Braces around names are
                // trimmed before matching, and matched rows are only hidden by zero height, not
                // removed.
                for (int i = sheet.LastRowNum; i >= 0; i--)
                {
                    var row = sheet.GetRow(i);
                    var partName = row?.GetCell(2)?.StringCellValue;
                    if (!string.IsNullOrEmpty(partName) && toDeleteParts.Contains(partName.Trim('{', '}')))
                    {
                        row.ZeroHeight = true;
                    }
                }
                // Only XSSF drawings are handled. Anchors of shapes whose names are in the list
                // are collected first and then removed, which deletes those pictures from the
                // sheet.
                if (sheet.DrawingPatriarch is XSSFDrawing drawing)
                {
                    var anchors = drawing.GetShapes()
                                         .Where(shape => toDeleteParts.Contains(shape.Name))
                                         .Select(shape => shape.cellanchor)
                                         .ToList();
                    var ctDrawing = drawing.GetCTDrawing();
                    anchors.ForEach(anchor => ctDrawing.CellAnchors.Remove(anchor));
                }
                // Unlike RefreshFormula, errors here propagate to the caller, and the workbook is
                // still closed in finally.
                using (var fileStream = File.Create(templatePath))
                {
                    currentWorkbook.Write(fileStream, false);
                }
            }
            finally
            {
                currentWorkbook?.Close();
            }
        }

        #endregion

    }
}
