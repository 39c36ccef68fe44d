/*
 * Plain record of an admin user: id, name, password string and permissions text, with no logic.
 */
namespace BrideVik.Web.Interfaces.Model
{
    public class AdminUser
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Password { get; set; }

        public string Permissions { get; set; }
    }
}
