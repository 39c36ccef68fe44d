/*
 * Request data with a domain and admin credentials, plus five optional filters: payment state,
 * accounting state, account id, and a from/to date pair.
 */
using System;

namespace BrideVik.Web.Interfaces
{
    public class GetInvoiceInfosRequest
    {
        public string DomainName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }
        
        public PaymentState? InvoiceStateFilter { get; set; }
        
        public InvoiceAccountingState? InvoiceAccountingStateFilter { get; set; }

        public int? AccountIdFilter { get; set; }

        /// <summary>
        /// Both date bounds are nullable, so either one can be left null independently of the
        /// other.
        /// </summary>
        public DateTime? FromFilter { get; set; }

        public DateTime? ToFilter { get; set; }
    }
}
