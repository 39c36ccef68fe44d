/*
 * Validates ZalroVio data point addresses of the form area:register[.bit]:datatype and reports the
 * reason for a rejection in the caller's language. IsAddressOkay checks, in order, that the
 * address is present, that S7Utilities.GetAddressDetails can parse it, and that S7PlusOnlineAccess
 * accepts the size of its data type. GetService lets callers obtain this object through any of its
 * interfaces.
 */
using System;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using TalbeTor.HmiScreen.Online.S7Access;

namespace BrideVik.EndPointAccessAdapter.ZalroVio
{
    /// <summary>
    /// Data point address support for the ZalroVio end point adapter.
    /// </summary>
    public sealed class DataPointAddressSupport : MarshalByRefObject, IDataPointSupport, IServiceProvider, IAddressSupport
    {
        /// <summary>
        /// Gets the default address or no default address
        /// </summary>
        public string DefaultAddress
        {
            // Parses as data block 100, register 1, type INT, with no bit.
            get { return "DB100:1:INT"; }
        }

        /// <summary>
        /// Checks if a new address is okay
        /// </summary>
        public bool IsAddressOkay(IEndPointAdapterFeedbackContext feedbackContext, string newAddress)
        {
            if (string.IsNullOrEmpty(newAddress))
            {
                if (feedbackContext != null)
                {
                    feedbackContext.AddMessage(S7Utilities.GetLanguageText(feedbackContext.LanguageId, S7Utilities.TextType.MissingAddress));
                }

                return false;
            }

            // Only the parsed type is used later in this method; the other details are parsed here
            // just to prove the format is valid.
            if (!S7Utilities.GetAddressDetails(newAddress, out string type, out S7.Net.DataType dataType, out int dbIndex, out int register, out int? bit))
            {
                if (feedbackContext != null)
                {
                    feedbackContext.AddMessage(S7Utilities.GetLanguageText(feedbackContext.LanguageId, S7Utilities.TextType.WrongFormat));
                }

                return false;
            }

            // The format can be valid while the size check still fails, so a rejection here gets
            // its own message.
            if (!S7PlusOnlineAccess.IsValidDataTypeSize(type))
            {
                if (feedbackContext != null)
                {
                    feedbackContext.AddMessage(S7Utilities.GetLanguageText(feedbackContext.LanguageId, S7Utilities.TextType.DataTypeTooLarge));
                }

                return false;
            }

            // Everything is okay
            return true;
        }

        /// <summary>
        /// Returns this object when AdapterUtilities.IsInterfaceImplemented reports that it
        /// implements the requested type; otherwise returns null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (AdapterUtilities.IsInterfaceImplemented(serviceType, this))
            {
                return this;
            }
            return null;
        }
    }
}
