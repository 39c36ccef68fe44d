using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BrideVik.EndPointAccessAdapter.Jetter
{
    /// <summary>
    /// Contains helper methods for Jetter end point access adapter.
    /// </summary>
    public static class JetterUtilities
    {
        #region Public methods
        /// <summary>
        /// Try to split the address string into Jetter address parts.
        /// Address format: "Register.Bit:Factor:Datatype[arraycount]".Full string on Jetter side looks like: VR[Register].[Bit];
        /// </summary>
        /// <param name="addressString">the address string</param>
        /// <param name="register">the address register</param>
        /// <param name="bit">the address bit (if the address is a bit)</param>
        /// <param name="factor">the address factor (default 1, if there is no factor part in the address string)</param>
        /// <param name="dataType">the address data type (a Jetter data type)</param>
        /// <param name="arrayCount">the address array count (if the address is an array)</param>
        /// <returns>TRUE or FALSE</returns>
        public static bool GetAddressParts(string addressString,
            out int register,
            out int? bit,
            out double? factor,
            out string dataType,
            out int? arrayCount)
        {
            // Outputs are reset first so every false return leaves register 0, bit null, factor 1,
            // no type and no array count.
            register = 0;
            bit = null;
            factor = 1;
            dataType = null;
            arrayCount = null;
            try
            {
                if (string.IsNullOrEmpty(addressString))
                {
                    return false;
                }

                // At most three colon-separated parts: register[.bit], optional factor, optional
                // type.
                var parts = addressString.Split(':');
                // the maximum count of the parts is 3
                if (parts.Length > 3)
                {
                    return false;
                }

                // first part: register or register and bit
                var registerBitParts = parts[0].Split('.');
                // NumberStyles.Any accepts signs, thousands separators and decimals, so "1,000"
                // parses as register 1000.
                if (!int.TryParse(registerBitParts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out register))
                {
                    return false;
                }

                // Only the first dot-separated piece after the register is read as the bit;
                // further pieces are ignored.
                if (registerBitParts.Length > 1)
                {
                    if (int.TryParse(registerBitParts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var bitValue))
                    {
                        bit = bitValue;
                    }
                    else
                    {
                        return false;
                    }
                }

                // next part: factor and datatype or just datatype
                // default index for the next part
                var partIndex = 1;
                // A second part is taken as the factor only when it starts with 'f'; otherwise it
                // stays for the type check below.
                if (parts.Length > partIndex)
                {
                    // try to get the factor from the second part of the address string
                    var tryGetFactor = JetterUtilities.TryGetFactor(parts[partIndex]);
                    if (tryGetFactor != null)
                    {
                        factor = tryGetFactor.Value;
                        partIndex++;
                    }
                }

                // The default type follows the bit: "12.3" gives BOOL, "12" gives DINT.
                dataType = bit != null ? "BOOL" : "DINT"; // default value
                if (parts.Length > partIndex)
                {
                    // try to get the Jetter data type and array count from the address, 'arrayCount' is set only in this function
                    JetterUtilities.GetDataType(parts[partIndex], out var dataTypeValue, out var arrayCountValue);

                    if (dataTypeValue != null)
                    {
                        dataType = dataTypeValue;
                        arrayCount = arrayCountValue;
                        partIndex++;
                    }
                }

                // Every part must have been consumed; "12:f2:REAL:x" or "12:abc" leaves a part
                // unread and fails.
                if (parts.Length != partIndex)
                {
                    return false; // inconsistent data
                }

                return true;
            }
            catch (Exception)
            {
                // Any exception during parsing is reported as false rather than thrown.
                return false;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Try to get a Jetter data type from an address string, it can be a simple type or an array type
        /// </summary>
        /// <param name="fullDataType">the address string to split</param>
        /// <param name="dataType">simple string with a data type, null - if the Jetter type is unknown</param>
        /// <param name="arrayCount">count of the element in the array (more than zero), null - if the datatype is null</param>
        static void GetDataType(string fullDataType, out string dataType, out int? arrayCount)
        {
            dataType = null;
            arrayCount = null;

            if (string.IsNullOrEmpty(fullDataType))
            {
                return;
            }

            string dataTypeValue;
            // Only a trailing ']' marks an array; "REAL[4]" gives REAL with count 4.
            if (fullDataType.EndsWith("]"))
            {
                try
                {
                    // calculate values between first '[' and ']' symbols, parsing the string
                    var indexOfOpenBracket = fullDataType.IndexOf('[');
                    var indexOfCloseBracket = fullDataType.IndexOf(']');
                    var arrayCountStr = fullDataType.Substring(indexOfOpenBracket + 1, indexOfCloseBracket - indexOfOpenBracket - 1);
                    dataTypeValue = fullDataType.Substring(0, indexOfOpenBracket);
                    // uint.Parse rejects a minus sign, and values above int.MaxValue wrap negative
                    // on the cast and are caught by the check below.
                    arrayCount = (int)uint.Parse(arrayCountStr, CultureInfo.InvariantCulture);
                    if (arrayCount.Value <= 0) // check that value more than zero
                    {
                        arrayCount = null;
                        dataType = null;
                        return;
                    }
                }
                catch (Exception)
                {
                    // A missing '[' or a non-numeric count throws, and the catch leaves both
                    // outputs null.
                    return;
                }
            }
            else // simple string
            {
                dataTypeValue = fullDataType;
            }

            // Types are matched case-insensitively by upper-casing before the lookup, so "real"
            // becomes REAL.
            dataTypeValue = dataTypeValue.ToUpperInvariant();

            // check that the data type is supported by the adapter
            if (JetterUtilities.m_SupportedJetterTypes.ContainsKey(dataTypeValue))
            {
                dataType = dataTypeValue;
            }
            else // type is unknown
            {
                dataType = null;
                arrayCount = null;
            }
        }

        /// <summary>
        /// Try to convert a string of factor part of the address to a factor number.
        /// </summary>
        /// <param name="factorPart">string with some factor</param>
        /// <returns>the number after the 'f' sign, null - if failure</returns>
        public static double? TryGetFactor(string factorPart)
        {
            if (string.IsNullOrEmpty(factorPart))
            {
                return null;
            }

            // The factor is the number after a leading 'f' or 'F', for example "f0.5" gives 0.5.
            if (!string.IsNullOrEmpty(factorPart)
                && factorPart.StartsWith("f", StringComparison.InvariantCultureIgnoreCase)
                && double.TryParse(factorPart.Substring(1), NumberStyles.Any, CultureInfo.InvariantCulture, out var factorValue))
            {
                return factorValue;
            }

            return null;
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Supported Jetter-native types and coressponsiding Microsoft types.
        /// </summary>
        static Dictionary<string, Type> m_SupportedJetterTypes = new Dictionary<string, Type>()
        {
            { "BOOL", typeof(bool) },
            { "DINT", typeof(int) },
            { "REAL", typeof(float) },
            { "STRING", typeof(string) }
        };
        #endregion
    }
}
