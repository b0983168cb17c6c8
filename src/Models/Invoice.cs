/*
 * Carries invoice data as plain properties; dates and amounts are strings rather than DateTime or
 * decimal, so callers parse them.
 */
namespace QBDCls.Models
{
    public class Invoice
    {
        public string Id { get; set; }
        public string SyncToken { get; set; }
        public ModificationMetaData MetaData { get; set; }
        public string DocNumber { get; set; }
        public string TxnDate { get; set; }
        public string DueDate { get; set; }
        /// <summary>
        /// Totals are not parsed or checked here.
        /// </summary>
        public string TotalAmt { get; set; }
        public string Balance { get; set; }
        public string CustomerRef { get; set; }
        public string CustomerID { get; set; }
    }
}
