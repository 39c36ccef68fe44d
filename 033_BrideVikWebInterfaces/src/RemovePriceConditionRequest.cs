/*
 * Holds admin credentials and the id of one price condition.
 */
namespace BrideVik.Web.Interfaces
{
    public class RemovePriceConditionRequest
    {
        public string AdminUserName { get; set; }
        public string Password { get; set; }
        public int PriceConditionId { get; set; }
    }
}
