/*
 * Input for the LGZWB drawing: template and output paths, template block names with defaults, and
 * attribute values for the title block and for each sheet-metal row, purchase row and bending
 * drawing.
 */
using System;
using System.Collections.Generic;

namespace GalroLio.CADUtils
{
    // 简易折弯图数据：模板中的块名及各块的属性值
    public class SimpleBendTableData
    {
        public string TemplatePath { get; set; }

        public string OutputPath { get; set; }

        public string TitleBlock { get; set; } = "图框";
        public Dictionary<string, string> TitleAttriDict { get; set; } = new Dictionary<string, string>();

        // 明细表每列最多行数；折弯图每行最多个数
        public int MaxRow { get; set; } = 20;

        public int MaxCount { get; set; } = 4;

        public string SheetTitleBlock { get; set; } = "钣金明细表头";
        public string SheetListBlock { get; set; } = "钣金明细";
        public List<Dictionary<string, string>> SheetMetalAttriDictLst { get; set; } = new List<Dictionary<string, string>>();

        /// <summary>
        /// Each entry pairs a bending block name with its attribute values; an empty name is
        /// reported and skipped when drawing.
        /// </summary>
        public List<Tuple<string, Dictionary<string, string>>> SheetBendingAttriDictLst { get; set; } = new List<Tuple<string, Dictionary<string, string>>>();

        public string PurchaseBlock { get; set; } = "外购明细表头";
        public string PurchaseListBlock { get; set; } = "外购明细";
        public List<Dictionary<string, string>> PurchaseAttriDictLst { get; set; } = new List<Dictionary<string, string>>();
    }
}
