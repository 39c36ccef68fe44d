namespace BrideVik.Web.Interfaces.Model
{
    using System;

    using BrideVik.Web.Interfaces;

    /// <summary>
    /// A user accessing HMI Explorer as partner / reseller. 
    /// The email and portal config is always available at partner level, so this
    /// could have been stored there instead of in a separate entity 'Partner user'.
    /// But as we want to enhance this to a multi user concept in the future, it is 
    /// better to separate this already from the partner.
    /// </summary>
    public class PartnerUser
    {
        /// <summary>
        /// Belongs to one partner; IsPartnerAdmin marks the users with admin rights for that
        /// partner.
        /// </summary>
        public int Id { get; set; }
        public int PartnerId { get; set; }

        public DateTime CreatedOn { get; set; }
        public DateTime? DeletedOn { get; set; }

        // User info
        public bool IsDeleted { get; set; }
        public FormOfAddressType FormOfAddressType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool IsPartnerAdmin { get; set; }
    }
}
