/*
 * Accepts an endpoint address that is either the literal localhost, in any letter case, or a
 * string IPAddress.TryParse accepts. Failures are reported to the feedback context when one is
 * given, and the result is false.
 */
using System;
using System.Net;

using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Base
{
    public class EndPointAddressSupport : MarshalByRefObject, IAddressSupport
    {
        public virtual bool IsAddressOkay(IEndPointAdapterFeedbackContext feedbackContext, string newAddress)
        {
            if (string.IsNullOrEmpty(newAddress))
            {
                if (feedbackContext != null)
                {
                    feedbackContext.AddMessage(@"Address not set.");
                }
                return false;
            }

            // Only localhost is matched by name; any other host name must pass as an IP address.
            if (newAddress.ToLowerInvariant() == @"localhost")
            {
                return true;
            }
            IPAddress address;
            // TryParse also accepts IPv6 and short IPv4 forms, so "10.1" passes.
            if (!IPAddress.TryParse(newAddress, out address))
            {
                if (feedbackContext != null)
                {
                    feedbackContext.AddMessage(@"Address not in valid format.");
                }
                return false;
            }

            return true;
        }

        public virtual string DefaultAddress
        {
            get
            {
                return @"192.168.1.1";
            }
        }
    }
}
