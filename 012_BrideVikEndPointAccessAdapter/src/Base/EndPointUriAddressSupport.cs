/*
 * Accepts an endpoint address only when it is a well-formed absolute URI. An empty or malformed
 * address adds a message to the feedback context, when one is given, and returns false. The
 * default shows the expected shape: scheme, host, port and path.
 */
using System;

using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Base
{
    public class EndPointUriAddressSupport : MarshalByRefObject, IAddressSupport
    {
        /// <summary>
        /// Checks absolute URIs; an empty or malformed address is rejected.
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

            // A malformed URI adds a message and is rejected.
            if (!Uri.IsWellFormedUriString(newAddress, UriKind.Absolute))
            {
                if (feedbackContext != null)
                {
                    feedbackContext.AddMessage(@"Invalid address.");
                }

                return false;
            }

            return true;
        }

        public virtual string DefaultAddress
        {
            get
            {
                // This default is itself an absolute URI, so it passes the check above.
                return @"opc.tcp://MyServer:51210/MyPlc";
            }
        }
    }
}
