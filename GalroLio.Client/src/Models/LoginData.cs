/*
 * Login result holding the user's info, two name-to-number maps, and group names.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalroLio.Client.Models {
    public sealed class LoginData {
        public string Trial { get; set; }
        public string UserType { get; set; }
        public LoginInfo Info { get; set; }
        public Dictionary<string, int> Auth { get; set; }
        public Dictionary<string, int> Days { get; set; }
        public string[] GroupInnerNames { get; set; }
        /// <summary>
        /// True only when GroupInnerNames holds an entry exactly equal to "Admin", compared
        /// case-sensitively; a null array gives false.
        /// </summary>
        public bool IsAdmin() {
            var items = this.GroupInnerNames;
            if(items is null) {
                return false;
            }
            return items.Any(p => p == "Admin");
        }
    }
}
