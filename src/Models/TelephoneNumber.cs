/*
 * Wraps one free-form phone number; Vendor uses it for fax, mobile and phone.
 */
namespace QBDCls.Models
{
    public class TelephoneNumber
    {
        public string FreeFormNumber { get; set; }
    }
}
