/*
 * Builds a filled Excel bill of materials from a SolidWorks model, and keeps the sheet-metal size
 * properties up to date. ExportBomLocal reads the inputs stored on the active document and lets
 * the user pick a sheet template and a save path. It copies the template to a __Temp__ file,
 * gathers customer, enterprise and part data into one inputs dictionary, and renders the output
 * with MiniExcel. AddPartsInfoOfBend groups assembly components by name and matches them against
 * the template's "模型列表" sheet, writing keys of the form "name_property". The refresh methods
 * choose their targets from the active document's type: assembly components, the part itself, or
 * the part behind a drawing's flat-pattern view. They then write an "外形尺寸" text property computed
 * from the bounding box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using GalroLio.Client;
using GalroLio.Controls;
using GalroLio.Controls.Utils;
using GalroLio.Controls.ViewModels;
using GalroLio.Sw.Controls;
using GalroLio.Sw.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using MiniExcelLibs;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Xarial.XCad.SolidWorks;
using Xarial.XCad.SolidWorks.Documents;
using IFrame = SolidWorks.Interop.sldworks.IFrame;
using Path = System.IO.Path;

namespace GalroLio.Sw
{
    public sealed partial class GalroLioAddin : SwAddInEx, IHostApplication, ISwTemplatesService
    {
        /// <summary>
        /// Splits the assembly's components into sheet-metal and purchased groups, keyed by display
        /// name with an instance count. Each group is matched against one column of the template.
        /// Names listed in the template but not found in the model are returned in toDeleteParts.
        /// </summary>
        private void AddPartsInfoOfBend(ISwDocument active, Dictionary<string, object> inputs,string templatePath, out List<string> toDeleteParts)
        {
            string partCategory = "零件类别";
            string sheetMetal = "钣金件";
            string importPart = "外购件";
            string partname = "名称";
            // Each component instance yields its own model document, so a part placed three times
            // appears three times here, and that is what the counts below rely on.
            var comps = active.GetAllComp(false).Select(c => c.IGetModelDoc());
            Dictionary<string, (ModelDoc2 doc, int count)> sheetMetalDic = new Dictionary<string, (ModelDoc2, int)>();
            Dictionary<string, (ModelDoc2 doc, int count)> importPartDic = new Dictionary<string, (ModelDoc2, int)>();
            foreach (var c in comps)
            {
                if (c == null)
                {
                    continue;
                }
                // The display name comes from the 名称 custom property, falling back to the file
                // name without extension when it is empty.
                string name = c.GetCustomInfoValue("", partname);
                if (string.IsNullOrEmpty(name))
                {
                    name = Path.GetFileNameWithoutExtension(c.GetPathName());
                }
                string category = c.GetCustomInfoValue("", partCategory);
                if (category == sheetMetal)
                {
                    // Same-name entries collapse into one, and the document of the last instance
                    // seen is kept. For example, three instances named "A" give ("A", count 3).
                    // Two different files sharing a name are merged into one count.
                    sheetMetalDic[name] = sheetMetalDic.ContainsKey(name) ? (c, sheetMetalDic[name].count + 1) : (c, 1);
                }
                else if (category == importPart)
                {
                    importPartDic[name] = importPartDic.ContainsKey(name) ? (c, importPartDic[name].count + 1) : (c, 1);
                }

            }
            // Rows come back as dynamic objects addressed by column letter. Column A holds the
            // sheet-metal names and column B the purchased-part names.
            var datas = MiniExcel.Query(templatePath, sheetName: "模型列表");


            // One list collects the unmatched names from both passes below.
            toDeleteParts = [];
            // "序号" and "数量" are computed by AddPartInfo; every other column name is read from the
            // part's custom properties.
            string[] processTypeColumns = ["序号", "展长", "展宽", "厚", "单位", "材料", "数量", "Z1", "Z2", "Z3", "Z4", "Z5", "Z6", "Z7", "Z8", "Y1", "Y2", "Y3", "Y4"];
            AddPartInfo(inputs, processTypeColumns, datas.Select(d => (string)d.A), sheetMetalDic, toDeleteParts);
            string[] importTypeColumns = ["序号", "规格", "单位", "备注", "数量"];
            AddPartInfo(inputs, importTypeColumns, datas.Select(d => (string)d.B), importPartDic, toDeleteParts);
        }
        /// <summary>
        /// Walks the template's names in order and numbers only the names that are found, so the
        /// numbering stays dense. For example, template names X, Y, Z with Y missing give X order 1
        /// and Z order 2, and Y is added to toDeleteParts. A name repeated in the template is
        /// processed again with the next order, overwriting its earlier keys.
        /// </summary>
        private void AddPartInfo(Dictionary<string, object> inputs,string[] partProperties, IEnumerable<string> partNames, Dictionary<string, (ModelDoc2 doc, int count)> filterCompsDocDic, List<string> toDeleteParts)
        {
            int order = 0;
            foreach (var partName in partNames)
            {
                // Blank template cells are skipped without consuming an order number.
                if (string.IsNullOrEmpty(partName))
                {
                    continue;
                }
                if (filterCompsDocDic.TryGetValue(partName, out (ModelDoc2 doc, int count) doc))
                {
                    order++;
                    AddPartInfo(inputs,partProperties,partName,doc, order);
                }
                else
                {
                    toDeleteParts?.Add(partName);
                }
            }
        }

        /// <summary>
        /// Writes one inputs entry per property under the key "partName_property". For example,
        /// part "A" with count 2 and order 1 gives "A_数量" = 2 and "A_序号" = 1.
        /// </summary>
        private void AddPartInfo(Dictionary<string, object> inputs, string[] partProperties, string partName, (ModelDoc2 doc, int count) doc, int order)
        {
            var manager = doc.doc.Extension.get_CustomPropertyManager("");
            string fileCategory = "零件类别";
            string sheetMetal = "钣金件";
            // Sizes are refreshed before the properties are read, so the values written below
            // reflect the current geometry. Purchased parts skip the refresh.
            if (manager.Get(fileCategory) == sheetMetal)
            {
                RefreshUnfoldSize(doc.doc);
                RefreshBoundingSize(doc.doc);
            }
            foreach (string property in partProperties)
            {
                if (property == "数量")
                {
                    inputs[$"{partName}_{property}"] = doc.count;
                }
                else if (property == "序号")
                {
                    inputs[$"{partName}_{property}"] = order;
                }
                else
                {
                    // Get2 returns the resolved value in its second out parameter, so linked or
                    // expression properties contribute their evaluated text. Empty values add no
                    // key at all.
                    manager.Get2(property, out string _, out string attributeValue);
                    if (!string.IsNullOrEmpty(attributeValue))
                    {
                        inputs[$"{partName}_{property}"] = attributeValue;
                    }
                }
            }
            // The bare part name is also added as a key whose value is its own text.
            inputs[partName] = partName;
        }
        private void RefreshUnfoldSize(IModelDoc2 doc)
        {
            DrawingUpdater.RefreshUnfoldSize(doc);
        }

        /// <summary>
        /// Refreshes the unfold and bounding sizes for parts whose category is 钣金件 or 铜排件,
        /// reporting progress on the status bar. Any exception is shown to the user instead of
        /// propagating. If a failure occurs mid-loop, the parts processed before it stay updated.
        /// </summary>
        private void RefreshUnfoldSizeAll(ISwDocument active)
        {
            try
            {
                var frame = Application.Sw.Frame() as IFrame;
                if (frame != null)
                {
                    frame.SetStatusBarText("开始更新所有钣金件展开尺寸和外形尺寸...");
                }
                if (active is ISwAssembly)
                {
                    // Distinct with this comparer refreshes each part only once when it is placed
                    // several times, as far as the comparer treats those instances as equal.
                    var equalityComparer = new ComponentEqualityComparer();
                    foreach (var comp in active.GetAllComp(false)
                        .Where(c =>
                        {
                            if (c != null)
                            {
                                var doc = c.IGetModelDoc();
                                if (doc != null)
                                {
                                    return doc.IsSheetMetalPartByKeyValue("零件类别", "钣金件") || doc.IsSheetMetalPartByKeyValue("零件类别", "铜排件");
                                }
                            }
                            return false;
                        }).Distinct(equalityComparer))
                    {
                        if (frame != null)
                        {
                            frame.SetStatusBarText($"正在更新{comp.IGetModelDoc().GetTitle()}展开尺寸和外形尺寸...");
                        }
                        RefreshUnfoldSize(comp.IGetModelDoc());
                        // In the assembly branch the bounding size is measured through the
                        // component rather than through its part document, using the component
                        // overload of GetBoxSize.
                        RefreshBoundingSize(comp);
                    }
                }
                else if (active is ISwPart)
                {
                    var doc = active.Model;
                    if (doc != null)
                    {
                        if (!doc.IsSheetMetalPartByKeyValue("零件类别", "钣金件") && !doc.IsSheetMetalPartByKeyValue("零件类别", "铜排件"))
                        {
                            MessageBoxUtils.ShowWarning("当前不是钣金件", Title);
                            return;
                        }
                        if (frame != null)
                        {
                            frame.SetStatusBarText($"正在更新{doc.GetTitle()}展开尺寸和外形尺寸...");
                        }
                        RefreshUnfoldSize(doc);
                        RefreshBoundingSize(doc);
                    }
                }
                else if (active is ISwDrawing drawing)
                {
                    var sheet = drawing.Drawing.IGetCurrentSheet();
                    if (sheet == null)
                    {
                        MessageBoxUtils.ShowWarning("当前工程图无法获取图纸", Title);
                        return;
                    }
                    // Only the first flat-pattern view on the current sheet is used. The size
                    // properties are written to the part that view references.
                    var flatPatternView = (sheet.GetViews() as object[])?.Cast<IView>()?.FirstOrDefault(v => v.IsFlatPatternView());
                    var doc = flatPatternView?.ReferencedDocument;
                    if (doc == null || !(doc.IsSheetMetalPartByKeyValue("零件类别", "钣金件") || doc.IsSheetMetalPartByKeyValue("零件类别", "铜排件")))
                    {
                        MessageBoxUtils.ShowWarning("当前工程图未找到钣金件", Title);
                        return;
                    }
                    if (frame != null)
                    {
                        frame.SetStatusBarText($"正在更新{doc.GetTitle()}展开尺寸和外形尺寸...");
                    }

                    RefreshUnfoldSize(doc);
                    RefreshBoundingSize(doc);
                    // The drawing is rebuilt so that its views and notes pick up the rewritten
                    // part properties.
                    drawing.Rebuild();
                }
                if (frame != null)
                {
                    frame.SetStatusBarText($"已更新钣金件展开尺寸和外形尺寸！");
                }
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex, Title);
            }
        }

        /// <summary>
        /// Bounding-size-only variant of RefreshUnfoldSizeAll. It covers only the 钣金件 category, not
        /// 铜排件, and it writes no status-bar text.
        /// </summary>
        private void RefreshBoundingSizeAll(ISwDocument active)
        {
            try
            {
                if (active is ISwAssembly)
                {
                    var equalityComparer = new ComponentEqualityComparer();
                    var comps = active.GetAllComp(false)
                        .Where(c =>
                        {
                            if (c != null)
                            {
                                var doc = c.IGetModelDoc();
                                if (doc != null)
                                {
                                    return doc.IsSheetMetalPartByKeyValue("零件类别", "钣金件");
                                }
                            }
                            return false;
                        }).Distinct(equalityComparer);
                    foreach (var comp in comps)
                    {
                        RefreshBoundingSize(comp);
                    }
                }
                else if (active is ISwPart)
                {
                    var doc = active.Model;
                    if (doc != null)
                    {
                        if (!doc.IsSheetMetalPartByKeyValue("零件类别", "钣金件"))
                        {
                            MessageBoxUtils.ShowWarning("当前不是钣金件", Title);
                            return;
                        }
                        RefreshBoundingSize(doc);
                    }
                }
                else if (active is ISwDrawing drawing)
                {
                    var sheet = drawing.Drawing.IGetCurrentSheet();
                    if (sheet == null)
                    {
                        MessageBoxUtils.ShowWarning("当前工程图无法获取图纸", Title);
                        return;
                    }
                    var flatPatternView = (sheet.GetViews() as object[])?.Cast<IView>()?.FirstOrDefault(v => v.IsFlatPatternView());
                    var doc = flatPatternView?.ReferencedDocument;
                    if (doc == null || !doc.IsSheetMetalPartByKeyValue("零件类别", "钣金件"))
                    {
                        MessageBoxUtils.ShowWarning("当前工程图未找到钣金件", Title);
                        return;
                    }
                    RefreshBoundingSize(doc);
                }
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(ex, Title);
            }

        }

        /// <summary>
        /// Writes "外形尺寸" as largest×middle×smallest in millimetres, rounded to one decimal. Box
        /// extents of 0.5, 0.002 and 0.3 m become "500×300×2". ReplaceValue overwrites any existing
        /// value. A missing box yields "0×0×0".
        /// </summary>
        public static void RefreshBoundingSize(IComponent2 comp)
        {
            var (width, length, height) = GetBoxSize(comp);
            comp.IGetModelDoc().Extension.get_CustomPropertyManager("").Add3("外形尺寸", (int)swCustomInfoType_e.swCustomInfoText, $"{Math.Round(width * 1000, 1)}×{Math.Round(length * 1000, 1)}×{Math.Round(height * 1000, 1)}", (int)swCustomPropertyAddOption_e.swCustomPropertyReplaceValue);
        }

        public static void RefreshBoundingSize(IModelDoc2 modelDoc)
        {
            var (width, length, height) = GetBoxSize(modelDoc);
            modelDoc.Extension.get_CustomPropertyManager("").Add3("外形尺寸", (int)swCustomInfoType_e.swCustomInfoText, $"{Math.Round(width * 1000, 1)}×{Math.Round(length * 1000, 1)}×{Math.Round(height * 1000, 1)}", (int)swCustomPropertyAddOption_e.swCustomPropertyReplaceValue);
        }

        private static (double width, double length, double height) GetBoxSize(IModelDoc2 modelDoc)
        {
            // The cast requires a part document. The returned array is read as two corner points:
            // x, y, z, then x, y, z.
            if (((IPartDoc)modelDoc).GetPartBox(true) is double[] box && box.Length >= 6)
            {
                // Min and Max make each extent non-negative whichever corner comes first.
                var maxx = Math.Max(box[0], box[3]);
                var minx = Math.Min(box[0], box[3]);
                var maxy = Math.Max(box[1], box[4]);
                var miny = Math.Min(box[1], box[4]);
                var maxz = Math.Max(box[2], box[5]);
                var minz = Math.Min(box[2], box[5]);
                var sizes = new double[] { maxx - minx, maxy - miny, maxz - minz };
                // Sorting drops the axis identity, so width is always the largest extent and
                // height the smallest, regardless of the part's orientation.
                Array.Sort(sizes);
                return (sizes[2], sizes[1], sizes[0]);

            }
            return (0d, 0d, 0d);
        }

        private static (double width, double length, double height) GetBoxSize(IComponent2 comp)
        {
            // Same extent calculation as the part overload, but based on the component's own box.
            if (comp.GetBox(false, false) is double[] box && box.Length >= 6)
            {
                var maxx = Math.Max(box[0], box[3]);
                var minx = Math.Min(box[0], box[3]);
                var maxy = Math.Max(box[1], box[4]);
                var miny = Math.Min(box[1], box[4]);
                var maxz = Math.Max(box[2], box[5]);
                var minz = Math.Min(box[2], box[5]);
                var sizes = new double[] { maxx - minx, maxy - miny, maxz - minz };
                Array.Sort(sizes);
                return (sizes[2], sizes[1], sizes[0]);

            }
            return (0d, 0d, 0d);
        }
        /// <summary>
        /// Interactive export. Each check shows a warning and returns before any file is written.
        /// Once the temporary template copy exists, any exception deletes it and is reported.
        /// </summary>
        private void ExportBomLocal()
        {
            string temp = null;
            try
            {
                var doc = Application.Sw.IActiveDoc2;
                if (doc == null)
                {
                    MessageBoxUtils.ShowWarning("未打开文档！", Title);
                    return;
                }
                // The document must carry an attribute named Title, which is then read as the
                // stored model data.
                if (!doc.Exist(Title))
                {
                    MessageBoxUtils.ShowWarning("当前不是电气柜智能研发设计平台模型，无法导出Bom！", Title);
                    return;
                }
                var data = doc.ReadAttribute<GarnoDorModelDataContext>(Title);
                if (data == null)
                {
                    MessageBoxUtils.ShowWarning("无法读取电气柜智能研发设计平台 数据，找不到关联id！", Title);
                    return;
                }
                // Only a null list stops the export here; an empty list still opens the selection
                // window.
                var sheets = GetSheetList();
                if (sheets == null)
                {
                    MessageBoxUtils.ShowWarning("当前模型没有配置参数模板！", Title);
                    return;
                }
                SheetTemplateSelectWindow selectWindows = new(new SheetTemplateSelectViewModel(sheets));
                SetParent(selectWindows);
                if (!selectWindows.ShowDialog().GetValueOrDefault())
                {
                    return;
                }
                var sheet = selectWindows.SelectedSheet;
                string modelPath = doc.GetPathName();
                // OverwritePrompt is off because the chosen path is passed through
                // FilePathHelper.CheckIsOverwrite right after the dialog.
                SaveFileDialog saveFileDialog = new()
                {
                    Title = "选择保存位置！",
                    InitialDirectory = Path.GetDirectoryName(modelPath),
                    FileName = Path.GetFileNameWithoutExtension(modelPath) + "-" + Path.GetFileNameWithoutExtension(sheet.TemplatePath),
                    AddExtension = true,
                    DefaultExt = Path.GetExtension(sheet.TemplatePath),
                    OverwritePrompt = false
                };
                if (!saveFileDialog.ShowDialog().GetValueOrDefault())
                {
                    return;
                }
                var path = saveFileDialog.FileName;
                path = FilePathHelper.CheckIsOverwrite(path);
                string dir = Path.GetDirectoryName(path);
                // The working copy sits next to the output. For example, "Box-BOM.xlsx" gives
                // "Box-BOM__Temp__.xlsx".
                string name = Path.GetFileNameWithoutExtension(path) + "__Temp__" + Path.GetExtension(path);
                temp = Path.Combine(dir, name);
                // Working on a copy leaves the selected template untouched. Passing true to
                // File.Copy replaces a leftover temp file.
                File.Copy(sheet.TemplatePath, temp, true);

                // Stored inputs may be deserialized JsonElements. Strings and numbers are
                // unwrapped (numbers as double), booleans become 是 or 否, and any other JSON kind
                // is passed through unchanged.
                var inputs = data.Inputs.ToDictionary(p => p.Key, p =>
                {
                    if (p.Value is JsonElement json)
                    {
                        return json.ValueKind switch
                        {
                            JsonValueKind.String => json.GetString(),
                            JsonValueKind.Number => (object)json.GetDouble(),
                            JsonValueKind.True => "是",
                            JsonValueKind.False => "否",
                            _ => p.Value
                        };
                    }
                    return p.Value;
                });
                var client = Services.GetService<GalroLioClient>();
                AddCustomerInfo(doc, inputs, client.LoginData?.Info?.DisplayName, modelPath);
                var enterprise = client.LoginData?.Info?.EnterpriseInfo;
                if (enterprise != null)
                {
                    AddEnterpriseInfo(inputs, enterprise);
                }
                // The user is asked about refreshing sizes only when the chosen template allows
                // it; otherwise no refresh is requested.
                bool canUpdateSize = false;
                if (sheet.CanRefreshUnfoldSize)
                {
                    canUpdateSize = MessageBox.Show("是否进行更新展开尺寸和外形尺寸？", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                }
                // The temp copy, not the original template, is handed in for reading the part
                // lists, together with the shared inputs dictionary that the call fills.
                AddPartsInfo(Application.Documents.Active, sheet.FileName, inputs, temp, canUpdateSize);
                // Renders the output file from the temp copy. The copy is removed before the
                // formulas in the result are refreshed.
                MiniExcel.SaveAsByTemplate(path, temp, inputs);
                File.Delete(temp);
                RefreshFormula(path);
                Process.Start(path);
            }
            catch (Exception ex)
            {
                if (temp != null) File.Delete(temp);   // 出错时不留下模板副本
                MessageBoxUtils.ShowError(ex, Title);
            }
        }
    }
}
