/*
 * Wraps one web address string, used for a vendor's web address.
 */
namespace QBDCls.Models
{
    public class WebAddress
    {
        public string URI { get; set; }

    }
}
