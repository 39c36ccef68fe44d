/*
 * Turns the adapter's stored parameters into a Modbus connection configuration, and turns data
 * point addresses into online value descriptions for that connection. CreateOnlineAccess builds a
 * ModbusConfig and wraps it in a ModbusOnlineAccess. CreateOnlineValues and CreateOnlineValue
 * parse each address through ModbusAdapterUtilities and convert the incoming text into a typed
 * value. GetService creates a DataTableAccess on first request and hands the same instance to
 * every caller until BeforeConnect drops it, so each connection cycle starts with a new one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.Online.Modbus.Standard;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.EndPointAccessAdapter.Modbus
{
    public class ModbusAccessAdapter : AccessAdapterBase, IServiceProvider
    {
        /// <summary>
        /// ModbusAccessSupport describes these same names as string literals, so both sides must be
        /// kept in step.
        /// </summary>
        public const String CommunicationTypeParameter = "CommunicationType";
        public const String SlaveIdParameter = "SlaveId";
        public const String StartAddressParameter = "StartAddress";
        public const String ByteOrderingParameter = "ByteOrdering";
        public const String TcpPortParameter = "TcpPort";
        public const String TcpTimeoutInMillisecondsParameter = "TcpTimeoutInMilliseconds";
        public const String BaudRateParameter = "BaudRate";
        public const String ParityParameter = "Parity";
        public const String StopBitsParameter = "StopBits";
        public const String SerialTimeoutInMillisecondsParameter = "SerialTimeoutInMilliseconds";

        
        /// <summary>
        /// Created on first request by GetService and cleared by BeforeConnect; it is assigned only
        /// under lock(this).
        /// </summary>
        private DataTableAccess m_DataTableAccess;


        
        protected override IOnlineAccessDriver CreateOnlineAccess()
        {
            // When no config can be built, no driver is created and null goes back to the base.
            ModbusConfig modbusConfig = GetModbusConfig();
            if (modbusConfig == null) return null;

            return new ModbusOnlineAccess(modbusConfig);
        }

        protected override List<OnlineValue> CreateOnlineValues(IEnumerable<NamedDataPointValue> dataPoints)
        {
            List<OnlineValue> res = new List<OnlineValue>();
            
            // One address that fails to parse makes the whole batch return null instead of a
            // partial list, so callers get all values or none.
            foreach (NamedDataPointValue namedDataPointValue in dataPoints)
            {
                OnlineValue onlineValue = CreateOnlineValue(namedDataPointValue.DataPoint);
                
                if (onlineValue == null)   return null;

                // The text is converted against the data type taken from the parsed address, for
                // example "1" becomes true for a boolean type.
                onlineValue.ExtendedValue = GetExtendedValueFromString(namedDataPointValue.Value, onlineValue.Description.DataType);

                res.Add(onlineValue);
            }

            return res;
        }

        /// <summary>
        /// Returns null for null input and the trimmed string for WString. For booleans it returns
        /// true or false only for exactly "1" or "0", and null for anything else. Every other type
        /// gets an invariant-culture conversion, which throws on text that does not parse.
        /// </summary>
        private Object GetExtendedValueFromString(String newValue, String dataType)
        {
            if (newValue == null)                 return null;
            newValue = newValue.Trim();


            Type type = PlcDataTypeUtilities.GetType(dataType);

            if (type == typeof(WString))
            {
                return newValue;
            }
            else if (type == typeof(bool))
            {
                if (newValue == "1")
                {
                    return true;
                }
                else if (newValue == "0")
                {
                    return false;
                }

                return null;
            }
            else if (PlcDataTypeUtilities.IsIntegerType(type))
            {
                // Integers pass through Double first, so text such as "12.7" or "1e3" is accepted.
                // Convert then rounds, giving 13 and 1000, and a value outside the target range
                // throws OverflowException.
                Double convertedDouble = (Double)Convert.ChangeType(newValue, typeof(double), CultureInfo.InvariantCulture);
                return Convert.ChangeType(convertedDouble, type, CultureInfo.InvariantCulture);
            }

            return Convert.ChangeType(newValue, type, CultureInfo.InvariantCulture);
        }

        protected override OnlineValue CreateOnlineValue(EndPointDataPoint dataPoint)
        {
            try
            {
                if (String.IsNullOrEmpty(dataPoint.DataPointAddress))     return null;


                DataAreaType areaType;
                String type;
                int register;
                int? bit;

                // A malformed address, an unknown area letter or an unknown data type gives false
                // here and a null value, and the catch turns any other exception into null as
                // well.
                if (!ModbusAdapterUtilities.GetAddressDetails(dataPoint.DataPointAddress,
                    out areaType, out register, out bit, out type))
                    return null;

                Dictionary<String, String> contextParameter = new Dictionary<string, string>();
                // The area kind is carried as its enum name under the "dataAreaType" key, which is
                // the only context entry added here.
                contextParameter.Add("dataAreaType", areaType.ToString());

                // Register and optional bit come straight from the address, so "H:80.1:INT" gives
                // register 80 and bit 1.
                AddressId partAddress = new AddressId(register, bit);

                OnlineValue res = new OnlineValue(new OnlineValueDescription(partAddress, contextParameter, type, 1));

                return res;
            }
            catch(Exception)
            {
                return null;
            }
        }

        private ModbusConfig GetModbusConfig()
        {
            // Each value falls back to the second argument when it is not set. The defaults are
            // serial communication, slave 1, a zero-based start and big-endian ordering.
            CommunicationType communicationType = GetParameter(CommunicationTypeParameter, CommunicationType.Serial);
            Int32 slaveId = GetParameter(SlaveIdParameter, 1);
            Int32 startAddress = GetParameter(StartAddressParameter, 0);
            ByteOrdering byteOrdering = GetParameter(ByteOrderingParameter, ByteOrdering.BigEndian);

            // Register size is fixed at Word and no parameter selects it.
            VirtualRegisterSize virtualRegisterSize = VirtualRegisterSize.Word;



            TcpClientConfig tcpClientConfig = null;
            SerialPortConfig serialPortConfig = null;
            if (communicationType == CommunicationType.Tcp)
            {
                // Only the parameters of the chosen communication type are read, so serial
                // settings are ignored for TCP and the other way round. The same Address value
                // feeds both configs.
                Int32 tcpPort = GetParameter(TcpPortParameter, 502);
                Int32 timeout = GetParameter(TcpTimeoutInMillisecondsParameter, 2000);
                tcpClientConfig = new TcpClientConfig(Address, tcpPort, timeout);
            }
            else
            {
                BaudRate baudRate = GetParameter(BaudRateParameter, BaudRate.BaudRate115200);
                // Data bits are fixed at 8 and have no parameter.
                Int32 dataBits = 8;
                Parity parity = GetParameter(ParityParameter, Parity.None);
                StopBits stopBits = GetParameter(StopBitsParameter, StopBits.One);
                Int32 timeout = GetParameter(SerialTimeoutInMillisecondsParameter, 3000);
                serialPortConfig = new SerialPortConfig(Address, baudRate, dataBits, parity, stopBits, timeout);
            }

            ModbusConfig res = null;
            if (tcpClientConfig != null)
            {
                // The start address is passed negated as an offset: a one-based setting of 1
                // becomes -1, and a zero-based 0 stays 0.
                res = new ModbusConfig(slaveId, virtualRegisterSize, byteOrdering, -startAddress, tcpClientConfig);
            }
            else
            {
                res = new ModbusConfig(slaveId, virtualRegisterSize, byteOrdering, -startAddress, serialPortConfig);
            }


            return res;
        }

        public Object GetService(Type serviceType)
        {
            if (serviceType == typeof(IDataTableEndPointAccess))
            {
                // The check and the creation run under the lock, so callers arriving at the same
                // time share one instance.
                lock(this)
                {
                    if (m_DataTableAccess == null)
                    {
                        m_DataTableAccess = new DataTableAccess(this);
                    }
                }

                return m_DataTableAccess;
            }

            return null;
        }

        protected override void BeforeConnect()
        {
            // Clearing the cached DataTableAccess before connecting makes the next GetService call
            // build a new one for the new connection.
            lock(this)
            {
                m_DataTableAccess = null;
            }

            base.BeforeConnect();
        }
    }
}
