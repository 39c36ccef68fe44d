/*
 * Pairs a PartnerInfo summary with its PartnerOrder model object.
 */
using BrideVik.Web.Interfaces.Model;

namespace BrideVik.Web.Interfaces
{
    public class PartnerOrderInfo
    {
        public PartnerInfo PartnerInfo { get; set; }

        public PartnerOrder PartnerOrder { get; set; }
    }
}
