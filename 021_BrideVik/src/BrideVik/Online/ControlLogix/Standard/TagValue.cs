using System;
using System.Collections.Generic;
using Communication.Protocols.ControlLogixPCCC.Cip;

namespace BrideVik.Online.ControlLogix.Standard
{
    /// <summary>
    /// Eip tag value.
    /// </summary>
    public class TagValue
    {
        /// <summary>
        /// Tag's type as a 16 bit code
        /// </summary>
        public UInt32 TypeCode { get; private set; }

        /// <summary>
        /// If a tag has more than 4 Bytes
        /// </summary>
        public bool IsLargeType
        {
            get
            {
                // Treated as large when the type code is above 201 or there is more than one
                // element.
                return TypeCode > 201 || ElementCount > 1;
            }
        }

        /// <summary>
        /// Value interpreted as bytes without the 16 bit type code
        /// </summary>
        public byte[] RawValue { get; private set; }

        /// <summary>
        /// Values's element count
        /// </summary>
        public int ElementCount { get; private set; }


        /// <summary>
        /// Result type.
        /// </summary>
        public TagValueResultType ResultType { get; private set; }

        /// <summary>
        /// Returns true if an error occurred.
        /// </summary>
        public bool HasError
        {
            get { return ResultType != TagValueResultType.Succeeded; }
        }


        /// <summary>
        /// Value as object. The real type depends on CodeType.
        /// </summary>
        public object Value
        {
            get
            {
                try
                {
                    return TagValueConverter.ConvertFromBytes(TypeCode, RawValue);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Typed values as object list. The real type depends on CodeType.
        /// </summary>
        public IEnumerable<object> Values
        {
            get
            {
                // Assumes equal-sized elements; a zero ElementCount throws and a remainder is
                // ignored.
                int elementSize = RawValue.Length / ElementCount;
                List<object> values = new List<object>();
                for (int i = 0; i < ElementCount; i++)
                {
                    byte[] itemBytes = new byte[elementSize];
                    Buffer.BlockCopy(RawValue, i * elementSize, itemBytes, 0, elementSize);
                    object item = null;
                    try
                    {
                        item = TagValueConverter.ConvertFromBytes(TypeCode, itemBytes);
                    }
                    catch (Exception)
                    {
                    }
                    values.Add(item);
                }
                return values;
            }
        }


        /// <summary>
        /// Create Tag array value.
        /// </summary>
        /// <param name="tagData">Raw tag data.</param>
        /// <param name="elementCount">Element count.</param>
        public TagValue(byte[] tagData, int elementCount)
        {
            // An empty response is provided when a tag is not found
            if (tagData == null || tagData.Length == 0)
            {
                ResultType = TagValueResultType.TagMissing;
                return;
            }
            // The first two bytes are the little-endian type code; the rest is the value, so a
            // 1-byte reply would throw here.
            TypeCode = BitConverter.ToUInt16(tagData, 0);
            RawValue = new byte[tagData.Length - 2];
            Buffer.BlockCopy(tagData, 2, RawValue, 0, RawValue.Length);
            ElementCount = elementCount;
            ResultType = TagValueResultType.Succeeded;
        }

        /// <summary>
        /// Create Tag value with error.
        /// </summary>
        /// <param name="resultType">Result type.</param>
        public TagValue(TagValueResultType resultType)
        {
            ResultType = resultType;
        }

        /// <summary>
        /// Create Tag value from type code and raw bytes.
        /// </summary>
        /// <param name="typeCode">Type code.</param>
        /// <param name="valueBytes">Raw value bytes.</param>
        public TagValue(UInt32 typeCode, byte[] valueBytes)
        {
            RawValue = valueBytes;
            TypeCode = typeCode;
            ResultType = TagValueResultType.Succeeded;
            ElementCount = 1;
        }


    }
}
