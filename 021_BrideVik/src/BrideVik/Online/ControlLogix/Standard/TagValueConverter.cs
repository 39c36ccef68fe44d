/*
 * Converts tag values between raw CIP bytes and .NET objects. A static dictionary, filled once by
 * the static constructor, maps each supported CIP type code to a TagTypeInfo. ConvertFromBytes and
 * GetBytes both look the code up first and return null for codes not in it. Numeric types use
 * BitConverter, strings use ASCII with a 1-byte (STRING) or 2-byte (SHORTSTRING) length prefix,
 * and STRUCT values are handled as text. GetBytes converts the input to the mapped .NET type with
 * invariant culture before packing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace BrideVik.Online.ControlLogix.Standard
{
    public static class TagValueConverter
    {
        /// <summary>
        /// Keyed by the CIP type code as a uint. Add throws on a duplicate key, so registering a
        /// type twice would make the static constructor fail.
        /// </summary>
        private static readonly Dictionary<uint, TagTypeInfo> m_TypeInfos = new Dictionary<uint, TagTypeInfo>();

        #region Constructors, Destructors, and Helpers

        static TagValueConverter()
        {
            // STRING, SHORTSTRING and STRUCT all map to String; each other code maps to a numeric
            // .NET type of matching width.
            AddTypeInfo(new TagTypeInfo(CipType.BOOL, typeof (bool)));
            AddTypeInfo(new TagTypeInfo(CipType.LINT, typeof (long)));
            AddTypeInfo(new TagTypeInfo(CipType.DINT, typeof (Int32)));
            AddTypeInfo(new TagTypeInfo(CipType.INT, typeof (Int16)));
            AddTypeInfo(new TagTypeInfo(CipType.SINT, typeof (SByte)));
            AddTypeInfo(new TagTypeInfo(CipType.BYTE, typeof (Byte)));
            AddTypeInfo(new TagTypeInfo(CipType.WORD, typeof (UInt16)));
            AddTypeInfo(new TagTypeInfo(CipType.DWORD, typeof (UInt32)));
            AddTypeInfo(new TagTypeInfo(CipType.LWORD, typeof (UInt64)));
            AddTypeInfo(new TagTypeInfo(CipType.REAL, typeof (Single)));
            AddTypeInfo(new TagTypeInfo(CipType.LREAL, typeof (Double)));
            AddTypeInfo(new TagTypeInfo(CipType.STRING, typeof (String)));
            AddTypeInfo(new TagTypeInfo(CipType.SHORTSTRING, typeof (String)));
            AddTypeInfo(new TagTypeInfo(CipType.STRUCT, typeof (String)));
        }

        #endregion // Constructors, Destructors, and Helpers

        #region Static Properties

        /// <summary>
        /// Formats bytes as space-separated hex, so {1, 171} gives "0x01 0xAB"; null or empty input
        /// gives an empty string.
        /// </summary>
        public static string GetBytesAsDebugString(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return String.Empty;
            }

            return String.Join(" ", bytes.Select(b => String.Format("0x{0:X2}", b)));
        }

        #endregion // Static Properties

        #region Static Methods

        private static void AddTypeInfo(TagTypeInfo tagTypeInfo)
        {
            m_TypeInfos.Add((uint) tagTypeInfo.CipType, tagTypeInfo);
        }

        /// <summary>
        /// Decodes data from offset 0 according to cipType. Data shorter than the type's width
        /// makes BitConverter or the indexer throw, and that exception is not caught here.
        /// </summary>
        public static object ConvertFromBytes(uint cipType, byte[] data)
        {
            TagTypeInfo typeInfo;
            if (m_TypeInfos.TryGetValue(cipType, out typeInfo))
            {
                switch ((CipType) cipType)
                {
                    case CipType.BOOL:
                    {
                        // Any nonzero first byte reads as true.
                        return BitConverter.ToBoolean(data, 0);
                    }
                    case CipType.LINT:
                    {
                        return BitConverter.ToInt64(data, 0);
                    }
                    case CipType.DINT:
                    {
                        return BitConverter.ToInt32(data, 0);
                    }
                    case CipType.INT:
                    {
                        return BitConverter.ToInt16(data, 0);
                    }
                    case CipType.SINT:
                    {
                        // Reinterprets the byte as signed, so 0xFF gives -1.
                        return ((sbyte) data[0]);
                    }
                    case CipType.BYTE:
                    {
                        return data[0];
                    }
                    case CipType.WORD:
                    {
                        return BitConverter.ToUInt16(data, 0);
                    }
                    case CipType.DWORD:
                    {
                        return BitConverter.ToUInt32(data, 0);
                    }
                    case CipType.LWORD:
                    {
                        return BitConverter.ToUInt64(data, 0);
                    }
                    case CipType.REAL:
                    {
                        return BitConverter.ToSingle(data, 0);
                    }
                    case CipType.LREAL:
                    {
                        return BitConverter.ToDouble(data, 0);
                    }
                    case CipType.SHORTSTRING:
                    {
                        // The 2-byte length prefix is skipped and every byte after it is decoded;
                        // {0x03, 0x00} followed by three ASCII bytes gives that three-character
                        // text.
                        if (data.Length <= 2)
                        {
                            return "";
                        }

                        return Encoding.ASCII.GetString(data, 2, data.Length - 2);
                    }
                    case CipType.STRING:
                    {
                        if (data.Length <= 1)
                        {
                            return "";
                        }

                        // STRING has a 1-byte length prefix. A zero prefix means empty; otherwise
                        // all bytes after the prefix are decoded, whatever the prefix value.
                        if (data[0] == 0x00)
                        {
                            return "";
                        }

                        return Encoding.ASCII.GetString(data, 1, data.Length - 1);
                    }
                    case CipType.STRUCT:
                    {
                        return GetStructString(data);
                    }
                    default:
                    {
                        return "Unknown type: Type code = 0x" + cipType.ToString("X") + "; Raw data len = " +
                               data.Length;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Text starts at byte 6, and the 4-byte value at offset 2 gives how many bytes to decode.
        /// Fewer than 6 bytes gives "Unknown string format", and exactly 6 gives empty.
        /// </summary>
        private static object GetStructString(byte[] data)
        {
            if (data.Length < 6)
            {
                return "Unknown string format";
            }

            if (data.Length == 6)
            {
                return string.Empty;
            }

            var length = BitConverter.ToUInt16(data, 0);
            var offset = BitConverter.ToInt32(data, 2);

            try
            {
                // With 10 bytes and a count of 4, bytes 6 to 9 are decoded. If the count runs past
                // the end of data, GetString throws and "Invalid string len" is returned.
                return Encoding.ASCII.GetString(data, 6, offset);
            }
            catch (Exception)
            {
                return "Invalid string len";
            }
        }

        /// <summary>
        /// Encodes value for cipType and returns null for unregistered codes. String types are
        /// encoded first; every other value is converted to the mapped .NET type and then packed
        /// with BitConverter.
        /// </summary>
        public static byte[] GetBytes(uint cipType, object value)
        {
            TagTypeInfo typeInfo;
            if (m_TypeInfos.TryGetValue(cipType, out typeInfo))
            {
                if (typeInfo.CipType == CipType.STRING)
                {
                    if (value == null)
                    {
                        value = "";
                    }

                    var sBytes = Encoding.ASCII.GetBytes((string)value);
                    var sRet = new byte[sBytes.Length + 1];
                    // The prefix holds only the low byte of the length: a 300-character string
                    // gets prefix 44, but all 300 bytes are still written.
                    sRet[0] = (byte)sBytes.Length;
                    Buffer.BlockCopy(sBytes, 0, sRet, 1, sBytes.Length);

                    return sRet;
                }

                if (typeInfo.CipType == CipType.SHORTSTRING)
                {
                    if (value == null)
                    {
                        value = "";
                    }

                    var sBytes = Encoding.ASCII.GetBytes((string)value);
                    var sRet = new byte[sBytes.Length + 2];
                    // The length prefix is written low byte first, so "abc" gives 0x03 0x00
                    // followed by the three characters.
                    sRet[0] = (byte)(sBytes.Length & 0xFF);
                    sRet[1] = (byte)((sBytes.Length >> 8) & 0xFF);

                    Buffer.BlockCopy(sBytes, 0, sRet, 2, sBytes.Length);

                    return sRet;
                }

                if (typeInfo.CipType == CipType.STRUCT)
                {
                    if (value == null)
                    {
                        value = "";
                    }

                    // STRUCT text is written as plain ASCII with no length prefix; null gives an
                    // empty array.
                    return Encoding.ASCII.GetBytes((string)value);
                }

                object converted;
                // BOOL accepts a bool, the strings "1" or "0", or any value convertible to int 1
                // or 0. Anything else, such as "true" or 2, throws NotSupportedException.
                if (typeInfo.DotNetType == typeof (bool))
                {
                    if (value is bool)
                    {
                        converted = (bool) value;
                    }
                    else if (value is string)
                    {
                        var strVal = (string) value;
                        if (strVal == "1")
                        {
                            converted = true;
                        }
                        else if (strVal == "0")
                        {
                            converted = false;
                        }
                        else
                        {
                            throw new NotSupportedException();
                        }
                    }
                    else
                    {
                        // Values that can't be converted to int throw from Convert.ChangeType.
                        var intVal = (int) Convert.ChangeType(value, typeof (int), CultureInfo.InvariantCulture);
                        if (intVal == 1)
                        {
                            converted = true;
                        }
                        else if (intVal == 0)
                        {
                            converted = false;
                        }
                        else
                        {
                            throw new NotSupportedException();
                        }
                    }
                }
                else
                {
                    // Invariant culture makes "1.5" parse the same on any locale; values outside
                    // the target range, such as 300 for SINT, throw OverflowException.
                    converted = Convert.ChangeType(value, typeInfo.DotNetType, CultureInfo.InvariantCulture);
                }

                switch ((CipType)(ushort)cipType)
                {
                    case CipType.BOOL:
                        {
                            return BitConverter.GetBytes((bool) converted);
                        }
                    case CipType.LINT:
                        {
                            return BitConverter.GetBytes((Int64)converted);
                        }
                    case CipType.DINT:
                        {
                            return BitConverter.GetBytes((Int32)converted);
                        }
                    case CipType.INT:
                        {
                            return BitConverter.GetBytes((Int16)converted);
                        }
                    case CipType.SINT:
                        // The converted sbyte is reinterpreted as a byte, so -1 becomes 0xFF.
                        return new [] {((byte) (sbyte) converted)};
                    case CipType.BYTE:
                        return new [] {((byte) converted)};
                    case CipType.WORD:
                        return BitConverter.GetBytes((UInt16)converted);
                    case CipType.DWORD:
                        return BitConverter.GetBytes((UInt32)converted);
                    case CipType.LWORD:
                        return BitConverter.GetBytes((UInt64)converted);
                    case CipType.REAL:
                        return BitConverter.GetBytes((Single)converted);
                    case CipType.LREAL:
                        return BitConverter.GetBytes((Double)converted);
                    default:
                        throw new NotSupportedException();
                }
            }

            return null;
        }

        #endregion // Static Methods
    }
}
