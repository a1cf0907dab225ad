/*
 * Reads the example ParameterTable.xlsx through ParameterContext's static methods, then checks
 * what Solve gives for its rows and for hand-written expressions under fixed inputs. Results are
 * keyed by parameter name, or by type where the name is null, so ToDictionary needs those keys to
 * be distinct.
 */
using GalroLio.Controls;
using GalroLio.Controls.Models;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace GalroLio.Tests.Controls
{
    // ParameterContext's own constructor builds UIProperty inputs, which Mono cannot load (WPF brush field):
    // the tests reach Solve's rules through its static core on the example table's model rows.
    public class ParameterContextTests
    {
        /// <summary>
        /// The workbook is expected in the test output folder under Controls/Data.
        /// </summary>
        private static readonly string Table = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Controls", "Data", "ParameterTable.xlsx");

        private static Dictionary<string, object> Inputs(string doorType) => new Dictionary<string, object>
        {
            ["宽度"] = 800d, ["高度"] = 2000d, ["板厚"] = 1.5d, ["带门"] = true, ["门型"] = doorType, ["门宽"] = 400d
        };

        [Fact]
        public void Solve_ExampleTable_GivesValuesLeavesComponentRowsAndKeepsErrors()
        {
            var parameters = ParameterContext.ReadModelParameters(Table);
            var results = ParameterContext.Solve(parameters, Inputs("双门"), Table).ToDictionary(r => r.ModelParameter.ParameterName ?? r.ModelParameter.ParameterType!);

            Assert.Equal(8, results.Count);
            Assert.Equal(1997d, results["D1@草图1"].Value);
            Assert.Equal(800d, results["柜宽"].Value);
            Assert.Equal(true, results["零件"].Value);
            Assert.Equal("RAL9003", results["颜色"].Value);
            Assert.Equal("双开", results["配置"].Value);
            Assert.Equal(3d, results["门缝"].Value);
            Assert.All(results.Values.Where(r => r.ModelParameter.ParameterName != "错误示例"), r => Assert.False(r.HasError, r.ToString()));

            // A row marked for a component is not evaluated here: its Value stays null and it
            // carries no error.
            var forComponent = results["门板深度"];
            Assert.True(forComponent.ForComponent);
            Assert.Null(forComponent.Value);

            var failed = results["错误示例"];
            Assert.True(failed.HasError);
            // The error message names the expression that failed.
            Assert.Contains("宽度*深度", failed.Exception!.Message);
        }

        [Fact]
        public void Solve_FunctionsPrecedenceLatinNamesAndNestedLookups()
        {
            var inputs = new Dictionary<string, object>(Inputs("双门")) { ["color_count"] = 3d, ["cost"] = 5d };
            // Traced with 宽度 = 800: sqrt(400)+1 = 21; 3·2+5 = 11; 900 > 850 is true; 1600 ≥ 1700
            // is false. 2^3*2 = 16 shows that ^ binds tighter than * (otherwise it would be 64).
            // Both lookups give 3, the table's 门缝 for 双门, so the space after the comma is
            // accepted.
            var expressions = new[]
            {
                "sqrt(宽度/2)+1", "color_count*2+cost", "宽度+100>850", "宽度*2>=1700", "2^3*2",
                "if(带门,#(门型表,门缝,{门型,门型}),0)", "#(门型表,门缝,{门型, 门型})",
            };
            var rows = expressions.Select(e => new ExcelModelParameter { ParameterName = e, Expression = e });

            var results = ParameterContext.Solve(rows, inputs, Table);

            Assert.All(results, r => Assert.False(r.HasError, r.Exception?.Message));
            Assert.Equal(new object[] { 21d, 11d, true, false, 16d, 3d, 3d }, results.Select(r => r.Value));
        }

        [Fact]
        public void ReadModelParameters_ReadsFlagsOfEachRow()
        {
            var rows = ParameterContext.ReadModelParameters(Table).ToDictionary(r => r.ParameterName ?? r.ParameterType!);

            Assert.Equal("侧板.SLDPRT", rows["D1@草图1"].ComponentName);
            // AllowRebuild stays as the cell's text, while AllowExecute and Undeletable come back
            // as bools.
            Assert.Equal("1", rows["零件"].AllowRebuild);
            Assert.False(rows["门缝"].AllowExecute);
            Assert.True(rows["颜色"].AllowExecute);
            Assert.True(rows["柜宽"].Undeletable);
            Assert.False(rows["颜色"].Undeletable);
        }
    }
}
