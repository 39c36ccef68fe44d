/*
 * Drives the parameter editor of the web adapter. GetCategories groups the parameter names into
 * Common, Custom and Conventional sections. GetParameterState decides for one parameter name
 * whether it is shown, using the operation mode and authentication type currently set among the
 * end point parameters. The three static name arrays serve both methods, so a name added to one
 * array both appears in that section and follows its visibility rule.
 */
using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
    /// <summary>
    /// Shows the parameters of the selected operation mode only; user name and password only when
    /// an authentication type is chosen.
    /// </summary>
    public class ParametersUiSupport : IParametersUiSupport
    {
        /// <summary>
        /// Not in either of the other arrays, so these stay visible whatever the operation mode.
        /// </summary>
        private static readonly string[] m_CommonParameters = { StandardWebHttpParameterNames.OperationModeParameterName, StandardWebHttpParameterNames.ProtocolParameterName, StandardWebHttpParameterNames.PortParameterName, StandardWebHttpParameterNames.TimeoutMillisecondsParameterName };
        private static readonly string[] m_CustomParameters = { StandardWebHttpParameterNames.HttpNamespaceParameterName, StandardWebHttpParameterNames.DataPointContextTypeParameterName, StandardWebHttpParameterNames.AuthenticationParameterName, StandardWebHttpParameterNames.UserNameParameterName, StandardWebHttpParameterNames.PasswordParameterName };
        private static readonly string[] m_ConventionalParameters = { StandardWebHttpParameterNames.AccessTypeParameterName, StandardWebHttpParameterNames.ReadPathExtensionParameterName, StandardWebHttpParameterNames.WriteRequestMethodTypeParameterName, StandardWebHttpParameterNames.IsAlivePathExtensionParameterName };

        public ParameterUiState GetParameterState(string parameter, IEnumerable<OnlineNamedParameter> endPointParameters)
        {
            // A null parameter list is read as empty, so every setting falls back to its default.
            var parameters = endPointParameters ?? new OnlineNamedParameter[0];
            // Without an operation mode parameter, the editor treats the end point as Custom.
            var operationMode = StandardWebHttpUtilities.GetParameter(parameters, StandardWebHttpParameterNames.OperationModeParameterName, OperationMode.Custom);
            var isVisible = true;
            if (m_CustomParameters.Contains(parameter))
            {
                isVisible = operationMode == OperationMode.Custom;
                if (isVisible && (parameter == StandardWebHttpParameterNames.UserNameParameterName || parameter == StandardWebHttpParameterNames.PasswordParameterName))
                {
                    // User name and password also need an authentication type other than None.
                    // Custom mode with authentication None hides both.
                    isVisible = StandardWebHttpUtilities.GetParameter(parameters, StandardWebHttpParameterNames.AuthenticationParameterName, AuthenticationType.None) != AuthenticationType.None;
                }
            }
            else if (m_ConventionalParameters.Contains(parameter))
            {
                // Conventional parameters show only in Conventional mode, so with no mode set they
                // are hidden.
                isVisible = operationMode == OperationMode.Conventional;
            }

            // A hidden parameter is also disabled. Names in neither the Custom nor the
            // Conventional array stay visible and enabled.
            return new ParameterUiState { IsVisible = isVisible, IsEnabled = isVisible };
        }

        public ParameterUiCategory[] GetCategories(string languageId)
        {
            return new[]
            {
                new ParameterUiCategory { Id = "Common", DisplayName = GetText(languageId, "Common"), Parameters = m_CommonParameters },
                new ParameterUiCategory { Id = "Custom", DisplayName = GetText(languageId, "Custom"), Parameters = m_CustomParameters },
                new ParameterUiCategory { Id = "Conventional", DisplayName = GetText(languageId, "Conventional"), Parameters = m_ConventionalParameters },
            };
        }

        private static string GetText(string languageId, string textId)
        {
            // Category names are looked up as "Categories." plus the id, such as
            // "Categories.Custom", in the requested language.
            return TextService.Instance.GetText(languageId, "Categories." + textId);
        }
    }
}
