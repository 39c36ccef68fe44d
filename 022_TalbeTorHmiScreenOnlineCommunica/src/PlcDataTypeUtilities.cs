/*
 * Maps PLC data type names to CLR types and gives their sizes. Matching ignores case because the
 * name is upper-cased first. STRING and WSTRING are matched by prefix, so names with a length
 * suffix such as "STRING[20]" resolve. DATETIME must match exactly. A "STRUCT:" name loads the
 * named type, and any other name must be a key of the static PlcTypes table. Unknown names throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace TalbeTor.HmiScreen.Online.Communication
{
    /// <summary>
    /// Helper class for maintaining and using known conversions
    /// between plc types and CLR types.
    /// </summary>
    public static class PlcDataTypeUtilities
    {
        public static System.Type GetType(string plcType)
        {
            if (plcType == null)
            {
                throw new ArgumentNullException("plcType");
            }

            plcType = plcType.ToUpperInvariant();

            // WSTRING doesn't start with STRING, so the order of these two prefix checks doesn't
            // matter.
            if (plcType.StartsWith("STRING", StringComparison.InvariantCultureIgnoreCase))
            {
                return typeof(System.String);
            }
            if (plcType.StartsWith("WSTRING", StringComparison.InvariantCultureIgnoreCase))
            {
                return typeof(WString);
            }

            if (String.Compare("DATETIME", plcType, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return typeof(System.DateTime);
            }

            System.Type type;

            if (plcType.StartsWith("STRUCT:", StringComparison.InvariantCultureIgnoreCase))
            {
                // plcType is already upper-case at this point, so Type.GetType is called with
                // ignoreCase true to still find the type. Only the text between the first and
                // second colon is used.
                var splits = plcType.Split(':');
                var pocoType = Type.GetType(splits[1], false, true);

                if (pocoType == null)
                {
                    throw new NotSupportedException("The type '" + splits[1] + "' could not be found.");
                }

                return pocoType;
            }

            // All keys are upper-case, so the upper-cased name matches regardless of its original
            // case.
            if (!PlcTypes.TryGetValue(plcType, out type))
            {
                throw new NotSupportedException("PLC type '" + plcType + "' not found in dictionary");
            }

            return type;
        }

        public static bool IsStructType(string plcType)
        {
            if (plcType.StartsWith("STRUCT:", System.StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns 1 for BOOL and 4 for DATETIME. For other types it gives the marshaled size:
        /// "DINT" gives 4, and a struct name gives the size of its marshaled layout.
        /// </summary>
        public static int GetSizeInBytes(string plcType)
        {
            var type = GetType(plcType);

            if (type == typeof(System.Boolean))
            {
                return 1;
            }

            if(type == typeof(System.DateTime))
            {
                return 4;
            }

            if (type == typeof(string) || type == typeof(WString))
            {
                // The size is read from the digits between '[' and the last character. For
                // example, "STRING[20]" has '[' at index 6, so Substring(7, 2) gives "20", which
                // means 20.
                var numchar = plcType.IndexOf('[');

                if (numchar < 0)
                {
                    throw new System.NotSupportedException("[ not found in string");
                }

                return int.Parse(plcType.Substring(numchar + 1, plcType.Length - 2 - numchar), NumberStyles.Any, CultureInfo.InvariantCulture);
            }

            return Marshal.SizeOf(type);
        }

        /// <summary>
        /// bool, char and floating-point types count as non-integer here.
        /// </summary>
        public static bool IsIntegerType(Type type)
        {
            return type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) ||
                   type == typeof(ushort) || type == typeof(int) || type == typeof(uint) ||
                   type == typeof(long) || type == typeof(ulong);
        }

        /// <summary>
        /// Filled once by the static constructor and only read afterwards. Several names map to the
        /// same type; for example WORD, UINT and UINT16 all map to UInt16.
        /// </summary>
        private static Dictionary<string, System.Type> PlcTypes;

        static PlcDataTypeUtilities()
        {
            PlcTypes = new Dictionary<string, Type>()
            {
                //required
                {"BOOL", typeof(bool)},
                {"BYTE", typeof(byte)},
                {"WORD", typeof(System.UInt16)},
                {"DWORD",typeof(System.UInt32)},
                {"SINT",typeof(System.SByte)},
                {"INT",typeof(System.Int16)},
                {"DINT",typeof(System.Int32)},
                {"LINT",typeof(System.Int64)},
                {"USINT",typeof(System.Byte)},
                {"UINT",typeof(System.UInt16)},
                {"UDINT",typeof(System.UInt32)},
                {"ULINT",typeof(System.UInt64)},
                {"REAL", typeof(System.Single)},
                {"LREAL",typeof(System.Double)},

                //optional
                {"BIT", typeof(System.Boolean)},
                {"INT8", typeof(System.SByte)},
                {"INT16", typeof(System.Int16)},
                {"INT32", typeof(System.Int32)},
                {"INT64", typeof(System.Int64)},
                {"UINT8", typeof(System.Byte)},
                {"UINT16", typeof(System.UInt16)},
                {"UINT32", typeof(System.UInt32)},
                {"UINT64", typeof(System.UInt64)},
                {"FLOAT", typeof(System.Single)},
                {"DOUBLE", typeof(System.Double)}
            };
        }
    }
}
