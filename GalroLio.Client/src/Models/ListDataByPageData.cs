/*
 * Page containers of the same shape: one for model data items and one for template model items,
 * each with a Total.
 */
using System.Collections.Generic;

namespace GalroLio.Client.Models {
    public sealed class ListDataByPageData {
        public IReadOnlyList<ModelDataItem> Items { get; set; }
        public int Total { get; set; }
    }

    public sealed class ListTplDataByPageData {
        public IReadOnlyList<SwTemplateModelDataItem> Items { get; set; }
        public int Total { get; set; }
    }
}
