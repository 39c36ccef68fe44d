/*
 * Holds admin credentials, a partner order id and a recipient email address.
 */
namespace BrideVik.Web.Interfaces
{
    public class SendLicenseKeysRequest
    {
        public string AdminUserName { get; set; }
        public string AdminUserPassword { get; set; }
        public int PartnerOrderId { get; set; }
        public string RecipientEmail { get; set; }
    }
}
