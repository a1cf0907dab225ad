/*
 * Reads one worksheet of a bend deduction table into typed rows with MiniExcel, starting at cell
 * A1, and returns them as a read-only list. A missing file raises FileNotFoundException; any read
 * failure is rewrapped with the file path and the original exception kept as the inner exception.
 */
using GalroLio.CADUtils.Exchange;
using MiniExcelLibs;
using MiniExcelLibs.Csv;
using MiniExcelLibs.OpenXml;
using System;
using System.Collections.Generic;
using System.IO;

namespace GalroLio.Sw.Utils
{
    public static class BendTableReader
    {

        public static IReadOnlyList<T> Read<T>(string file, string sheetName) where T : class ,new()
        {
            if (!File.Exists(file))
                throw new FileNotFoundException("未找到折弯扣除表: " + file);

            try
            {
                var list = new List<T>();
                list.AddRange(MiniExcel.Query<T>(file, sheetName, startCell: "A1")); //读取数据

                return new ReadOnlyBendTableList<T>(list);//返回只读列表
            }
            catch (Exception ex)
            {
                throw new Exception(file + "读取失败：" + ex.Message + "，请检查格式是否错误！", ex);
            }
        }
    }
}
