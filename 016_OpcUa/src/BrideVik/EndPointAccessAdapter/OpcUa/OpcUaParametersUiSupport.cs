/*
 * Controls how the parameter editor shows the adapter's parameters. GetCategories groups them into
 * three localized categories. GetParameterState hides the two certificate-related options while
 * the security mode is None. Visibility is decided per parameter from the current list of endpoint
 * parameters.
 */
using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.Online.OpcUa.Standard;

namespace BrideVik.EndPointAccessAdapter.OpcUa
{
    class OpcUaParametersUiSupport : IParametersUiSupport
    {
        public ParameterUiState GetParameterState(string parameter, IEnumerable<OnlineNamedParameter> endPointParameters)
        {
            // If there is no SecurityMode entry, ?. yields null, which does not equal "None", so
            // every parameter stays visible. Example: SecurityMode = "Sign" with parameter
            // "UseDomainChecks" gives visible and enabled.
            if (endPointParameters.FirstOrDefault(a => a.Name == "SecurityMode")?.Value == SecurityMode.None.ToString() &&
                IsSecurityParameter(parameter))
            {
                // security parameters not applicable without security mode
                return new ParameterUiState()
                {
                    IsVisible = false,
                };
            }
            else
            {
                return new ParameterUiState()
                {
                    IsEnabled = true,
                    IsVisible = true,
                };
            }
        }

        /// <summary>
        /// Only these two names count as security parameters. SecurityMode itself and
        /// ClientCertificateName stay visible in every mode.
        /// </summary>
        private bool IsSecurityParameter(string parameter)
        {
            switch (parameter)
            {
                case "UseDomainChecks":
                case "AutoAcceptUntrustedCertificates":
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// The names listed here must match the keys in
        /// OpcUaAccessSupport.GetParameterDescriptions. All eight parameters appear, each in
        /// exactly one category.
        /// </summary>
        public ParameterUiCategory[] GetCategories(string languageId)
        {
            var common = new ParameterUiCategory()
            {
                Id = "Common",
                DisplayName = GetText(languageId, "Common"),
                Parameters = new string[] { "NodeAddressingMode", "Timeout", "ClientCertificateName" },
            };

            var userLogin = new ParameterUiCategory()
            {
                Id = "UserLogin",
                DisplayName = GetText(languageId, "UserLogin"),
                Parameters = new string[] { "UserName", "Password" },
            };

            var security = new ParameterUiCategory()
            {
                Id = "Security",
                DisplayName = GetText(languageId, "Security"),
                Parameters = new string[] { "SecurityMode", "UseDomainChecks", "AutoAcceptUntrustedCertificates" },
            };

            return new ParameterUiCategory[]{ common, userLogin, security };
        }

        private static string GetText(string languageId, string textId)
        {
            // Example: GetText(languageId, "Security") looks up the key "Categories.Security".
            return TextService.Instance.GetText(languageId, "Categories." + textId);
        }
    }
}
