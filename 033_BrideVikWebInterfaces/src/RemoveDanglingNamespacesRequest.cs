/*
 * Holds admin credentials and an array of namespace names.
 */
namespace BrideVik.Web.Interfaces
{
    public class RemoveDanglingNamespacesRequest
    {
        public string AdminUserName { get; set; }
        public string Password { get; set; }
        public string[] Namespaces { get; set; }
    }
}
