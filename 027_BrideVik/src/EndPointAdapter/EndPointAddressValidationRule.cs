/*
 * Validates an endpoint address entered through a WPF binding by asking the adapter's
 * IAddressSupport whether it accepts the text. The rule runs after the binding source has been
 * updated and reads the current address from the binding's source object by walking the binding
 * path. It turns the adapter's feedback message into a multi-language validation error. Without
 * address support, every value is valid.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAdapter
{
    public class EndPointAddressValidationRule : ValidationRule
    {
        private readonly IAddressSupport m_AddressSupport;

        public EndPointAddressValidationRule(LoadedEndPointAdapter adapter) : this(GetAddressSupport(adapter))
        { }

        /// <summary>
        /// Returns null when there is no adapter or the adapter exposes no IEndPointAccessSupport,
        /// and a rule built from null accepts everything.
        /// </summary>
        private static IAddressSupport GetAddressSupport(LoadedEndPointAdapter adapter)
        {
            if (adapter != null
                && adapter.EndPointAccessSupport != null)
            {
                return adapter.AddressSupport;
            }
            return null;
        }

        public EndPointAddressValidationRule(IAddressSupport addressSupport)
        {
            m_AddressSupport = addressSupport;
            // With UpdatedValue, WPF passes the BindingExpression instead of the raw value, and
            // Validate resolves it through GetValue. ValidatesOnTargetUpdated also validates
            // values pushed from the source into the control.
            ValidationStep = ValidationStep.UpdatedValue;
            ValidatesOnTargetUpdated = true;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            bool valid = true;
            string message = null;
            var address = value as string;
            // A plain string is used directly, while a BindingExpression is resolved against its
            // DataItem.
            if (value is BindingExpression)
            {
                BindingExpression expression = (BindingExpression) value;
                address = GetValue<string>(expression, expression.DataItem);
            }
            if (m_AddressSupport != null)
            {
                var endPointAdapterFeedbackContext = new EndPointAdapterFeedbackContext();
                valid = m_AddressSupport.IsAddressOkay(endPointAdapterFeedbackContext, address);
                if (!valid)
                {
                    if (endPointAdapterFeedbackContext.Message == null)
                    {
                        message = string.Empty; // Must be empty string since null means 'no message' in the GetInvariantText() below.
                    }
                    else
                    {
                        message = endPointAdapterFeedbackContext.Message;
                    }
                }
            }

            IMultiLanguageText messageOrNull = null;
            // message is non-null only when validation failed, so a valid result carries no error
            // content.
            if (message != null)
            {
                messageOrNull = TextService.UiInstance.GetInvariantText(message);
            }
            return new ValidationResult(valid, messageOrNull); 
        }

        public static T GetValue<T>(BindingExpression expression, object dataItem)
        {
            if (expression == null || dataItem == null)
                return default(T);

            // Example: the binding path "Endpoint.Address" reads DataItem.Endpoint and then its
            // Address property by reflection. A missing property or a null value along the way
            // yields null. Each segment is treated as a plain property name.
            var properties = expression.ParentBinding.Path.Path.Split('.');
            object data = dataItem;

            for (int i = 0; i < properties.Length; i++)
            {
                var prop = data.GetType().GetProperty(properties[i]);
                if (prop == null)
                {
                    data = null;
                    break;
                }

                data = prop.GetValue(data, null);
                if (data == null)
                    break;
            }

            return (T) data;
        }
    }
}
