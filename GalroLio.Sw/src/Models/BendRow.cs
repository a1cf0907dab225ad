/*
 * Row types for the bend table spreadsheet: their ExcelColumnName headers tell MiniExcel which
 * column fills each property. The file also has a holder for the annotation property names.
 */
using MiniExcelLibs.Attributes;

namespace GalroLio.Sw.Models
{
    /// <summary>折弯系数表“边线法兰折弯系数”的一行，单位mm/°</summary>
    public class BendRow
    {
        /// <summary>
        /// The header text must match the sheet's column exactly for the value to bind.
        /// </summary>
        [ExcelColumnName("厚度")]
        public double Thickness { get; set; }

        [ExcelColumnName("半径")]
        public double Radius { get; set; }

        [ExcelColumnName("角度")]
        public double Angle { get; set; }

        [ExcelColumnName("折弯扣除")]
        public double BendCut { get; set; }

        /// <summary>
        /// Lists the row's values in text, for logs and messages.
        /// </summary>
        public override string ToString() => $"厚度={Thickness}, 半径={Radius}, 角度={Angle}, 折弯扣除={BendCut}";
    }

    /// <summary>折弯系数表“褶边折弯K因子”的一行</summary>
    public class HemBendRow
    {
        [ExcelColumnName("厚度")]
        public double Thickness { get; set; }

        [ExcelColumnName("K因子")]
        public double KFactor { get; set; }

        public override string ToString() => $"厚度={Thickness}, K因子={KFactor}";
    }

    /// <summary>工程图外形标注写入的自定义属性（值为尺寸名称）</summary>
    public class BendingAnnotation
    {
        public string Length { get; set; }

        public string BendingVecLength { get; set; }
    }
}
