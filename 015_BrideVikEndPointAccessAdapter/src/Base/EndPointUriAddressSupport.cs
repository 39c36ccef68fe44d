using System;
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
    public class EndPointUriAddressSupport : MarshalByRefObject, IAddressSupport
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
            if (String.IsNullOrEmpty(newAddress))
            {
                if (feedbackContext != null) 
                    feedbackContext.AddMessage("Address not set.");

                return false;
            }

            // A malformed URI adds a message and is rejected.
            if (!Uri.IsWellFormedUriString(newAddress, UriKind.Absolute))
            {
                if (feedbackContext != null)
                    feedbackContext.AddMessage("Invalid address.");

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
            // Subclasses are expected to override this value.
            get { return "opc.tcp://MyServer:51210/MyPlc"; }
        }
    }
}
