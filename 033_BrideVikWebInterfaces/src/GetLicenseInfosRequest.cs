/*
 * Request data with a domain and admin credentials, an optional account id filter, and two flags
 * for deleted items and gateways.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetLicenseInfosRequest
    {
        public string DomainName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public int? AccountIdFilter { get; set; }

        public bool IncludeDeleted { get; set; }

        public bool IncludeGateways { get; set; }
    }
}
