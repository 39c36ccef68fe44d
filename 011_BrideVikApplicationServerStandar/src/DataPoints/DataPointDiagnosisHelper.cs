/*
 * Builds a readable error text from parallel arrays of datapoint names and read results, or
 * returns null when nothing failed.
 */
using System.Linq;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public class DataPointDiagnosisHelper
    {
        /// <summary>
        /// Names and values are matched by index, so both arrays must have the same length. A null
        /// array or a length mismatch yields the fixed general error text instead of a per-point
        /// list.
        /// </summary>
        public static string GetFailedDataPointsTextOrNull(string[] dataPointNames, StatusValue[] values)
        {
            List<string> failedDataPointNames = new List<string>();
            if ((values == null) || (dataPointNames == null) || (values.Length != dataPointNames.Length))
            {
                return "General datapoint read error";
            }
            for (var i = 0; i < dataPointNames.Length; i++)
            {
                var name = dataPointNames[i];
                var value = values[i];
                // A pair with a null name or a null value is skipped rather than counted. For
                // example, names [a, b] with states [Succeeded, NotAvailable] collect only b.
                if ((value != null) && (name != null) && (value.AccessState != AccessState.Succeeded))
                {
                    failedDataPointNames.Add(name);
                    continue;
                }
            }
            if (failedDataPointNames.Count == 0)
            {
                return null;
            }
            // Each collected name passes through GetFriendlyName before the names are joined with
            // commas.
            var text = "Errors while reading " + string.Join(", ", failedDataPointNames.Select(DataPointUtilities.GetFriendlyName));
            return text;
        }
    }
}
