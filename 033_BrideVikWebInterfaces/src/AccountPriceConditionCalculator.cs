/*
 * Computes an account's discounted prices from a set of price conditions that all belong to one
 * account. The constructor copies the conditions into a list. Each lookup by license template
 * takes the first matching condition, and a missing condition means a zero discount. Any nonzero
 * discount goes through one shared routine that subtracts the percentage and rounds to two
 * decimals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.Web.Interfaces.Model;
namespace BrideVik.Web.Interfaces
{
    public sealed class AccountPriceConditionCalculator
    {
        private readonly List<PriceCondition> m_PriceConditions;

        public AccountPriceConditionCalculator(IEnumerable<PriceCondition> priceConditions)
        {
            if (priceConditions == null)
            {
                m_PriceConditions = new List<PriceCondition>();
            }
            else
            {
                m_PriceConditions = priceConditions.ToList();
            }

            // An empty list passes here, since zero distinct account ids is not more than one,
            // while conditions from two accounts throw.
            if (m_PriceConditions.Select(a => a.AccountId).Distinct().Count() > 1)
            {
                throw new NotSupportedException("All price conditions must be of one single account");
            }
        }

        public float GetSoftwareDiscountPercentage(int originalLicenseTemplateId)
        {
            var priceCondition = FindPriceCondition(originalLicenseTemplateId);
            if (priceCondition == null)
            {
                return 0.0f;
            }
            return priceCondition.SoftwareDiscountPercentage;
        }

        public float GetServiceDiscountPercentage(int originalLicenseTemplateId)
        {
            var priceCondition = FindPriceCondition(originalLicenseTemplateId);
            if (priceCondition == null)
            {
                return 0.0f;
            }
            return priceCondition.ServiceDiscountPercentage;
        }

        public float CalculateAccountPrice(int originalLicenseTemplateId, float defaultPriceInCustomerCurrency, PriceType priceType)
        {
            // Only SoftwarePerUser uses the software discount; every other price type takes the
            // service discount.
            float discountPercentage = priceType == PriceType.SoftwarePerUser ? 
                GetSoftwareDiscountPercentage(originalLicenseTemplateId) : GetServiceDiscountPercentage(originalLicenseTemplateId);

            // A zero discount returns the price untouched and unrounded, so a price with three
            // decimals comes back as it was given.
            if (discountPercentage == 0)
            {
                return defaultPriceInCustomerCurrency;
            }
            return CalculateFinalPrice(defaultPriceInCustomerCurrency, discountPercentage);
        }

        public static float CalculateAccountPrice(float defaultPriceInCustomerCurrency, float discountPercentage)
        {
            if (discountPercentage == 0)
            {
                return defaultPriceInCustomerCurrency;
            }
            return CalculateFinalPrice(defaultPriceInCustomerCurrency, discountPercentage);
        }

        private static float CalculateFinalPrice(float defaultPriceInCustomerCurrency, float discountPercentage)
        {
            // Example: a price of 19.99 with 10 percent gives a discount of 1.999 and 17.991
            // before rounding, which is returned as 17.99. Math.Round with no mode rounds
            // midpoints to even.
            var discountValue = defaultPriceInCustomerCurrency * discountPercentage / 100.0f;
            return (float)Math.Round(defaultPriceInCustomerCurrency - discountValue, 2);
        }

        private PriceCondition FindPriceCondition(int originalLicenseTemplateId)
        {
            // If several conditions share the same template, only the first in input order counts.
            var priceCondition = m_PriceConditions.FirstOrDefault(a => a.LicenseTemplateId == originalLicenseTemplateId);
            return priceCondition;
        }
    }
}
