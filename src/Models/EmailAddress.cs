/*
 * Wraps a single email address string; Vendor uses it for its primary email.
 */
namespace QBDCls.Models
{
    public class EmailAddress
    {
        public string Address { get; set; }
    }
}
