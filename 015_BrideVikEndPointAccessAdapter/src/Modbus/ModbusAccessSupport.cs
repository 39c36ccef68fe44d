/*
 * Describes the Modbus adapter's configurable parameters for a settings UI, and hands out helper
 * services for address and parameter editing. GetParameterDescriptions builds one description per
 * parameter, each with a localized label, a default value, and either a converter or a list of
 * predefined choices. Labels and hints are looked up through TextService under a shared prefix.
 * Choices are stored as enum names via ToString, which matches what ModbusAccessAdapter reads
 * back. Deriving from MarshalByRefObject lets the object be used by reference across application
 * domain boundaries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO.Ports;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.Online.Modbus.Standard;

namespace BrideVik.EndPointAccessAdapter.Modbus
{
    public class ModbusAccessSupport : MarshalByRefObject, IEndPointAccessSupport, IParametersSupport, IServiceProvider
    {
        /// <summary>
        /// Prefixed to every text id, so "Interface" is looked up as "AdapterParameters.Interface".
        /// </summary>
        private const String m_TextSection = "AdapterParameters.";

        public IEnumerable<OnlineNamedParameterDescription> GetParameterDescriptions(IEndPointAdapterFeedbackContext feedbackContext)
        {
            // The feedback context supplies the UI language used for all labels and localized
            // choice texts.
            String langId = feedbackContext.LanguageId;

            List<OnlineNamedParameterDescription> res = new List<OnlineNamedParameterDescription>();

            // Stored values are enum names such as "Tcp" or "Serial", which the adapter reads back
            // as CommunicationType.
            res.Add(new OnlineNamedParameterDescription("CommunicationType", GetText(langId, "Interface"),
                NamedParameterType.PredefinedValues, null, CommunicationType.Tcp.ToString(),
                GetCommunicationTypes(langId)));

            // Free-form integers are checked through Int32Converter instead of a fixed list, and
            // "1" is the default slave id.
            res.Add(new OnlineNamedParameterDescription("SlaveId", GetText(langId, "DeviceId"),
                NamedParameterType.UseConverter, new Int32Converter(), "1", null, GetText(langId, "DeviceIdHint"), null));

            // The offered values "0" and "1" are formatted with the invariant culture, so they
            // stay plain digits in any UI language. The adapter negates the chosen value into its
            // register offset.
            res.Add(new OnlineNamedParameterDescription("StartAddress", GetText(langId, "StartAddress"),
                NamedParameterType.PredefinedValues, null, 0.ToString(CultureInfo.InvariantCulture),
                GetStartAddressTypes(langId), GetText(langId, "StartAddressHint"), 1.ToString(CultureInfo.InvariantCulture)));

            res.Add(new OnlineNamedParameterDescription("ByteOrdering", GetText(langId, "WordOrdering"),
                NamedParameterType.PredefinedValues, null, ByteOrdering.BigEndian.ToString(),
                GetByteOrderings(langId), GetText(langId, "WordOrderingHint"), null));

            res.Add(new OnlineNamedParameterDescription("TcpPort", GetText(langId, "TcpPort"),
                NamedParameterType.UseConverter, new Int32Converter(), "502", null));

            // The TCP and serial timeouts share the "Timeout" label but are separate parameters,
            // with defaults of 2000 and 3000 milliseconds.
            res.Add(new OnlineNamedParameterDescription("TcpTimeoutInMilliseconds", GetText(langId, "Timeout"),
                NamedParameterType.UseConverter, new Int32Converter(), "2000", null));

            res.Add(new OnlineNamedParameterDescription("BaudRate", GetText(langId, "BaudRate"),
                NamedParameterType.PredefinedValues, null, BaudRate.BaudRate115200.ToString(),
                GetBaudRates()));

            res.Add(new OnlineNamedParameterDescription("Parity", GetText(langId, "Parity"),
                NamedParameterType.PredefinedValues, null, Parity.None.ToString(),
                GetParitys()));

            res.Add(new OnlineNamedParameterDescription("StopBits", GetText(langId, "StopBits"),
                NamedParameterType.PredefinedValues, null, StopBits.One.ToString(),
                GetStopBits()));

            res.Add(new OnlineNamedParameterDescription("SerialTimeoutInMilliseconds", GetText(langId, "Timeout"),
                NamedParameterType.UseConverter, new Int32Converter(), "3000", null));
            
            return res;
        }

        /// <summary>
        /// Accepts every parameter unconditionally.
        /// </summary>
        public bool IsParameterValid(IEndPointAdapterFeedbackContext feedbackContext, OnlineNamedParameter parameter)
        {
            return true;
        }

        /// <summary>
        /// A new support object is created on each request. Interfaces are matched through
        /// AdapterUtilities.IsInterfaceEqual, and any other type gives null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IAddressSupport)))
            {
                return new ModbusAddressSupport();
            }
            else if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IParametersUiSupport)))
            {
                return new ParametersUiSupport();
            }

            return null;
        }

        /// <summary>
        /// Data points are identified by their address string, which ModbusAdapterUtilities parses.
        /// </summary>
        public DataPointIdentificationType GetDataPointIdentificationType()
        {
            return DataPointIdentificationType.Address;
        }


        private static List<StandardValue> GetCommunicationTypes(String languageId)
        {
            return new List<StandardValue>()
            {
                new StandardValue(CommunicationType.Serial.ToString(), GetText(languageId, "Serial")),
                new StandardValue(CommunicationType.Tcp.ToString(), GetText(languageId, "Tcp"))
            };
        }

        private static List<StandardValue> GetStartAddressTypes(String languageId)
        {
            return new List<StandardValue>()
            {
                new StandardValue(0.ToString(CultureInfo.InvariantCulture), GetText(languageId, "ZeroBased")),
                new StandardValue(1.ToString(CultureInfo.InvariantCulture), GetText(languageId, "OneBased"))
            };
        }

        private static List<StandardValue> GetByteOrderings(String languageId)
        {
            return new List<StandardValue>()
            {
                new StandardValue(ByteOrdering.BigEndian.ToString(), GetText(languageId, "BigEndian")),
                new StandardValue(ByteOrdering.LittleEndian.ToString(), GetText(languageId, "LittleEndian"))
            };
        }

        private static List<StandardValue> GetVirtualRegisterSizes(String languageId)
        {
            return new List<StandardValue>()
            {
                new StandardValue(VirtualRegisterSize.Word.ToString(), GetText(languageId, "16bit")),
                new StandardValue(VirtualRegisterSize.Byte.ToString(), GetText(languageId, "8bit"))
            };
        }

        private static List<StandardValue> GetBaudRates()
        {
            List<StandardValue> res = new List<StandardValue>();

            // Enum.GetValues yields the members in value order. The display text drops the
            // "BaudRate" prefix, so BaudRate115200 is shown as "115200", while the stored value
            // keeps the full name.
            foreach (BaudRate baudRate in Enum.GetValues(typeof(BaudRate)))
            {
                String name = baudRate.ToString();
                name = name.Replace("BaudRate", "");

                StandardValue standardValue = new StandardValue(baudRate.ToString(), name);
                res.Add(standardValue);
            }

            return res;
        }

        private static List<StandardValue> GetParitys()
        {
            List<StandardValue> res = new List<StandardValue>();

            foreach (Parity parity in Enum.GetValues(typeof(Parity)))
            {
                // The enum name serves as both the stored value and the display text, and it is
                // not localized.
                StandardValue standardValue = new StandardValue(parity.ToString(), parity.ToString());
                res.Add(standardValue);
            }

            return res;
        }

        private static List<StandardValue> GetStopBits()
        {
            // StopBits.None is not offered, and the display texts are plain numbers, for example
            // "1.5" for OnePointFive.
            return new List<StandardValue>()
            {
                new StandardValue(StopBits.One.ToString(), "1"),
                new StandardValue(StopBits.OnePointFive.ToString(), "1.5"),
                new StandardValue(StopBits.Two.ToString(), "2")
            };
        }

        private static String GetText(String languageId, String textId)
        {
            // Looks up the combined key in the shared TextService, which ModbusAdapter's static
            // constructor initializes with the language files.
            return TextService.Instance.GetText(languageId, m_TextSection + textId);
        }
    }
}
