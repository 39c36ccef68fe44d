/*
 * Builds driver value objects from endpoint data points addressed by symbolic name. The address
 * becomes an AddressId, and the parameters are copied into a name-to-value dictionary. For writes,
 * CreateOnlineValues puts each value into ExtendedValue. If any point lacks an address, the whole
 * batch is discarded.
 */
using System.Collections.Generic;

using BrideVik.EndPointAccessAdapter.Interfaces;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.EndPointAccessAdapter.Base
{
    public abstract class SymbolicAccessAdapterBase : AccessAdapterBase
    {
        protected override OnlineValue CreateOnlineValue(EndPointDataPoint dataPoint)
        {
            if (string.IsNullOrEmpty(dataPoint.DataPointAddress))
            {
                // Returning null here makes CreateOnlineValues reject the whole batch.
                return null;
            }

            // Stays null when no parameters are given, rather than becoming an empty dictionary.
            Dictionary<string, string> parameterList = null;
            if (dataPoint.Parameters != null)
            {
                parameterList = new Dictionary<string, string>();
                foreach (NamedValueParameter parameter in dataPoint.Parameters)
                {
                    // Dictionary.Add throws when two parameters share a name.
                    parameterList.Add(parameter.Name, parameter.Value);
                }
            }

            OnlineValue onlineValue = new(new OnlineValueDescription(new AddressId(dataPoint.DataPointAddress), parameterList, null, 1));
            return onlineValue;
        }

        protected override List<OnlineValue> CreateOnlineValues(IEnumerable<NamedDataPointValue> dataPoints)
        {
            List<OnlineValue> onlineValues = new List<OnlineValue>();

            foreach (var dataPoint in dataPoints)
            {
                OnlineValue onlineValue = CreateOnlineValue(dataPoint.DataPoint);
                if (onlineValue == null)
                {
                    // One point without an address discards the values already built and returns
                    // null for the whole list.
                    return null;
                }
                onlineValue.ExtendedValue = dataPoint.Value;
                onlineValues.Add(onlineValue);
            }

            return onlineValues;
        }
    }
}
