using GalroLio.CADUtils;
using GalroLio.CADUtils.Exchange;
using GalroLio.Sw.Utils;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace GalroLio.Tests.Sw
{
    // BendTable 的 AutoCAD 部分：AutoCADScriptBuilder 写脚本并启动 acad（stand-in），LGZWB 画出简易折弯图
    [Collection("Sw")]
    public class BendTableAcadTests : SwTestBase
    {
        [Fact]
        public void Action_RunsLgzwbInAcadAndReadsBackTheParameter()
        {
            var data = new SimpleBendTableData
            {
                TemplatePath = Path.Combine(BaseDir, "Assets", "SimpleBendTable", "简易折弯图.dwg"),
                OutputPath = Path.Combine(Dir, "柜体_简易折弯图.dwg"),
            };
            data.TitleAttriDict["项目名称"] = "配电柜A";
            data.SheetMetalAttriDictLst.Add(new Dictionary<string, string> { { "序号", "1" }, { "名称", "门板" }, { "数量", "2" } });
            var builder = new AutoCADScriptBuilder<SimpleBendParameter>(Path.Combine(BaseDir, "acad.exe"), new SimpleBendParameter(data) { Errors = { "上次的错误" } });

            var result = builder.Action("LGZWB");

            Assert.Empty(result.Errors);
            Assert.Equal(data.OutputPath, result.Data.OutputPath);
            var dwg = File.ReadAllText(data.OutputPath);
            Assert.Contains("INSERT\t图框", dwg);
            Assert.Contains("配电柜A", dwg);
            Assert.Contains("门板", dwg);
        }
    }
}
