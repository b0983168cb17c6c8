/*
 * Groups the realm id, tokens, client id and secret, and QBApi string as freely settable
 * properties.
 */
namespace QBDCls.Models
{
    public class QBCredentials
    {
        public string RealmId { get; set; }
        public string QBRefreshToken { get; set; }
        public string QBToken { get; set; }

        public string clientId { get; set; }
        public string clientSecret { get; set; }

        public string QBApi { get; set; }
    }
}
