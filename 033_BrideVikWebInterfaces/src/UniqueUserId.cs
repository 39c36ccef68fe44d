/*
 * Pairs an int user id with a UserIdType that qualifies it.
 */
namespace BrideVik.Web.Interfaces
{
    public class UniqueUserId
    {
        public int UserId { get; set; }

        public UserIdType UserIdType { get; set; }
    }
}
