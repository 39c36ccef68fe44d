/*
 * Checks addresses as AMS Net Ids, replacing the IP check of the base class. A valid address is
 * six dot-separated integers, each from 0 to 254. An empty address is accepted.
 */
using System;
using System.Globalization;

using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Beckhoff
{
    public sealed class BeckhoffEndPointAddressSupport : EndPointAddressSupport
    {
        public override string DefaultAddress
        {
            get
            {
                return @"192.168.1.10.1.1";
            }
        }

        public override bool IsAddressOkay(IEndPointAdapterFeedbackContext feedbackContext, string newAddress)
        {
            if (string.IsNullOrEmpty(newAddress))
            {
                // Unlike the base class, an empty address passes and adds no message.
                return true;
            }

            string[] addressParts = newAddress.Split('.');
            if (addressParts.Length != 6)
            {
                feedbackContext.AddMessage(@"The address is not a valid AMS Net Id.");
                return false;
            }

            foreach (string addressPart in addressParts)
            {
                int addressPartAsInt;
                // NumberStyles.Any also admits signs and surrounding whitespace, so " 1" and "+1"
                // count as 1.
                if (!int.TryParse(addressPart, NumberStyles.Any, CultureInfo.InvariantCulture, out addressPartAsInt))
                {
                    feedbackContext.AddMessage(@"The address is not a valid AMS Net Id.");
                    return false;
                }

                // The upper bound excludes 255, so "1.2.3.4.255.1" is rejected.
                if (addressPartAsInt < 0 || addressPartAsInt >= 255)
                {
                    feedbackContext.AddMessage(@"The address is not a valid AMS Net Id.");
                    return false;
                }
            }

            return true;
        }
    }
}
