/*
 * Holds vendor data, with nested objects for email, phone numbers, addresses, term and currency
 * references, and metadata. Those nested properties start out null, so readers must check them
 * before reaching into their fields.
 */
namespace QBDCls.Models
{
    public class Vendor
    {
        public string Id { get; set; }
        public string SyncToken { get; set; }
        public ModificationMetaData MetaData { get; set; }
        public string Title { get; set; }
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string FamilyName { get; set; }
        public string Suffix { get; set; }
        public string CompanyName { get; set; }
        public string DisplayName { get; set; }
        public string PrintOnCheckName { get; set; }
        public EmailAddress PrimaryEmailAddr { get; set; }
        /// <summary>
        /// TermRef uses the three-field reference, while CurrencyRef uses the two-field one.
        /// </summary>
        public ReferenceType TermRef { get; set; }
        public string Source { get; set; }
        public string GSTIN { get; set; }
        public PhysicalAddress BillAddr { get; set; }
        public TelephoneNumber Fax { get; set; }
        public string BusinessNumber { get; set; }
        public CurrencyReferenceType CurrencyRef { get; set; }
        public TelephoneNumber Mobile { get; set; }
        public TelephoneNumber PrimaryPhone { get; set; }
        public string TaxReportingBasis { get; set; }
        /// <summary>
        /// Active and BillRate are value types, so unset they read as false and zero rather than
        /// null.
        /// </summary>
        public bool Active { get; set; }
        public decimal BillRate { get; set; }
        public WebAddress WebAddr { get; set; }
      
    }
}
