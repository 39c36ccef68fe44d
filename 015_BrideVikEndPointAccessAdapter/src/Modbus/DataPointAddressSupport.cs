/*
 * Validates Modbus data point addresses, adding one localized message to the feedback context for
 * the first rule broken and then returning false. The checks run in order: address present, format
 * readable, BOOL type for coils and discrete inputs, no bit for those areas, no BOOL arrays, and
 * data type size within ModbusOnlineAccess.MaxDataTypeSize. Messages come from TextService under
 * the "DataPointAddress." section, so TextService.Init must have run before a rejected address is
 * checked.
 */
using System;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.Online.Modbus.Standard;

namespace BrideVik.EndPointAccessAdapter.Modbus
{
    public sealed class DataPointAddressSupport : IDataPointSupport
    {
        private const string m_TextSection = "DataPointAddress.";


        public bool IsAddressOkay(IEndPointAdapterFeedbackContext feedbackContext, string newAddress)
        {
            // Without a context or a language id, the messages are taken in English.
            string languageId = feedbackContext?.LanguageId ?? "en";

            if (string.IsNullOrEmpty(newAddress))
            {
                if(feedbackContext != null)
                    feedbackContext.AddMessage(GetText(languageId, "MissingAddress"));

                return false;
            }


            if (!ModbusAdapterUtilities.GetAddressDetails(newAddress, out var areaType, out var register, out var bit, out var completeDataType))
            {
                if (feedbackContext != null)
                    feedbackContext.AddMessage(GetText(languageId, "WrongFormat"));

                return false;
            }


            // This is a prefix test, so "BOOL" followed by an array length also counts as BOOL
            // here.
            bool isAreaBool = completeDataType.StartsWith("BOOL", StringComparison.InvariantCultureIgnoreCase);

            if (areaType == DataAreaType.Coil || areaType == DataAreaType.DiscretInput)
            {
                if ( ! isAreaBool)
                {
                    if (feedbackContext != null)
                    {
                        feedbackContext.AddMessage(GetText(languageId, "OnlyBoolAllowedForCoilAndDiscreteInput"));
                    }

                    return false;
                }
            }


            if (areaType == DataAreaType.Coil || areaType == DataAreaType.DiscretInput)
            {
                if (bit != null)
                {
                    if (feedbackContext != null)
                        feedbackContext.AddMessage(GetText(languageId, "NoBitAddressingForCoilAndDiscreteInput"));

                    return false;
                }
            }


            // Applies to every area: a BOOL type with an array length is rejected even in register
            // areas.
            if (isAreaBool && ModbusUtilities.IsArray(completeDataType))
            {
                if (feedbackContext != null)
                    feedbackContext.AddMessage(GetText(languageId, "ArrayNotSupportedForBool"));

                return false;
            }

            if (!ModbusOnlineAccess.IsValidDataTypeSize(completeDataType))
            {
                // The message pattern from the text file receives MaxDataTypeSize as its {0}
                // argument.
                if (feedbackContext != null)
                    feedbackContext.AddMessage(GetText(languageId, "DataTypeTooLarge", ModbusOnlineAccess.MaxDataTypeSize));

                return false;
            }


            return true;
        }


        public string DefaultAddress
        {
            get { return "H:100:INT"; }
        }


        /// <summary>
        /// Returns this object when it implements the requested interface, otherwise null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (AdapterUtilities.IsInterfaceImplemented(serviceType, this))
                return this;

            return null;
        }


        /// <summary>
        /// Prefixes the id with the section name, so "MissingAddress" becomes
        /// "DataPointAddress.MissingAddress".
        /// </summary>
        private static string GetText(string languageId, string textId)
        {
            return TextService.Instance.GetText(languageId, m_TextSection + textId);
        }

        private static string GetText(string languageId, string textId, object parameter)
        {
            var pattern = TextService.Instance.GetText(languageId, m_TextSection + textId);

            return String.Format(pattern, parameter);
        }
    }
}
