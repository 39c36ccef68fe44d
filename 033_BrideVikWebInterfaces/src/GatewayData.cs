/*
 * Groups a gateway with its license and license template model objects in one settable record.
 */
using BrideVik.Web.Interfaces.Model;

namespace BrideVik.Web.Interfaces
{
    public class GatewayData
    {
        public Gateway Gateway { get; set; }

        public License License { get; set; }

        public LicenseTemplate LicenseTemplate { get; set; }
    }
}
