/*
 * Connects the endpoint adapter framework to a ZalroVio controller through an S7PlusOnlineAccess
 * driver. The driver configuration comes from named adapter parameters and the adapter Address.
 * Each data point address is turned into an OnlineValue with area, data block and type details,
 * and string values to be written are converted to the .NET type matching the PLC data type. A
 * DataTableAccess wrapping this adapter is created on first request through GetService and dropped
 * before each connect, so its change tracking restarts with every connection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using S7.Net;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using TalbeTor.HmiScreen.Online.Communication;
using TalbeTor.HmiScreen.Online.S7Access;

namespace BrideVik.EndPointAccessAdapter.ZalroVio
{
    /// <summary>
    /// ZalroVio endpoint adapter that accesses the controller via Ethernet.
    /// </summary>
    public class ZalroVioAccessAdapter : AccessAdapterBase, IServiceProvider
    {
        /// <summary>
        /// Names of the adapter parameters read in GetS7ControllerConfig.
        /// </summary>
        public const string PlcTypeParameter = "PLC";
        public const string RackNumberParameter = "RACK";
        public const string SlotNumberParameter = "SLOT";
        public const string TimeoutInMillisecondsParameter = "TIMEOUT";
        /// <summary>
        /// Created lazily in GetService and cleared in BeforeConnect; access is guarded by locking
        /// on this instance.
        /// </summary>
        DataTableAccess m_BitListAccessAdapter;

        #region Base class overrides

        protected override IOnlineAccessDriver CreateOnlineAccess()
        {
            S7ControllerConfig controllerConfig = GetS7ControllerConfig();
            // A null configuration means no driver is created.
            if (controllerConfig == null)
            {
                return null;
            }

            IOnlineAccessDriver onlineAccess = new S7PlusOnlineAccess(controllerConfig);
            return onlineAccess;
        }

        /// <summary>
        /// Builds the write list in input order. If any one address cannot be converted, the whole
        /// batch gives null instead of a partial list.
        /// </summary>
        protected override List<OnlineValue> CreateOnlineValues(IEnumerable<NamedDataPointValue> dataPoints)
        {
            // Create a list of OnlineValue objects for writing via WriteValues(...)

            List<OnlineValue> onlineValuesList = new List<OnlineValue>();
            foreach (var dataPointValueItem in dataPoints)
            {
                OnlineValue onlineValue = this.CreateOnlineValue(dataPointValueItem.DataPoint);
                if (onlineValue == null)
                {
                    // We cannot do anything because the address is missing
                    return null;
                }

                onlineValue.ExtendedValue = GetExtendedValueFromString(dataPointValueItem.Value, onlineValue.Description.DataType);

                onlineValuesList.Add(onlineValue);
            }

            return onlineValuesList;
        }

        /// <summary>
        /// Converts user text to the CLR type for the PLC data type. A null text stays null, and
        /// the text is trimmed before conversion.
        /// </summary>
        private object GetExtendedValueFromString(string newValue, string dataType)
        {
            if (newValue == null)
            {
                return null;
            }
            newValue = newValue.Trim();

            // Convert number into datatype type
            Type neededType = PlcDataTypeUtilities.GetType(dataType);

            // Only "1" and "0" are accepted for BOOL; "true" or "0.5" gives null instead of a
            // value.
            if (neededType == typeof(bool))
            {
                if (newValue == "1")
                {
                    return true;
                }
                else if (newValue == "0")
                {
                    return false;
                }
                else
                {
                    // To avoid boolean errors occuring when writing '0.5' to BOOL
                    return null;
                }
            }
            else if (PlcDataTypeUtilities.IsIntegerType(neededType))
            {
                // Integers are parsed as double first, so "1e3" gives 1000 and "12.0" gives 12. A
                // fraction is rounded by Convert, so "2.5" gives 2, and a value outside the target
                // range throws.
                return Convert.ChangeType(Convert.ChangeType(newValue, typeof(double), CultureInfo.InvariantCulture), neededType, CultureInfo.InvariantCulture);
            }
            else
            {
                return Convert.ChangeType(newValue, neededType, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// For "DB100:1:INT" this builds regionType "DataBlock", db "100", AddressId(1, null) and
        /// data type "INT". Other areas have no "db" entry. Any parse failure or exception gives
        /// null.
        /// </summary>
        protected override OnlineValue CreateOnlineValue(EndPointDataPoint dataPoint)
        {
            try
            {
                if (string.IsNullOrEmpty(dataPoint.DataPointAddress))
                {
                    return null;
                }

                if (!S7Utilities.GetAddressDetails(dataPoint.DataPointAddress,
                    out string type,
                    out DataType dataType,
                    out int dbIndex,
                    out int register,
                    out int? bit))
                {
                    return null;
                }

                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("regionType", dataType.ToString());
                if (dataType == DataType.DataBlock)
                {
                    dictionary.Add("db", dbIndex.ToString(CultureInfo.InvariantCulture));
                }

                var addressId = new AddressId(register, bit);
                var onlineValueDescription = new OnlineValueDescription(addressId, customParameters: dictionary, dataType: type);
                return new OnlineValue(onlineValueDescription);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the PLC access configuration from the parameters of the adapter.
        /// </summary>
        private S7ControllerConfig GetS7ControllerConfig()
        {
            // Parameters that are not set fall back to CPU type S71200, rack 0, slot 1 and a 10000
            // ms timeout, as passed here.
            CpuType plcType = GetParameter<CpuType>(PlcTypeParameter, CpuType.S71200);
            int rackNo = GetParameter<int>(RackNumberParameter, 0);
            int slotNo = GetParameter<int>(SlotNumberParameter, 1);
            int timeoutInMilliseconds = GetParameter<int>(TimeoutInMillisecondsParameter, 10000);

            return new S7ControllerConfig(plcType, Address, rackNo, slotNo, DataType.Memory, 0, timeoutInMilliseconds);
        }

        #endregion

        #region Explicit interface implementations

        /// <summary>
        /// The data table service is created once under the lock and then the same instance is
        /// returned until BeforeConnect clears it. All other service types give null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IDataTableEndPointAccess))
            {
                lock (this)
                {
                    if (m_BitListAccessAdapter == null)
                    {
                        m_BitListAccessAdapter = new DataTableAccess(this);
                    }
                }

                return m_BitListAccessAdapter;
            }

            return null;
        }

        /// <summary>
        /// Dropping the wrapper before connecting ensures the next GetService call creates a new
        /// DataTableAccess whose modification ids start again at 0.
        /// </summary>
        protected override void BeforeConnect()
        {
            lock (this)
            {
                m_BitListAccessAdapter = null;
            }

            base.BeforeConnect();
        }
        #endregion
    }
}
