/*
 * A versioned license template. It fixes the product, usage, period and feature types, the CHF
 * list prices, the granted user range and default, and the renewal, billing and hardware transfer
 * rules, whose names recur in License and LicenseFeeBase.
 */
using System;

namespace BrideVik.Web.Interfaces.Model
{
    public class LicenseTemplate
    {
        public int Id { get; set; }

        public int OriginalLicenseTemplateId { get; set; }
        public int Version { get; set; }

        public string Name { get; set; }
        
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DeactivatedOn { get; set; }
        public string DeactivatedBy { get; set; }

        /// <summary>
        /// The enum defaults are Basic, Demo, Subscription and Gateway, so a template built without
        /// setting these is a Demo Gateway subscription.
        /// </summary>
        public LicenseFeatureType LicenseFeatureType { get; set; }
        public LicenseUsageType LicenseUsageType { get; set; }
        public LicensePeriodUsageType LicensePeriodUsageType { get; set; }
        public LicensedProductType LicensedProductType { get; set; }

        public bool IsRenewalAllowed { get; set; }
        public int? MaxLicensesPerAccount { get; set; }
        public int? RenewalLicenseTemplateId { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// An AccountId of the account for which this license template is used. MUST be null for default templates. 
        /// </summary>
        public int? AccountId { get; set; }

        public bool IsInternal { get; set; }
        public string InternalComment { get; set; }

        // Prices are duplicates here for legacy reasons. Always use CHF prices.
        public float SoftwarePricePerUserInCHF { get; set; }   
        public float ServiceFeePerUserPerMonthInCHF { get; set; }
        public float SoftwarePriceExtraInCHF { get; set; }

        /// <summary>
        /// The minimum is required, while MaxGrantedUsersCount is nullable and so may be left
        /// unset.
        /// </summary>
        public int MinGrantedUsersCount { get; set; }
        public int? MaxGrantedUsersCount { get; set; }

        public int DefaultGrantedUsersCount { get; set; }

        public int? GrantedApplicationsCount { get; set; }
        public int? GrantedUsersCountPerApplication { get; set; }

        /// <summary>
        /// Defaults to PerRegistration, the 0 member.
        /// </summary>
        public GatewayUserCountMode UserCountMode { get; set; }

        public int? SoftwareUpdateSupportPeriodInYears { get; set; }
        public int ServiceBillingPeriodInMonths { get; set; }

        public bool IsBoundToSpecificHardware { get; set; }
        public int MaxAllowedNumberOfHardwareLicenseTransfers { get; set; } 
        public int HardwareLicenseTransferPeriodInMonths { get; set; } 
    }
}
