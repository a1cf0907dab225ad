/*
 * Paged advanced-search request: a classify id, a list of property conditions, and a start offset
 * with a page size that defaults to 20.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GalroLio.Client.Models {
    public sealed class AdvanceSearchRequest {
        [JsonPropertyName("classifyId")]
        public string ClassifyId { get; set; }
        public IList<AdvanceSearchProperty> Properties { get; set; }
        public int Start { get; set; }
        public int Limit { get; set; } = 20;
    }
}
