/*
 * Describes the connection parameters the OPC UA adapter offers, with their localized labels,
 * hints, default values and allowed choices, and hands out helper services on request.
 * GetParameterDescriptions builds three choice lists (yes/no, addressing modes, security modes)
 * and attaches them to the matching parameter descriptions. Every label and hint goes through
 * GetText, which puts a shared section prefix in front of the text id. GetService maps an
 * interface type to an address-support or parameter-UI helper and returns null for any other type.
 * IsParameterValid accepts every value.
 */
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.Online.OpcUa.Standard;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BrideVik.EndPointAccessAdapter.OpcUa
{
    public class OpcUaAccessSupport : MarshalByRefObject, IEndPointAccessSupport, IParametersSupport, IServiceProvider
    {
        public IEnumerable<OnlineNamedParameterDescription> GetParameterDescriptions(IEndPointAdapterFeedbackContext feedbackContext)
        {
            if (feedbackContext == null)
            {
                throw new ArgumentNullException(nameof(feedbackContext));
            }

            // data types
            string languageId = feedbackContext?.LanguageId ?? "en";
            // Choices store bool.ToString() values ("True"/"False"), so the stored parameter
            // values for both yes/no parameters are those strings. This one list serves both of
            // them.
            var boolValues = new List<StandardValue>();
            boolValues.Add(new StandardValue(true.ToString(), GetText(languageId, "Yes")));
            boolValues.Add(new StandardValue(false.ToString(), GetText(languageId, "No")));

            // addressing mode
            var nodeAddressingModeValues = GetAddressingModeValues(languageId).ToList();

            // security
            var securityModeValues = new List<StandardValue>();
            // The stored value is the enum name, which is what OpcUaParametersUiSupport compares
            // against when it hides parameters for SecurityMode.None.
            securityModeValues.Add(new StandardValue(SecurityMode.None.ToString(), GetText(languageId, "SecurityMode.None")));
            securityModeValues.Add(new StandardValue(SecurityMode.Sign.ToString(), GetText(languageId, "SecurityMode.Sign")));
            securityModeValues.Add(new StandardValue(SecurityMode.SignAndEncrypt.ToString(), GetText(languageId, "SecurityMode.SignAndEncrypt")));

            // all parameters
            var parameters = new List<OnlineNamedParameterDescription>();
            // Arguments run: key, label, editor type, converter, default value, choice list, hint.
            // The default addressing mode is DisplayName.
            parameters.Add(new OnlineNamedParameterDescription("NodeAddressingMode", GetText(languageId, "DataPointAddressing"), NamedParameterType.String, null, NodeAddressingMode.DisplayName.ToString(), nodeAddressingModeValues, GetText(languageId, "DataPointAddressingHint")));
            // Timeout is edited through an Int32Converter, and its default is the string "5000".
            parameters.Add(new OnlineNamedParameterDescription("Timeout", GetText(languageId, "Timeout"), NamedParameterType.UseConverter, new Int32Converter(), "5000", null, GetText(languageId, "TimeoutHint")));
            parameters.Add(new OnlineNamedParameterDescription("SecurityMode", GetText(languageId, "SecurityMode"), NamedParameterType.String, null, SecurityMode.None.ToString(), securityModeValues));
            parameters.Add(new OnlineNamedParameterDescription("UseDomainChecks", GetText(languageId, "UseDomainChecks"), NamedParameterType.String, null, false.ToString(), boolValues, GetText(languageId, "UseDomainChecksHint")));
            parameters.Add(new OnlineNamedParameterDescription("AutoAcceptUntrustedCertificates", GetText(languageId, "AcceptUntrustedCertificates"), NamedParameterType.String, null, true.ToString(), boolValues, GetText(languageId, "AcceptUntrustedCertificatesHint")));
            parameters.Add(new OnlineNamedParameterDescription("ClientCertificateName", GetText(languageId, "ClientCertificateName"), NamedParameterType.FileString, null, "", null, GetText(languageId, "ClientCertificateNameHint")));
            parameters.Add(new OnlineNamedParameterDescription("UserName", GetText(languageId, "UserName"), NamedParameterType.String, null, "", null, GetText(languageId, "UserNameHint")));
            // Password gets no choice list and no hint.
            parameters.Add(new OnlineNamedParameterDescription("Password", GetText(languageId, "UserPassword"), NamedParameterType.PasswordString, null, ""));

            return parameters;
        }

        public bool IsParameterValid(IEndPointAdapterFeedbackContext feedbackContext, OnlineNamedParameter parameter)
        {
            return true;
        }

        public object GetService(Type serviceType)
        {
            // Each request creates a new helper instance.
            if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IAddressSupport)))
            {
                return new EndPointUriAddressSupport();
            }
            else if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IParametersUiSupport)))
            {
                return new OpcUaParametersUiSupport();
            }

            return null;    // interface not supported
        }

        public DataPointIdentificationType GetDataPointIdentificationType()
        {
            return DataPointIdentificationType.Address;
        }

        /// <summary>
        /// Public and static so the addressing-mode choices can be built without an instance. The
        /// order is DisplayName, BrowseName, NodeId.
        /// </summary>
        public static IEnumerable<StandardValue> GetAddressingModeValues(string languageId)
        {
            return new List<StandardValue>()
            {
                new StandardValue(NodeAddressingMode.DisplayName.ToString(), GetText(languageId, "NodeAddressingMode.DisplayName")),
                new StandardValue(NodeAddressingMode.BrowseName.ToString(), GetText(languageId, "NodeAddressingMode.BrowseName")),
                new StandardValue(NodeAddressingMode.NodeId.ToString(), GetText(languageId, "NodeAddressingMode.NodeId")),
            };
        }

        private static string GetText(string languageId, string textId)
        {
            // Example: GetText("de", "Timeout") looks up the key "AdapterParameters.Timeout" in
            // the German texts.
            return TextService.Instance.GetText(languageId, m_TextSection + textId);
        }

        private const string m_TextSection = "AdapterParameters.";
    }
}
