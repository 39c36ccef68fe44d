using System;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using IDataPointAddressConverter = BrideVik.EndPointAccessAdapter.Interfaces.DataPointAddressConverter.IDataPointAddressConverter;

namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
    /// <summary>
    /// Checks data point addresses, which the web end point interprets (a name, a JSON path or a
    /// URL path), and hands out the address converter.
    /// </summary>
    public sealed class DataPointSupport : IDataPointSupport
    {
        public bool IsAddressOkay(IEndPointAdapterFeedbackContext feedbackContext, string newAddress)
        {
            if (string.IsNullOrWhiteSpace(newAddress))
            {
                feedbackContext?.AddMessage(TextService.Instance.GetText(feedbackContext.LanguageId ?? "en", "AddressUserInputValidation.PleaseEnterAddress"));
                return false;
            }

            return true;
        }

        public string DefaultAddress => "DataPoint1";

        public object GetService(Type serviceType)
        {
            if (serviceType.IsInstanceOfType(this))
            {
                return this;
            }

            if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IDataPointAddressConverter)))
            {
                return new DataPointAddressConverter();
            }

            return null;
        }
    }
}
