using System;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Base
{
    /// <summary>
    /// End point adapter that supports an URI as address formatted as xyz://127.0.0.1:123/isap1/isap2
    /// </summary>
    public class EndPointUriAddressSupport : MarshalByRefObject, IAddressSupport
    {
        /// <summary>
        /// Gets the default address or no default address
        /// </summary>
        public virtual string DefaultAddress
        {
            // This default must itself satisfy the absolute-URI check below.
            get { return "opc.tcp://MyServer:51210/MyPlc"; }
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

            // Check URI format
            if (!Uri.IsWellFormedUriString(newAddress, UriKind.Absolute))
            {
                if (feedbackContext != null)
                {
                    feedbackContext.AddMessage("Invalid address.");
                }

                return false;
            }

            // Everything is okay
            return true;
        }
    }
}
