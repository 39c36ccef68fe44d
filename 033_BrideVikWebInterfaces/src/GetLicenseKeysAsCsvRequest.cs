/*
 * Holds admin credentials and the id of one partner order.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetLicenseKeysAsCsvRequest
    {
        public string AdminUserName { get; set; }
        public string AdminUserPassword { get; set; }
        public int PartnerOrderId { get; set; }
    }
}
