/*
 * One page of client versions plus a Total count.
 */
using System.Collections.Generic;

namespace GalroLio.Client.Models {
    public sealed class ListClientVersionsByPageData {
        public IReadOnlyList<ClientVersion> Items { get; set; }
        public int Total { get; set; }
    }
}
