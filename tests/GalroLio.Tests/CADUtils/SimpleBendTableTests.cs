/*
 * Runs the LGZWB action through AutoCADScriptBuilder against the acad.exe in the test output
 * folder, and checks what it draws and what it reports. Each test fills a SimpleBendTableData,
 * runs the action, then reads the output back as tab-separated text. In that text an INSERT line
 * opens a block with its name, X and Y, and each later ATTRIB line adds a tag value to the last
 * block opened.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GalroLio.CADUtils;
using GalroLio.CADUtils.Exchange;
using GalroLio.Sw.Utils;
using Xunit;

namespace GalroLio.Tests.CADUtils
{
    // BendTable 的 AutoCAD 部分：AutoCADScriptBuilder 写脚本、启动 acad 替身运行 LGZWB，读回参数与输出图形
    public class SimpleBendTableTests
    {
        private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The Guid prefix gives each call its own output file, so tests never share a drawing.
        /// </summary>
        private static SimpleBendTableData NewData() => new SimpleBendTableData
        {
            TemplatePath = Path.Combine(BaseDir, "Assets", "SimpleBendTable", "简易折弯图.dwg"),
            OutputPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "_简易折弯图.dwg"),
        };

        /// <summary>
        /// Errors starts with a stale entry; both tests expect only this run's errors, so the
        /// action must drop it.
        /// </summary>
        private static SimpleBendParameter RunLgzwb(SimpleBendTableData data) =>
            new AutoCADScriptBuilder<SimpleBendParameter>(Path.Combine(BaseDir, "acad.exe"), new SimpleBendParameter(data) { Errors = { "上次的错误" } }).Action("LGZWB");

        private static List<(string Name, double X, double Y, Dictionary<string, string> Attributes)> ReadInserts(string dwg)
        {
            var inserts = new List<(string, double, double, Dictionary<string, string>)>();
            foreach (var f in File.ReadAllLines(dwg).Select(l => l.Split('\t')))
            {
                // An ATTRIB line before any INSERT would make Last() throw; lines of any other
                // kind are skipped, and an attribute's value is taken from field 5.
                if (f[0] == "INSERT")
                    inserts.Add((f[1], double.Parse(f[2], CultureInfo.InvariantCulture), double.Parse(f[3], CultureInfo.InvariantCulture), new Dictionary<string, string>()));
                else if (f[0] == "ATTRIB")
                    inserts.Last().Item4[f[1]] = f[5];
            }
            return inserts;
        }

        private static Dictionary<string, string> Row(string no, string name) => new Dictionary<string, string> { { "序号", no }, { "名称", name }, { "数量", "2" } };

        [Fact]
        public void Lgzwb_DrawsTitleListsAndBendingBlocksIntoOutput()
        {
            var data = NewData();
            // With MaxRow 2 the three sheet-metal rows split 2 + 1: 门板 and 侧板 go under the first
            // header, and 顶板 goes into a second column with its own header. That is why 钣金明细表头
            // appears twice in the expected order.
            data.MaxRow = 2;
            data.TitleAttriDict["项目名称"] = "配电柜A";
            data.SheetMetalAttriDictLst.AddRange(new[] { Row("1", "门板"), Row("2", "侧板"), Row("3", "顶板") });
            data.PurchaseAttriDictLst.Add(Row("1", "铰链"));
            data.SheetBendingAttriDictLst.Add(Tuple.Create("L形折弯", new Dictionary<string, string> { { "标题", "门板" }, { "L1", "35.5" } }));

            var result = RunLgzwb(data);

            Assert.Empty(result.Errors);
            var inserts = ReadInserts(data.OutputPath);
            Assert.Equal(new[] { "图框", "钣金明细表头", "钣金明细", "钣金明细", "钣金明细表头", "钣金明细", "外购明细表头", "外购明细", "L形折弯" }, inserts.Select(i => i.Name));
            Assert.Equal("配电柜A", inserts[0].Attributes["项目名称"]);
            // 客户名称 was never set, so a title tag absent from TitleAttriDict is expected to come
            // out empty rather than missing.
            Assert.Equal("", inserts[0].Attributes["客户名称"]);
            // 每列 MaxRow 行：第三行另起一列，表头之下逐行排列
            Assert.Equal(new[] { "门板", "侧板", "顶板" }, new[] { inserts[2], inserts[3], inserts[5] }.Select(i => i.Attributes["名称"]));
            Assert.True(inserts[4].X > inserts[1].X && inserts[4].Y == inserts[1].Y);
            Assert.True(inserts[3].Y < inserts[2].Y && inserts[2].Y < inserts[1].Y);
            Assert.True(inserts[6].X > inserts[4].X);
            var bend = inserts[8];
            // L2 and A1 are not in the input, yet they are expected as 0 and 90, so tags the input
            // leaves out are still written.
            Assert.Equal(new Dictionary<string, string> { { "标题", "门板" }, { "L1", "35.5" }, { "L2", "0" }, { "A1", "90" } }, bend.Attributes);
            Assert.True(bend.Y < inserts[3].Y);
            File.Delete(data.OutputPath);
        }

        [Fact]
        public void Lgzwb_ReportsBlockMissingFromTemplateAndUnmatchedBending()
        {
            var data = NewData();
            // The template lacks this block: the expected output keeps 外购明细表头 but has no 外购明细
            // rows, and the error is reported once for both rows.
            data.PurchaseListBlock = "不存在的块";
            data.PurchaseAttriDictLst.AddRange(new[] { Row("1", "铰链"), Row("2", "锁") });
            data.MaxCount = 2;
            // An empty block name matches no bending block: the error is built from the 标题 value
            // and nothing is drawn.
            data.SheetBendingAttriDictLst.Add(Tuple.Create("", new Dictionary<string, string> { { "标题", "侧板" } }));
            foreach (var name in new[] { "W形折弯", "L形折弯", "Z形折弯" })
                data.SheetBendingAttriDictLst.Add(Tuple.Create(name, new Dictionary<string, string>()));

            var result = RunLgzwb(data);

            // The purchase-block error comes first, then the bending errors in input order.
            Assert.Equal(new[] { "模板中缺少块：不存在的块", "侧板：未匹配到折弯图块", "模板中缺少块：W形折弯" }, result.Errors);
            var inserts = ReadInserts(data.OutputPath);
            Assert.Equal(new[] { "图框", "外购明细表头", "L形折弯", "Z形折弯" }, inserts.Select(i => i.Name));
            // 缺少的折弯图不占位置：L、Z 同在第一行，L 在行首
            Assert.Equal((0d, inserts[2].Y), (inserts[2].X, inserts[3].Y));
            File.Delete(data.OutputPath);
        }
    }
}
