/*
 * Mutable description of one currency: short and long names, a comment, the countries it applies
 * to, and a float factor.
 */
using System.Collections;
using System.Collections.Generic;

namespace BrideVik.Web.Interfaces
{
    public class CurrencyInfo
    {
        public string ShortName
        {
            get;
            set;
        }

        public string LongName
        {
            get;
            set;
        }

        public string Comment
        {
            get;
            set;
        }

        /// <summary>
        /// A plain IEnumerable that stays null until assigned, and it may be lazily evaluated
        /// depending on what a caller sets.
        /// </summary>
        public IEnumerable<string> Countries
        {
            get;
            set;
        }

        public float Factor
        {
            get;
            set;
        }
    }
}
