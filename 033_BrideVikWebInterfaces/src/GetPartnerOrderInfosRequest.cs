/*
 * Holds admin credentials, a nullable partner id, a flag for deleted orders, and nullable from and
 * to dates.
 */
using System;
namespace BrideVik.Web.Interfaces
{
    public class GetPartnerOrderInfosRequest
    {
        public string AdminUserName { get; set; }
        public string AdminUserPassword { get; set; }
        public int? PartnerId { get; set; }
        public bool IncludeDeletedOrders { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
}
