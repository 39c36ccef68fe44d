using System;

using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Base
{
    public class EndPointUriAddressSupport : MarshalByRefObject, IAddressSupport
    {
        /// <summary>
        /// Checks absolute URIs; an empty address is the only thing rejected.
        /// </summary>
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

            // A malformed URI only adds a message and is still accepted.
            if (!Uri.IsWellFormedUriString(newAddress, UriKind.Absolute))
            {
                if (feedbackContext != null)
                {
                    feedbackContext.AddMessage(@"Invalid address.");
                }
            }

            return true;
        }

        public virtual string DefaultAddress
        {
            get
            {
                return @"opc.tcp://MyServer:51210/MyPlc";
            }
        }
    }
}
