/*
 * Finds the first adapter parameter whose name matches, ignoring case, and converts its text to
 * the requested type. The default is returned when no parameter matches or when its value is null
 * or empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    public static class ConnectionUtilities
    {
        public static T GetParameter<T>(IEnumerable<OnlineNamedParameter> parameters, string parameterName, T defaultValue)
        {
            var parameter = parameters.FirstOrDefault(a => String.Equals(a.Name, parameterName, StringComparison.CurrentCultureIgnoreCase));
            if (parameter != null)
            {
                var value = parameter.Value;
                if (String.IsNullOrEmpty(value))
                {
                    return defaultValue;
                }

                // Enums are parsed by member name (case-sensitive) or by number. Other types go
                // through Convert.ChangeType with the invariant culture, and text that cannot be
                // converted throws.
                if (typeof(T).IsEnum)
                {
                    return (T)Enum.Parse(typeof(T), value);
                }
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }

            return defaultValue;
        }
    }
}
