namespace BrideVik.Web.Interfaces.Model
{
    using System;

    using BrideVik.Web.Interfaces;
    
    /// <summary>
    /// Represents an indirect customer of a partner / reseller, meaning this customer has no
    /// dedicated direct licensee account (with AccountId&gt;=1).
    /// This must be a unique pair of company name and first name + last name.
    /// </summary>
    public class PartnerCustomer
    {
        /// <summary>
        /// Belongs to exactly one partner; the same person under another partner is a separate
        /// record.
        /// </summary>
        public int Id { get; set; }
        public int PartnerId { get; set; }

        public DateTime CreatedOn { get; set; }
        public DateTime? DeletedOn { get; set; }

        public bool IsDeleted { get; set; }

        public UserIdType CreatedByUserIdType { get; set; }
        /// <summary>
        /// Interpret together with CreatedByUserIdType, since the id refers to a different user
        /// table per type.
        /// </summary>
        public int CreatedByUserId { get; set; }

        // User info
        public string CompanyName { get; set; }
        public FormOfAddressType FormOfAddressType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }


        /// <summary>
        /// In case a licensee is associated via a partner order (bulk license keys), this
        /// AccountId refers to the licensee account belonging to this indirect customer.
        /// If not set, no such licensee has been created / associated yet.
        /// </summary>
        public int? AccountId { get; set; }

        public int? ExpectedQuantity { get; set; }
        /// <summary>
        /// When true, CustomDiscountPercentage replaces the partner's own discount for this
        /// customer.
        /// </summary>
        public bool HasCustomDiscount { get; set; }
        public float CustomDiscountPercentage { get; set; }

        /// <summary>
        /// Discount currently in effect for this customer, whichever source it came from.
        /// </summary>
        public float CurrentDiscountPercentage { get; set; }

        public string Comment { get; set; }
    }
}
