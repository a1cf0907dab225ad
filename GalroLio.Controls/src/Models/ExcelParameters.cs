/*
 * Row and page types for a parameter workbook, mapped to sheet columns by their Chinese header
 * names through MiniExcel attributes. Every cell is read as a nullable string. ExcelModelParameter
 * derives two flags from its text cells and keeps them out of JSON, and the config page is held as
 * a name-to-value dictionary.
 */
using MiniExcelLibs.Attributes;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GalroLio.Controls.Models
{
    /// <summary>
    /// 参数表“输入参数”页的一行
    /// </summary>
    public sealed class ExcelInputParameter
    {
        [ExcelColumnName("类型")] public string? Type { get; set; }
        [ExcelColumnName("名称")] public string? Name { get; set; }
        [ExcelColumnName("内部名")] public string? Id { get; set; }
        [ExcelColumnName("默认值")] public string? Value { get; set; }
        [ExcelColumnName("可选值")] public string? Options { get; set; }
        [ExcelColumnName("范围")] public string? Range { get; set; }
        [ExcelColumnName("单位")] public string? Unit { get; set; }
        [ExcelColumnName("说明")] public string? Description { get; set; }
        [ExcelColumnName("可见")] public string? VisibleExpression { get; set; }
        [ExcelColumnName("联动")] public string? RelationExpression { get; set; }
        [ExcelColumnName("只读")] public string? ReadonlyExpression { get; set; }
    }

    /// <summary>
    /// 参数表“模型参数”页的一行
    /// </summary>
    public sealed class ExcelModelParameter
    {
        [ExcelColumnName("零件名称")] public string? ComponentName { get; set; }
        [ExcelColumnName("参数名称")] public string? ParameterName { get; set; }
        [ExcelColumnName("参数类型")] public string? ParameterType { get; set; }
        [ExcelColumnName("表达式")] public string? Expression { get; set; }
        [ExcelColumnName("执行")] public string? Execute { get; set; }
        [ExcelColumnName("重建")] public string? AllowRebuild { get; set; }
        [ExcelColumnName("保留")] public string? Keep { get; set; }

        /// <summary>
        /// Defaults to true: only a trimmed 否 turns execution off, so an empty or missing cell
        /// allows it.
        /// </summary>
        [JsonIgnore] public bool AllowExecute => Execute?.Trim() != "否";

        /// <summary>
        /// The opposite default: only a trimmed 是 marks the parameter as kept.
        /// </summary>
        [JsonIgnore] public bool Undeletable => Keep?.Trim() == "是";

        /// <summary>
        /// Example: part A, type Dim, name D1, expression 10 gives A-Dim-D1: 10.
        /// </summary>
        public override string ToString() => $"{ComponentName}-{ParameterType}-{ParameterName}: {Expression}";
    }

    /// <summary>
    /// 参数表“配置”页：名称-值
    /// </summary>
    public sealed class ExcelConfigParameter
    {
        public Dictionary<string, string?> Values { get; set; } = new Dictionary<string, string?>();
    }
}
