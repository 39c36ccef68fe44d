/*
 * Holds one account record as plain settable properties with no logic, covering identity, contact,
 * address, billing, locale and activation data.
 */
using System;

namespace BrideVik.Web.Interfaces.Model
{
    public class Account
    {
        public int Id { get; set; }

        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Nullable and kept separate from IsDeleted; nothing in this class keeps the two
        /// consistent, so code that deletes or restores an account has to set both.
        /// </summary>
        public DateTime? DeletedOn { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsConfirmed { get; set; }

        public string CompanyName { get; set; }

        public FormOfAddressType FormOfAddressType { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string PhoneNumber { get; set; }

        public string Website { get; set; }

        public string BillingEmail1 { get; set; }

        public string BillingEmail2 { get; set; }

        public string AddressField1 { get; set; }

        public string AddressField2 { get; set; }

        public string CountryCode { get; set; }

        public string LanguageCode { get; set; }

        public string PostalCode { get; set; }

        public string City { get; set; }

        public string Password { get; set; }

        public string DomainName { get; set; }

        public string Currency { get; set; }

        /// <summary>
        /// Nullable, so an account can exist without an activation code.
        /// </summary>
        public Guid? ActivationCode { get; set; }

        public string FKPackageId { get; set; }
    }
}
