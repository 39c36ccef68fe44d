/*
 * Connects to a Jetter controller and converts between data point text and register values.
 * CreateOnlineAccess builds the driver from the end point parameters. CreateOnlineValue splits a
 * data point address into register, bit, factor and data type, and stores the factor as text among
 * the value's custom parameters. CreateOnlineValues turns written text into typed values divided
 * by that factor, and GetValueAsInvariantString multiplies read values by it again. GetFactor
 * reads the stored text back, so any value it handles must have been built by CreateOnlineValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using Jetter.Jet64DotNet;
using TalbeTor.HmiScreen.Online.Communication;
using TalbeTor.HmiScreen.Online.Jet64Access;

namespace BrideVik.EndPointAccessAdapter.Jetter
{
    /// <summary>
    /// Reads and writes Jetter registers addressed as "Register.Bit:fFactor:Datatype"; the factor
    /// scales numeric values on the way in and out.
    /// </summary>
    public class JetterAccessAdapter : AccessAdapterBase
    {
        /// <summary>
        /// These names must equal the ones in JetterAccessSupport.GetParameterDescriptions.
        /// </summary>
        public const String ControllerTypeParameter = "ControllerType";
        public const String InterfaceParameter = "Interface";
        public const String TimeoutInMillisecondsParameter = "TimeoutInMilliseconds";
        public const String MaxDistanceParameter = "MaxDistanceOfAdjacentRegistersWithinReadBlock";
        /// <summary>
        /// Key under which the address factor is kept in each online value's custom parameters.
        /// </summary>
        private const String m_FactorKey = "Factor";

        protected override IOnlineAccessDriver CreateOnlineAccess()
        {
            // These fallback values match the defaults that JetterAccessSupport shows: controller
            // JGC_4_35XX, 200 ms timeout, TCP/IP and register gap 5. An unset parameter therefore
            // behaves as the editor displays it.
            return new JetterAccess(new JetterControllerConfig(
                GetParameter(ControllerTypeParameter, Jet32.JET32CONTROLLERTYPEDotNet.JGC_4_35XX),
                Address,
                GetParameter(TimeoutInMillisecondsParameter, 200),
                GetParameter(InterfaceParameter, Jet32.JET32INTERFACEDotNet.JET32INTERFACE_TCPIP),
                GetParameter(MaxDistanceParameter, 5)));
        }

        protected override OnlineValue CreateOnlineValue(EndPointDataPoint dataPoint)
        {
            int register;
            int? bit;
            double? factor;
            String dataType;
            int? arrayCount;
            // An address that cannot be split into its parts yields null, which CreateOnlineValues
            // treats as a failure of the whole batch.
            if (!JetterUtilities.GetAddressParts(dataPoint.DataPointAddress, out register, out bit, out factor, out dataType, out arrayCount))
            {
                return null;
            }

            // Written with the round-trip "R" format so that GetFactor parses back exactly the
            // same double.
            var parameters = new Dictionary<String, String> { { m_FactorKey, factor.Value.ToString("R", CultureInfo.InvariantCulture) } };
            return new OnlineValue(new OnlineValueDescription(new AddressId(register, bit), parameters, dataType, 1));
        }

        protected override List<OnlineValue> CreateOnlineValues(IEnumerable<NamedDataPointValue> dataPoints)
        {
            var result = new List<OnlineValue>();
            foreach (NamedDataPointValue dataPointValue in dataPoints)
            {
                OnlineValue onlineValue = CreateOnlineValue(dataPointValue.DataPoint);
                // One unreadable data point fails the whole batch.
                if (onlineValue == null || dataPointValue.Value == null)
                {
                    return null;
                }

                // The trimmed text feeds BOOL and the numeric parses, while STRING keeps the
                // untrimmed original.
                String value = dataPointValue.Value.Trim();
                double factor = GetFactor(onlineValue);
                switch (onlineValue.Description.DataType)
                {
                    case "STRING":
                        onlineValue.ExtendedValue = dataPointValue.Value;
                        break;
                    case "BOOL":
                        // Only the exact text "1" is true; "true" or "2" both give false.
                        onlineValue.ExtendedValue = value == "1";
                        break;
                    case "REAL":
                        // Written values are divided by the factor, so "12.5" with factor 0.5
                        // becomes 25. Text that is not an invariant number makes double.Parse
                        // throw FormatException.
                        onlineValue.ExtendedValue = (float)(double.Parse(value, CultureInfo.InvariantCulture) / factor);
                        break;
                    default:
                        // Other data types become integers after dividing and rounding to even.
                        // "11" with factor 2 gives 5.5, which Math.Round makes 6, while "9" gives
                        // 4.5 and then 4.
                        onlineValue.ExtendedValue = (int)Math.Round(double.Parse(value, CultureInfo.InvariantCulture) / factor);
                        break;
                }
                result.Add(onlineValue);
            }
            return result;
        }

        protected override String GetValueAsInvariantString(IOnlineValue onlineValue)
        {
            double factor = GetFactor(onlineValue);
            // Only int and float values are rescaled, and only when the factor is not 1. A read
            // register value of 25 with factor 0.5 is shown as "12.5"; everything else goes
            // through the base formatting.
            if (factor != 1 && (onlineValue.ExtendedValue is int || onlineValue.ExtendedValue is float))
            {
                return (Convert.ToDouble(onlineValue.ExtendedValue, CultureInfo.InvariantCulture) * factor).ToString(CultureInfo.InvariantCulture);
            }
            return base.GetValueAsInvariantString(onlineValue);
        }

        private static double GetFactor(IOnlineValue onlineValue)
        {
            // Parses with the invariant culture, matching how CreateOnlineValue wrote it, so '.'
            // is always the decimal separator.
            return double.Parse(onlineValue.Description.CustomParameters[m_FactorKey], CultureInfo.InvariantCulture);
        }
    }
}
