/*
 * Query parameters for listing client versions, with property names kept in lower camel case.
 */
using System;

namespace GalroLio.Client.Models {
    public sealed class GetVersionsRequest {
        public DateTime startTime { get; set; }
        public DateTime endTime { get; set; }
        public int limit { get; set; }
        public int page { get; set; }
        public int start { get; set; }

        /// <summary>
        /// Asks for the first page of up to 200 entries, from a fixed start date up to the local
        /// time at the moment of the call.
        /// </summary>
        public static GetVersionsRequest CreateDefault() {
            return new GetVersionsRequest() {
                limit = 200,
                page = 1,
                start = 0,
                startTime = new DateTime(2024, 5, 4),
                endTime = DateTime.Now
            };
        }
    }
}
