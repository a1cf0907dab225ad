/*
 * One advanced-search condition: a property name, a value and a comparison symbol.
 */
namespace GalroLio.Client.Models {
    public sealed class AdvanceSearchProperty {
        public string InnerName { get; set; }
        public object Value { get; set; }
        public string Symbol { get; set; } = "=＝";
    }
}
