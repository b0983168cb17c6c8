/*
 * Two name/value reference shapes; only ReferenceType also carries a type.
 */
namespace QBDCls.Models
{
    public class ReferenceType
    {
        public string name { get; set; }
        public string type { get; set; }
        public string value { get; set; }
    }


    /// <summary>
    /// Vendor uses this for its currency reference.
    /// </summary>
    public class CurrencyReferenceType
    {
        public string name { get; set; }
        public string value { get; set; }

    }
}
