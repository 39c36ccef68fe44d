/*
 * One tax rule: the countries it covers, a UTC start date, a float percentage and a comment.
 */
using System;
using System.Collections.Generic;

namespace BrideVik.Web.Interfaces
{
    public class TaxRuleInfo
    {
        public IEnumerable<string> Countries
        {
            get;
            set;
        }

        /// <summary>
        /// Non-nullable, so a rule that is never assigned a start date holds DateTime.MinValue.
        /// </summary>
        public DateTime ValidFromUtc
        {
            get;
            set;
        }

        public float TaxInPercentage
        {
            get;
            set;
        }

        public string Comment
        {
            get;
            set;
        }
    }
}
