/*
 * Holds one log entry: a type, the owning account id, an optional admin user id and a timestamped
 * message.
 */
using System;

namespace BrideVik.Web.Interfaces.Model
{
    public class ActivityLog
    {
        public int Id { get; set; }

        public ActivityLogType ActivityLogType { get; set; }

        public int AccountId { get; set; }

        public int? AdminUserId { get; set; }

        public DateTime LoggedOn { get; set; }

        public string Message { get; set; }
    }
}
