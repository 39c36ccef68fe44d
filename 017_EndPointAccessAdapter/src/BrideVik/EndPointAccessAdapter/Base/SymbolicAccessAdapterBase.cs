using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.EndPointAccessAdapter.Base
{
    /// <summary>
    /// Derived base class of AccessAdapterBase.
    /// </summary>
    public abstract class SymbolicAccessAdapterBase : AccessAdapterBase
    {
        #region Base class overridables

        /// <summary>
        /// Lets you translate a EndPointDataPoint object into an OnlineValue object in the
        /// derived class.
        /// </summary>
        protected override OnlineValue CreateOnlineValue(EndPointDataPoint dataPoint)
        {
            // A null return here signals that the data point cannot be addressed.
            if (string.IsNullOrEmpty(dataPoint.DataPointAddress))
            {
                // We cannot do anything because the address is missing
                return null;
            }

            // Create the description dictionary with all existing attribute values
            var dictionary = (Dictionary<string, string>)null;
            // If Parameters is null the attributes stay null instead of an empty dictionary.
            // Duplicate parameter names make Add throw.
            if (dataPoint.Parameters != null)
            {
                dictionary = new Dictionary<string, string>();
                foreach (var parameterItem in dataPoint.Parameters)
                {
                    dictionary.Add(parameterItem.Name, parameterItem.Value);
                }
            }

            // Create the online value with the symbolic address and without any type.
            var symbolicId = new AddressId(dataPoint.DataPointAddress);
            var onlineValueDescription = new OnlineValueDescription(
                id: symbolicId,
                customAttributes: dictionary);
            return new OnlineValue(onlineValueDescription);
        }

        /// <summary>
        /// Creates a list of OnlineValue objects from the given data point information in the
        /// derived base class.
        /// </summary>
        protected override List<OnlineValue> CreateOnlineValues(IEnumerable<NamedDataPointValue> dataPoints)
        {
            // One unaddressable data point makes the whole batch null, so nothing is written
            // partially.
            var onlineValueList = new List<OnlineValue>();
            foreach (var item in dataPoints)
            {
                var onlineValue = this.CreateOnlineValue(item.DataPoint);
                if (onlineValue == null)
                {
                    return null;
                }

                onlineValue.ExtendedValue = item.Value;
                onlineValueList.Add(onlineValue);
            }

            return onlineValueList;
        }
        #endregion
    }
}
