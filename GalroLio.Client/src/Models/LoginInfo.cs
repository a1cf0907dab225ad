/*
 * Account details of the logged-in user, with enterprise data held in a separate EnterpriseInfo
 * object.
 */
using System;

namespace GalroLio.Client.Models {
    public sealed class LoginInfo {
        public DateTime CreateTime { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public bool Enable { get; set; }
        public string Qtip { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// UserType is an int here, while LoginData.UserType is a string, so the two are not
        /// interchangeable.
        /// </summary>
        public int UserType { get; set; }
        public EnterpriseInfo EnterpriseInfo { get; set; }
    }
    /// <summary>
    /// Company, tax, bank and contact details attached to a user account.
    /// </summary>
    public sealed class EnterpriseInfo {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string CompanyName { get; set; }
        public string TaxCode { get; set; }
        public string Address { get; set; }
        public string TelephoneNumber { get; set; }
        public string Bank { get; set; }
        public string Account { get; set; }
        public string Contact { get; set; }
        public string Email { get; set; }
    }

}
