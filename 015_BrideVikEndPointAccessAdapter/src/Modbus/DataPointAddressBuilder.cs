/*
 * Converts between Modbus data point address strings of the form area:register[.bit]:type[length]
 * and their parts. BuildAddress writes the area letter, the zero-padded register, an optional bit
 * and an optional length. ParseAddress takes the parts back out through
 * ModbusAdapterUtilities.GetAddressDetails and also reports how many digits the register was
 * written with, so an address rebuilt from the parts keeps its leading zeros.
 */
using System;
using System.Globalization;
using System.Linq;
using BrideVik.Online.Modbus.Standard;

namespace BrideVik.EndPointAccessAdapter.Modbus
{
    public static class DataPointAddressBuilder
    {
        /// <summary>
        /// For example, InputRegister, 1, bit 8, "BOOL", no length and padding 3 give
        /// "I:001.8:BOOL", and HoldingRegister, 100, no bit, "INT", length 4 and padding 4 give
        /// "H:0100:INT[4]". PadLeft only adds zeros, so register 1234 with padding 3 stays "1234".
        /// </summary>
        public static string BuildAddress(DataAreaType areaType,
                                          int register,
                                          int? bit,
                                          string baseDataType,
                                          int? arrayOrStringLength,
                                          int registerPaddingLength)
        {
            string area;

            switch (areaType)
            {
                case DataAreaType.HoldingRegister:
                    area = "H";
                    break;
                case DataAreaType.InputRegister:
                    area = "I";
                    break;
                case DataAreaType.Coil:
                    area = "C";
                    break;
                case DataAreaType.DiscretInput:
                    area = "D";
                    break;
                default:
                    // Any area other than the four mapped to letters is rejected.
                    throw new ArgumentOutOfRangeException(nameof(areaType), areaType, null);
            }


            string bitPath = bit.HasValue
                ? $".{bit.Value.ToString(CultureInfo.InvariantCulture)}"
                : string.Empty;

            string arrayPath = arrayOrStringLength.HasValue
                ? $"[{arrayOrStringLength.Value.ToString(CultureInfo.InvariantCulture)}]"
                : string.Empty;

            return $"{area}:{register.ToString(CultureInfo.InvariantCulture).PadLeft(registerPaddingLength, '0')}{bitPath}:{baseDataType}{arrayPath}";
        }


        /// <summary>
        /// Try get address components from address string
        /// </summary>
        public static bool ParseAddress(string address,
                                        out DataAreaType areaType,
                                        out int register,
                                        out int? bit,
                                        out string baseDataType,
                                        out int? arrayOrStringLength,
                                        out int registerPaddingLength)
        {
            arrayOrStringLength = null;
            baseDataType = null;
            // Computed before parsing, so it is set even when the method returns false.
            registerPaddingLength = GetRegisterPaddingLength(address);

            // Get base information independent of data type
            bool isOkay = ModbusAdapterUtilities.GetAddressDetails(address, out areaType, out register, out bit, out string completeDataType);

            if (!isOkay)
            {
                return false;
            }


            // Without an array or string length, the complete type is the base type.
            baseDataType = completeDataType;

            try
            {
                // Extract length of arrays
                if (ModbusUtilities.IsArray(completeDataType) ||
                    ModbusUtilities.IsAnsiStringDataType(completeDataType) ||
                    ModbusUtilities.IsUnicodeStringDataType(completeDataType))
                {
                    arrayOrStringLength = ModbusUtilities.GetIndex(completeDataType);
                    // The base type is the text before the first '[', e.g. "INT" from "INT[4]". If
                    // this step throws, false is returned with the out values set so far.
                    baseDataType = completeDataType.Substring(0, completeDataType.IndexOf('['));
                }
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Returns the digit count of the register segment, so "H: 0100 :INT" gives 4. It returns 0
        /// for a null or empty address, for anything that does not split into exactly three
        /// colon-separated parts once spaces are removed, and when the part before any '.' is not a
        /// number.
        /// </summary>
        private static int GetRegisterPaddingLength(string address)
        {
            // The following is one example for an address: I:001.8:BOOL 
            // To calculate the length of registers the segment between the first and second colon is used
            // -> 3
            try
            {
                if (string.IsNullOrEmpty(address))
                {
                    return 0;
                }

                address = address.Replace(" ", "")
                                 .ToUpperInvariant();

                var addressParts = address.Split(':');

                // A valid address consists of three parts separated by a colon
                if (addressParts.Length != 3)
                {
                    return 0;
                }

                var registerParts = addressParts[1].Split('.');

                if (int.TryParse(registerParts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out _))
                    return registerParts[0].Length;
            }
            catch (Exception ex)
            {
            }


            // Something went wrong
            return 0;
        }
    }
}
