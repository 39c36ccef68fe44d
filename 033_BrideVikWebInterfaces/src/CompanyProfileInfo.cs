/*
 * Mutable record of company profile values: three address lines, admin phone and email, four bank
 * detail lines, two registration lines, and two day counts. Every member is an auto-property with
 * a public get and set, so any holder of the object can change it.
 */
namespace BrideVik.Web.Interfaces
{
    public class CompanyProfileInfo
    {
        public string Address1
        {
            get;
            set;
        }

        public string Address2
        {
            get;
            set;
        }

        public string Address3
        {
            get;
            set;
        }

        public string BusinessAdminPhone
        {
            get;
            set;
        }

        public string BusinessAdminEmail
        {
            get;
            set;
        }

        public string BankDetailsLine1
        {
            get;
            set;
        }

        public string BankDetailsLine2
        {
            get;
            set;
        }

        public string BankDetailsLine3
        {
            get;
            set;
        }

        public string BankDetailsLine4
        {
            get;
            set;
        }

        public string RegistrationLine1
        {
            get;
            set;
        }

        public string RegistrationLine2
        {
            get;
            set;
        }

        /// <summary>
        /// A day count held as a plain int; nothing in this class limits it to positive values.
        /// </summary>
        public int GeneralConditionsPayableInDays
        {
            get;
            set;
        }

        /// <summary>
        /// Also a plain int day count with no range check in this class.
        /// </summary>
        public int QuotationValidityInDays
        {
            get;
            set;
        }
    }
}
