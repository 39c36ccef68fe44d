/*
 * Fields shared by Invoice and Quotation: the addressee, tax and currency, the licensed user
 * counts, the service and software prices with their discounts, and the service and update support
 * periods. It is abstract, so only those subclasses are created.
 */
using System;

namespace BrideVik.Web.Interfaces.Model
{
    public abstract class LicenseFeeBase
    {
        public int Id { get; set; }
        public DateTime CreatedOn { get; set; }
        public string Comment { get; set; }
        public int AccountId { get; set; }
        public float TaxInPercentage { get; set; }
        public string AddresseeCountryCode { get; set; }
        public string AddresseeEmail { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// Five address lines, the same layout that PartnerInvoice uses.
        /// </summary>
        public string AddresseeLine1 { get; set; }
        public string AddresseeLine2 { get; set; }
        public string AddresseeLine3 { get; set; }
        public string AddresseeLine4 { get; set; }
        public string AddresseeLine5 { get; set; }
        public int LicenseTemplateId { get; set; }
        public LicenseFeeType LicenseFeeType { get; set; }
        public int GrantedUsersCount { get; set; }
        public int? GrantedApplicationsCount { get; set; }
        public int? GrantedUsersCountPerApplication { get; set; }
        public int? AddedGrantedUsersCount { get; set; }
        /// <summary>
        /// ServiceFeeUnitType defines only Month, so a unit here is one month of service for one
        /// user.
        /// </summary>
        public float ServiceFeePerUserPerUnit { get; set; }
        public ServiceFeeUnitType ServiceFeeUnitType { get; set; }
        public DateTime? ServiceStartsOn { get; set; }
        public DateTime? ServiceEndsOn { get; set; }
        public float SoftwarePriceExtra { get; set; }
        public float SoftwarePricePerUser { get; set; }
        public SoftwarePriceType SoftwarePriceType { get; set; }
        public DateTime? SoftwareUpdateSupportStartsOn { get; set; }
        public DateTime? SoftwareUpdateSupportEndsOn { get; set; }

        public bool IsBoundToSpecificHardware { get; set; }

        /// <summary>
        /// Gross and net totals are stored as separate fields next to TaxInPercentage.
        /// </summary>
        public float TotalBillingAmountGross { get; set; }
        public float TotalBillingAmountNet { get; set; }
        
        
        /// <summary>
        /// Percentage discounts are kept separately for the service part and the software part,
        /// with the same names as in PriceCondition.
        /// </summary>
        public float ServiceDiscountPercentage { get; set; }
        public float SoftwareDiscountPercentage { get; set; }
        public float CurrencyFactor { get; set; }
    }
}
