/*
 * One product line: generic product id, display name, product type, and whether a granted users
 * count is required.
 */
namespace BrideVik.Web.Interfaces
{
    public class PartnerProductLineInfo
    {
        public string GenericProductId { get; set; }

        public string DisplayName { get; set; }

        public PartnerProductType ProductType { get; set; }

        public bool IsGrantedUsersCountRequired { get; set; }
    }
}
