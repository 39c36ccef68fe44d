/*
 * Finds named parameters by exact name, treating a null parameter sequence as having no
 * parameters.
 */
using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    internal static class NamedValueParametersExtensions
    {
        public static NamedValueParameter GetParameterOrNull(this IEnumerable<NamedValueParameter> parameters, string parameterName)
        {
            if (parameters == null)
            {
                return null;
            }
            // When several parameters share a name, the first one wins.
            return parameters.FirstOrDefault(a => a.Name == parameterName);
        }

        public static bool HasParameter(this IEnumerable<NamedValueParameter> parameters, string parameterName)
        {
            // True only when a parameter with that name exists; a null sequence gives false.
            return parameters?.GetParameterOrNull(parameterName) != null;
        }
    }
}
