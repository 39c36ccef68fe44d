using System;
using System.Net;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Base
{
    /// <summary>
    /// End point adapter that supports an IP address as address formatted as x.x.x.x
    /// </summary>
    public class EndPointAddressSupport : MarshalByRefObject, IAddressSupport
    {
        /// <summary>
        /// Gets the default address or no default address
        /// </summary>
        public virtual string DefaultAddress
        {
            // This default is only a suggestion and still has to pass IsAddressOkay.
            get { return "192.168.1.1"; }
        }

        /// <summary>
        /// Checks if a new address is okay
        /// </summary>
        public virtual bool IsAddressOkay(IEndPointAdapterFeedbackContext feedbackContext, string newAddress)
        {
            if (string.IsNullOrEmpty(newAddress))
            {
                if (feedbackContext != null)
                {
                    feedbackContext.AddMessage("Address not set.");
                }

                return false;
            }

            // Check for "localhost"
            if (newAddress.ToLowerInvariant() == "localhost")
            {
                // This value is okay
                return true;
            }
            else
            {
                // Try to parse the IP address
                if (!IPAddress.TryParse(newAddress, out IPAddress ipAddress))
                {
                    if (feedbackContext != null)
                    {
                        feedbackContext.AddMessage("Address not in valid format.");
                    }

                    return false;
                }
            }

            // Everything is okay
            return true;
        }
    }
}
