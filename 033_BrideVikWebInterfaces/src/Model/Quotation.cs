/*
 * A license fee offer that adds project details and a ValidTo date to the LicenseFeeBase fields.
 */
using System;

namespace BrideVik.Web.Interfaces.Model
{
    public class Quotation : LicenseFeeBase
    {
        public string ProjectReference { get; set; }
        public string ProjectName { get; set; }
        public string RequestedBy { get; set; }
        public DateTime ValidTo { get; set; }
    }
}
