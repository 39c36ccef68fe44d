/*
 * Holds admin credentials, a maximum count, and nullable account and activity log type filters.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetLatestActivityLogsRequest
    {
        public string AdminUserName { get; set; }
        public string Password { get; set; }
        public int MaxCount { get; set; }
        public int? AccountIdFilter { get; set; }
        public ActivityLogType? ActivityLogTypeFilter { get; set; }
    }
}
