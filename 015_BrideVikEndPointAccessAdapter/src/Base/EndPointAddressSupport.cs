using System;
using System.Net;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Base
{
    /// <summary>
    /// <para>
    /// Simple implementation of IAddressSupport.
    /// </para>
    /// <para>
    /// Adopter of this Endpoint must inherit this class and override at least DefaultAddress.
    /// </para>
    /// </summary>
    [Serializable]
    public class EndPointAddressSupport : MarshalByRefObject, IAddressSupport
    {
        /// <summary>
        /// <para>
        /// Checks the new address and returns messages, if it's incorrect.
        /// </para>
        /// </summary>
        /// <param name="feedbackContext">feedbackContext to log messages with.</param>
        /// <param name="newAddress">Address to check.</param>
        /// <returns>True, if it's okay. False, if it's not okay and messages logged with callback.</returns>
        public virtual bool IsAddressOkay(IEndPointAdapterFeedbackContext feedbackContext, string newAddress)
        {
            // Null and empty are rejected; the message is added only when a feedback context
            // exists.
            if (String.IsNullOrEmpty(newAddress))
            {
                if (feedbackContext != null)
                    feedbackContext.AddMessage("Address not set.");

                return false;
            }

            // The host name "localhost" is accepted in any case; any other host name fails the IP
            // parse below.
            if (newAddress.ToLowerInvariant() == "localhost")
            {
                return true;
            }

            // Accepts IPv4 and IPv6 literals as parsed by IPAddress.TryParse.
            if (!System.Net.IPAddress.TryParse(newAddress, out _))
            {
                if (feedbackContext != null)
                    feedbackContext.AddMessage("Address not in valid format.");

                return false;
            }

            return true;
        }


        /// <summary>
        /// <para>
        /// Returns a default address.
        /// </para>
        /// </summary>
        /// <returns>Default address.</returns>
        public virtual string DefaultAddress
        {
            get { return "192.168.1.1"; }
        }
    }
}
