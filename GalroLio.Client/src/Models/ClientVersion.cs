/*
 * One released client build, with TryParse turning its version text into a System.Version.
 */
using System;

namespace GalroLio.Client.Models {
    public sealed class ClientVersion {
        public string Id { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string FileVaultStoreName { get; set; }
        public string Version { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public Version ParsedVersion { get; set; }

        /// <summary>
        /// Returns false and leaves ParsedVersion unchanged for null, empty or unparsable text. A
        /// single leading "v" or "V" is stripped first, so "v1.2.3" parses to 1.2.3.
        /// </summary>
        public bool TryParse() {
            if(string.IsNullOrEmpty(this.Version)) {
                return false;
            }

            var strVersion = this.Version;
            if(strVersion.StartsWith("v", StringComparison.OrdinalIgnoreCase)) {
                strVersion = strVersion.Substring("v".Length);
            }

            if(System.Version.TryParse(strVersion, out var version)) {
                this.ParsedVersion = version;
                return true;
            }

            return false;
        }
    }
}
