/*
 * Holds, as plain settable properties, an admin's name and password plus a partner order's
 * partner, license template, quantity, recipient email, reference and comment. The granted user
 * count and the partner customer are nullable.
 */
namespace BrideVik.Web.Interfaces
{
    public class AddPartnerOrderRequest
    {
        public string AdminUserName { get; set; }
        public string AdminUserPassword { get; set; }
        public int PartnerId { get; set; }
        public int LicenseTemplateId { get; set; }
        public int? GrantedUsersCount { get; set; }
        public int Quantity { get; set; }
        public string LicenseKeysRecipientEmail { get; set; }
        public int? PartnerCustomerId { get; set; }
        public string Reference { get; set; }
        public string Comment { get; set; }
    }
}
