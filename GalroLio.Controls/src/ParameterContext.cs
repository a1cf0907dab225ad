/*
 * Loads a parameterized template's Excel workbook and turns its input rows into UI properties
 * whose linked values, visibility and read-only state are recomputed from expressions whenever an
 * input changes. The constructor reads the input sheet, the model sheet and an optional
 * configuration sheet. It builds one property per input row, with each group row collecting the
 * rows after it, hooks every property's change notification to Refresh, and then runs one Refresh.
 * Solve evaluates each model parameter's expression against the current input values, keyed by Id,
 * and records failures on the result instead of throwing. ExpressionResult carries one such
 * outcome.
 */
using GalroLio.Controls.Models;
using GalroLio.Controls.UIProperties;
using GalroLio.Controls.Utils;
using MiniExcelLibs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GalroLio.Controls
{
    /// <summary>
    /// 参数化模板的参数表：输入参数生成界面属性，模型参数由表达式计算
    /// </summary>
    public sealed class ParameterContext
    {
        /// <summary>
        /// Guards Refresh against re-entry. Values pushed by UpdateValue may raise
        /// NotifyValueChanged, which calls Refresh again; those nested calls return at once instead
        /// of recursing.
        /// </summary>
        private bool _refreshing;

        public ParameterContext(string excelFile)
        {
            ExcelFile = excelFile;
            var sheets = MiniExcel.GetSheetNames(excelFile);
            // Rows are read from A2 onward, and rows whose Type is blank are dropped. A type that
            // CreateProperty does not know throws from the constructor.
            ExcelInputParameters = MiniExcel.Query<ExcelInputParameter>(excelFile, "输入参数", startCell: "A2").Where(p => !string.IsNullOrWhiteSpace(p.Type)).ToList();
            ModelParameters = ReadModelParameters(excelFile);
            // The configuration sheet is optional. ToDictionary throws if two rows share a name,
            // and a row without a 值 column gets a null value.
            if (sheets.Contains("配置"))
            {
                ExcelConfigParameter = new ExcelConfigParameter
                {
                    Values = MiniExcel.Query(excelFile, true, "配置", startCell: "A2").Cast<IDictionary<string, object>>()
                        .Where(p => p.TryGetValue("名称", out var n) && n != null)
                        .ToDictionary(p => p["名称"].ToString(), p => p.TryGetValue("值", out var v) ? v?.ToString() : null)
                };
            }

            var inputs = new List<UIProperty>();
            // The most recent group row. Every later non-group row becomes its child until the
            // next group row appears. Rows before the first group have no parent, and group rows
            // are still added to the flat list.
            EmptyUIProperty? group = null;
            foreach (var input in ExcelInputParameters)
            {
                var property = CreateProperty(input);
                if (property is EmptyUIProperty empty)
                {
                    group = empty;
                }
                else if (group != null)
                {
                    property.ParentName = group.Name;
                    group.Children.Add(property);
                }
                property.NotifyValueChanged += _ => Refresh();
                inputs.Add(property);
            }
            InputParameters = inputs;
            // Computes the initial linkage and visibility once, after every property exists, so
            // that expressions can see all input values.
            Refresh();
        }

        public string ExcelFile { get; }

        public IReadOnlyList<ExcelInputParameter> ExcelInputParameters { get; }

        public IReadOnlyList<ExcelModelParameter> ModelParameters { get; }

        public ExcelConfigParameter? ExcelConfigParameter { get; }

        public IReadOnlyList<UIProperty> InputParameters { get; }

        private IReadOnlyDictionary<string, object> GetInputValues()
        {
            // Properties without an Id, such as group rows, are left out. A duplicate Id makes
            // ToDictionary throw.
            return InputParameters.Where(p => !string.IsNullOrEmpty(p.Id)).ToDictionary(p => p.Id!, p => p.GetValue());
        }

        public IReadOnlyList<ExpressionResult> Solve()
        {
            return Solve(ModelParameters, GetInputValues(), ExcelFile);
        }

        public static IReadOnlyList<ExcelModelParameter> ReadModelParameters(string excelFile)
        {
            return MiniExcel.Query<ExcelModelParameter>(excelFile, "模型参数", startCell: "A2").Where(p => !string.IsNullOrWhiteSpace(p.Expression)).ToList();
        }

        /// <summary>
        /// 按输入值计算模型参数，[&amp;参数@零件] 留给零件取值，计算出错的记在结果上
        /// </summary>
        public static IReadOnlyList<ExpressionResult> Solve(IEnumerable<ExcelModelParameter> modelParameters, IReadOnlyDictionary<string, object> inputs, string? tableFile)
        {
            var results = new List<ExpressionResult>();
            foreach (var parameter in modelParameters)
            {
                var result = new ExpressionResult(parameter);
                // Leading whitespace is ignored, so "  [&x@y]" also counts as a component value
                // and is never evaluated here.
                if (parameter.Expression!.TrimStart().StartsWith("[&"))
                {
                    result.ForComponent = true;
                }
                else
                {
                    try
                    {
                        result.Value = ExpressionUtils.GetResult(parameter.Expression, inputs, tableFile);
                    }
                    catch (Exception ex)
                    {
                        // The exception is stored rather than rethrown, so one failing expression
                        // does not stop the remaining parameters. The output keeps the input
                        // order, with one result per parameter.
                        result.Exception = ex;
                    }
                }
                results.Add(result);
            }
            return results;
        }

        /// <summary>
        /// 按当前输入值重新计算联动、可见、只读
        /// </summary>
        public void Refresh()
        {
            if (_refreshing)
            {
                return;
            }

            _refreshing = true;
            try
            {
                foreach (var property in InputParameters)
                {
                    // Properties are handled in list order, and Apply rereads the input values for
                    // each expression. A value linked earlier in this pass is therefore already
                    // visible to later expressions, but earlier properties are not re-evaluated in
                    // the same pass.
                    Apply(property.RelationExpression, property.UpdateValue);
                    // Only a boolean true shows the property. Any other result, such as 1 or
                    // "true", hides it.
                    Apply(property.VisibleExpression, r => property.Visibility = r is true);
                    Apply(property.ReadonlyExpression, r => property.Readonly = r is true);
                }
            }
            finally
            {
                _refreshing = false;
            }
        }

        private void Apply(string? expression, Action<object> apply)
        {
            // A null or blank expression leaves the property untouched.
            if (string.IsNullOrWhiteSpace(expression))
            {
                return;
            }

            try
            {
                apply(ExpressionUtils.GetResult(expression!, GetInputValues(), ExcelFile));
            }
            catch (Exception)
            {
                // 输入未填完整时无法计算，保持原状态
            }
        }

        private static UIProperty CreateProperty(ExcelInputParameter p)
        {
            // Options are separated by '|', trimmed, and stripped of empty entries. For example,
            // "10| 20 ||30" gives ["10","20","30"], and a null Options gives an empty list.
            var options = p.Options?.Split('|').Select(o => o.Trim()).Where(o => o.Length > 0).ToList() ?? [];
            // The value is parsed with the invariant culture, so "2.5" works but "2,5" does not. A
            // value that does not parse gives null.
            double? number = double.TryParse(p.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
            UIProperty property = p.Type!.Trim() switch
            {
                "分组" => new EmptyUIProperty(p.Name!, p.Description!),
                "单值-数值-输入" => new NumberUIProperty(p.Name!, p.Description!, p.Value!, p.Id) { NumberRange = NumberRange.Parse(p.Range) },
                "单值-数值-下拉" => new NumberSelectUIProperty(p.Name!, p.Description!, number, options.Select(o => double.Parse(o, CultureInfo.InvariantCulture)).ToList(), p.Id),
                "单值-整数-输入" => new IntUIProperty(p.Name!, p.Description!, (int?)number, p.Id) { NumberRange = NumberRange.Parse(p.Range) },
                "单值-整数-下拉" => new IntSelectUIProperty(p.Name!, p.Description!, (int?)number, options.Select(int.Parse).ToList(), p.Id),
                "单值-布尔-下拉" => new BoolUIProperty(p.Name!, p.Description!, string.IsNullOrEmpty(p.Value) ? null : p.Value == "是", p.Id),
                "单值-字符串-输入" => new StringUIProperty(p.Name!, p.Description!, p.Value, p.Id),
                "单值-字符串-下拉" => new StringSelectUIProperty(p.Name!, p.Description!, p.Value!, options, p.Id),
                "单值-颜色-选择" => new RALColorSelectUIProperty(p.Name!, p.Description!, p.Value!, options, p.Id),
                _ => throw new NotSupportedException($"不支持的输入参数类型：{p.Type}, {p.Name}")
            };
            // The expressions are copied onto the property so that Refresh can evaluate them
            // later.
            property.Unit = p.Unit;
            property.VisibleExpression = p.VisibleExpression;
            property.RelationExpression = p.RelationExpression;
            property.ReadonlyExpression = p.ReadonlyExpression;
            return property;
        }
    }

    /// <summary>
    /// 一条模型参数的计算结果
    /// </summary>
    public sealed class ExpressionResult
    {
        public ExpressionResult(ExcelModelParameter modelParameter)
        {
            ModelParameter = modelParameter;
        }

        public ExcelModelParameter ModelParameter { get; }

        public object? Value { get; set; }

        /// <summary>
        /// Set by Solve for expressions that start with "[&amp;". In that case Value stays null.
        /// </summary>
        public bool ForComponent { get; internal set; }

        public Exception? Exception { get; internal set; }

        public bool HasError => Exception != null;

        /// <summary>
        /// Shows "错误" in place of the value when evaluation failed.
        /// </summary>
        public override string ToString() => $"{ModelParameter} => {(HasError ? "错误" : Value)}";
    }
}
