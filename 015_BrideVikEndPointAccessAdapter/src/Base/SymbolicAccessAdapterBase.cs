using System.Collections.Generic;
using BrideVik.EndPointAccessAdapter.Interfaces;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.EndPointAccessAdapter.Base
{
    /// <summary>
    /// <para>
    /// Provides a default implementation for creating OnlineValue and OnlineValueDescription objects.
    /// </para>
    /// </summary>
    public abstract class SymbolicAccessAdapterBase : AccessAdapterBase
    {
        /// <summary>
        /// Creates an OnlineValue from the given EndPointDataPoint.
        /// </summary>
        /// <param name="dataPoint">The EndPointDataPoint the OnlineValue is build from.</param>
        /// <returns>A new OnlineValue.</returns>
        protected override OnlineValue CreateOnlineValue(EndPointDataPoint dataPoint)
        {
            // An empty address yields null, which makes CreateOnlineValues return null for the
            // whole batch.
            if (string.IsNullOrEmpty(dataPoint.DataPointAddress))
            {
                return null;
            }

            // Stays null when the point has no parameters, distinguishing that from an empty
            // parameter set.
            Dictionary<string, string> localParameters = null;

            if (dataPoint.Parameters != null)
            {
                localParameters = new Dictionary<string, string>();

                foreach (NamedValueParameter item in dataPoint.Parameters)
                {
                    // Duplicate parameter names throw here, since Dictionary.Add rejects repeated
                    // keys.
                    localParameters.Add(item.Name, item.Value);
                }
            }

            return new OnlineValue(new OnlineValueDescription(new AddressId(dataPoint.DataPointAddress), localParameters, null, 1));
        }

        /// <summary>
        /// Creates a list of OnlineValues from the given data points.
        /// </summary>
        /// <param name="dataPoints">The data points the OnlineValues are created from.</param>
        /// <returns>List of OnlineValues corresponding to the input data points.</returns>
        protected override List<OnlineValue> CreateOnlineValues(IEnumerable<NamedDataPointValue> dataPoints)
        {
            var result = new List<OnlineValue>();

            foreach (NamedDataPointValue item in dataPoints)
            {
                OnlineValue onlineValue = CreateOnlineValue(item.DataPoint);

                if (onlineValue == null)
                {
                    // One invalid data point discards the whole list rather than returning a
                    // partial one.
                    return null;
                }

                // The value to write is attached after creation because CreateOnlineValue has no
                // value input.
                onlineValue.ExtendedValue = item.Value;
                result.Add(onlineValue);
            }

            return result;
        }
    }
}
