/*
 * A license key issued under a partner order and a license template. It stores both IsDeleted and
 * DeletedOn, and LicenseId is nullable, so a key can exist without a license id.
 */
using System;

namespace BrideVik.Web.Interfaces.Model
{
    public class LicenseKey
    {
        public int Id { get; set; }

        public int PartnerId { get; set; }
        public int PartnerOrderId { get; set; }

        public string Key { get; set; }

        public DateTime CreatedOn { get; set; }
        public DateTime ExpiresOn { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool IsDeleted { get; set; }

        public int LicenseTemplateId { get; set; }
        public string LicenseAgreementVersion { get; set; }
        /// <summary>
        /// Has the same name as Partner.LicenseKeyAllowedCountries, which is documented as
        /// comma-separated 2-letter codes.
        /// </summary>
        public string AllowedCountries { get; set; }
        public string ProductId { get; set; }
        public int? LicenseId { get; set; }
    }
}
