/*
 * Maps each model custom-property name to its tag in the export template. The view model seeds one
 * product-info row per entry.
 */
using System.Collections.Generic;

namespace GalroLio.Controls
{
    /// <summary>
    /// 产品与客户信息：模型自定义属性名，及导出模板中的标签
    /// </summary>
    public static class ProductCustomerManager
    {
        public static IReadOnlyList<(string field, string tag)> Properties { get; } =
        [
            ("项目名称", "projectName"),
            ("产品名称", "productName"),
            ("产品型号", "productModel"),
            ("客户名称", "customerName"),
            ("合同编号", "contractNo"),
            ("交货日期", "deliveryDate"),
            ("柜体数量", "quantity"),
        ];
    }
}
