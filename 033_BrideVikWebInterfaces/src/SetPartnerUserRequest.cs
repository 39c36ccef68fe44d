/*
 * Holds admin credentials and a partner user's record: id, partner id, form of address, names,
 * email, password, and whether the user is a partner admin.
 */
namespace BrideVik.Web.Interfaces
{
    public class SetPartnerUserRequest
    {
        public int Id { get; set; }
        public int PartnerId { get; set; }
        public string AdminUserName { get; set; }
        public string AdminUserPassword { get; set; }

        public FormOfAddressType FormOfAddressType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool IsPartnerAdmin { get; set; }
    }
}
