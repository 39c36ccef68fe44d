using System.Collections.Generic;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAdapter
{
    /// <summary>
    /// Provides methods to set common values (e.g. default values of parameters) for end point adapters.
    /// </summary>
    public static class CommonEndPointAdapterUtilities
    {

        /// <summary>
        /// Resets the hidden parameters to the default value.
        /// </summary>
        /// <param name="parameters">Given parameters.</param>
        /// <param name="parametersSupport">Parameters support of the end point adapter.</param>
        /// <param name="parametersUiSupport">The parameters UI support.</param>
        public static void ResetInvisibleParameters(IEnumerable<OnlineNamedParameter> parameters, IParametersSupport parametersSupport, IParametersUiSupport parametersUiSupport)
        {
            // Any null argument makes the whole reset a silent no-op, so no parameter is changed.
            if (parametersUiSupport == null || parametersSupport == null || parameters == null)
            {
                return;
            }

            var context = new EndPointAdapterFeedbackContext();
            var parameterDescriptions = parametersSupport.GetParameterDescriptions(context);
            // Keyed by description name; a duplicate name from the adapter makes Add throw
            // ArgumentException before any value is reset.
            var parameterDescriptionDictionary = new Dictionary<string, OnlineNamedParameterDescription>();
            foreach (var parameterDescription in parameterDescriptions)
            {
                parameterDescriptionDictionary.Add(parameterDescription.Name, parameterDescription);
            }

            foreach (var parameter in parameters)
            {
                // Visibility is asked per parameter against the full set, so a hidden state may
                // depend on other parameters' current values.
                if (!parametersUiSupport.GetParameterState(parameter.Name, parameters).IsVisible)
                {
                    OnlineNamedParameterDescription parameterDescription;
                    // A hidden parameter without a description stops the loop, so parameters after
                    // it keep their values while earlier ones are already reset.
                    if (parameterDescriptionDictionary.TryGetValue(parameter.Name, out parameterDescription))
                    {
                        parameter.Value = parameterDescription.DefaultValue;
                    }
                    else
                    {
                        // Should never occur.
                        return;
                    }
                }
            }
        }

    }
}
