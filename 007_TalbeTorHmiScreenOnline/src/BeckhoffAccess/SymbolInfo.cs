using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using TwinCAT.Ads;
using TalbeTor.HmiScreen.Online.Communication;


namespace TalbeTor.HmiScreen.Online.BeckhoffAccess
{
	/// <summary>
	/// TwinCAT symbol info
	/// </summary>
	public class SymbolInfo
	{
		/// <summary>
		/// Two-way map between CLR types and ADS type ids; GetTypeFromAdsDataType searches it in
		/// reverse, so each id must appear only once.
		/// </summary>
		static readonly Dictionary<Type, AdsDatatypeId> m_AdsTypes = new Dictionary<Type, AdsDatatypeId>
		{
			{ typeof(bool), AdsDatatypeId.ADST_BIT},
			{ typeof(SByte), AdsDatatypeId.ADST_INT8},
			{ typeof(Int16), AdsDatatypeId.ADST_INT16},
			{ typeof(int), AdsDatatypeId.ADST_INT32},
			{ typeof(Int64), AdsDatatypeId.ADST_INT64},
			{ typeof(byte), AdsDatatypeId.ADST_UINT8},
			{ typeof(UInt16), AdsDatatypeId.ADST_UINT16},
			{ typeof(UInt32), AdsDatatypeId.ADST_UINT32},
			{ typeof(UInt64), AdsDatatypeId.ADST_UINT64},
			{ typeof(float), AdsDatatypeId.ADST_REAL32},
			{ typeof(double), AdsDatatypeId.ADST_REAL64},
			{ typeof(string), AdsDatatypeId.ADST_STRING},
			{ typeof(WString), AdsDatatypeId.ADST_WSTRING}
		};

		/// <summary>
		/// Readers for scalar types only; string, WString, DateTime, structs and arrays are decoded
		/// separately in Read.
		/// </summary>
		static readonly Dictionary<Type, Func<AdsBinaryReader, object>> m_ConversionMethods = new Dictionary<Type, Func<AdsBinaryReader, object>>
		{
			{ typeof(bool), br => br.ReadBoolean()},
			{ typeof(SByte), br => br.ReadSByte() },
			{ typeof(Int16), br => br.ReadInt16() },
			{ typeof(int), br => br.ReadInt32() },
			{ typeof(Int64), br => br.ReadInt64() },
			{ typeof(byte), br => br.ReadByte() },
			{ typeof(UInt16), br => br.ReadUInt16() },
			{ typeof(UInt32), br => br.ReadUInt32() },
			{ typeof(UInt64), br => br.ReadUInt64() },
			{ typeof(float), br => br.ReadSingle() },
			{ typeof(double), br => br.ReadDouble() }
		};

		readonly Func<AdsBinaryReader, object> m_ReadMethod;
		readonly OnlineValueDescription m_OnlineValueDescription;
		readonly TcAdsSymbolInfo m_AdsSymbolInfo;

		/// <summary>
		/// Name
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Index group
		/// </summary>
		public int IndexGroup { get; private set; }

		/// <summary>
		/// Index offset
		/// </summary>
		public int IndexOffset { get; private set; }

		/// <summary>
		/// Size in bytes
		/// </summary>
		public int SizeInBytes { get; private set; }

		/// <summary>
		/// DataType
		/// </summary>
		public Type DataType { get; private set; }

		/// <summary>
		/// IsStruct
		/// </summary>
		public bool IsStruct { get; private set; }

		/// <summary>
		/// IsArray
		/// </summary>
		public bool IsCompleteArray { get; private set; }

		/// <summary>
		/// Size in stream (for the MultiRead)
		/// </summary>
		public int StreamSizeInBytes
		{
			get
			{
				// All three branches return SizeInBytes; for strings the size already holds the
				// terminator, e.g. STRING(80) gives 81 bytes.
				if (DataType == typeof(string))
					return SizeInBytes; // includes the 0-termination

				if (DataType == typeof(WString))
					return SizeInBytes;

				return SizeInBytes;
			} // get
		} // StreamSizeInBytes

		/// <summary>
		/// Reads this symbol from the incoming Ads byte array
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		public object Read(AdsBinaryReader reader)
		{
			// The order of the checks matters: string, WString and DateTime come before IsStruct
			// and arrays, and m_ReadMethod is only set for the remaining scalar types.
			if (DataType == typeof(string))
				return reader.ReadPlcString(StreamSizeInBytes);

			if (DataType == typeof(WString))
				return BeckhoffAccess.GetUnicodeBytesToString(reader.ReadBytes(StreamSizeInBytes));

			if (DataType == typeof(DateTime))
				return BeckhoffAccess.GetDateTimeFromBytes(reader.ReadBytes(4));

			if (IsStruct)
				return RawDeserialize(reader.ReadBytes(SizeInBytes), 0, DataType);

			if (IsCompleteArray == true)
			{
				var arraytype = DataType.GetElementType();
				var elementSizeInBytes = Marshal.SizeOf(arraytype);
				// Integer division; e.g. 40 bytes of Int32 gives 10 elements, and leftover bytes
				// are not read.
				var nElements = SizeInBytes / elementSizeInBytes;
				// Throws KeyNotFoundException for element types without a scalar reader, such as
				// strings or structs.
				var convMethodForArray = m_ConversionMethods[arraytype];

				var retValue = Array.CreateInstance(arraytype, nElements);

				for (int i = 0; i < nElements; i++)
				{
					var val = convMethodForArray(reader);
					retValue.SetValue(val, i);
				}

				return retValue;
			}

			return m_ReadMethod(reader);
		} // Read

		/// <summary>
		/// Gets the Datatype as string for the PlcDataTypeUtilities
		/// </summary>
		/// <param name="datatypeId"></param>
		/// <returns></returns>
		public static string GetDataTypeFromAdsDataType(AdsDatatypeId datatypeId)
		{
			// do not know why AdsTypes are not the same as s7-typenames  but readable enough the prefix cut off is supported
			// even for unassigned ads-types
			var retVal = datatypeId.ToString().Substring(5);
			if (retVal == "REAL32")
				return "REAL";

			if (retVal == "REAL64")
				return "LREAL";

			return retVal;
		} // GetDataTypeFromAdsDataType

		/// <summary>
		/// GetVarType
		/// </summary>
		public static Type GetTypeFromAdsDataType(int datatypeId)
		{
			foreach (var kvp in m_AdsTypes)
			{
				if ((int)kvp.Value == datatypeId)
					return kvp.Key;
			}
			// Ids with no entry in m_AdsTypes, such as structure types, throw.
			throw new NotSupportedException();
		} // GetTypeFromAdsDataType

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="adsSymbolInfo"></param>
		/// <param name="arrayOffsetInBytes">offset in the array</param>
		/// <param name="onlineValueDescription"></param>
		public SymbolInfo(TcAdsSymbolInfo adsSymbolInfo, int? arrayOffsetInBytes, OnlineValueDescription onlineValueDescription)
		{
			if (adsSymbolInfo == null)
				throw new ArgumentNullException("adsSymbolInfo");

			if (onlineValueDescription == null)
				throw new ArgumentNullException("onlineValueDescription");

			m_AdsSymbolInfo = adsSymbolInfo;
			m_OnlineValueDescription = onlineValueDescription;
			if (SymbolInfoProvider.IsArray(adsSymbolInfo) == true)
			{
				if (arrayOffsetInBytes == null) // array itself
				{
					IsCompleteArray = true;
					SizeInBytes = adsSymbolInfo.Size;
				}
				else
				{
					// single index here: return only the size in bytes of a item
					SizeInBytes = (adsSymbolInfo.Size / SymbolInfoProvider.GetArrayElementsCount(adsSymbolInfo));
				} // if
			}
			else
				SizeInBytes = adsSymbolInfo.Size;
			
			// The unsigned group and offset are cast to int, so values above int.MaxValue become
			// negative.
			IndexGroup = (int)adsSymbolInfo.IndexGroup;

			IndexOffset = (int)adsSymbolInfo.IndexOffset;
			if (arrayOffsetInBytes != null)
				IndexOffset += arrayOffsetInBytes.Value;

			Name = onlineValueDescription.Name;

			var dataType = onlineValueDescription.DataType;
			var hasDataTypeFromOnlineDescription = true;
			// Without a declared type, the controller's own type name is used and the length check
			// below is skipped.
			if (String.IsNullOrEmpty(dataType) == true)
			{
				dataType = GetDataTypeFromAdsDataType(adsSymbolInfo.Datatype);
				hasDataTypeFromOnlineDescription = false;
			}

			if (IsCompleteArray == true)
			{
				// return the array type here
				var elementType = PlcDataTypeUtilities.GetType(dataType);
				DataType = elementType.MakeArrayType();
			}
			else
				DataType = PlcDataTypeUtilities.GetType(dataType);

			IsStruct = PlcDataTypeUtilities.IsStructType(dataType);
			// Scalars must match the controller's type id exactly; a type missing from m_AdsTypes
			// throws KeyNotFoundException here.
			if (IsStruct == false && IsCompleteArray == false && DataType != typeof(DateTime)) // DateTime is not a AdsType
			{
				if (adsSymbolInfo.Datatype != GetAdsDataType(DataType))
					throw new NotSupportedException("Wrong datatype of " + onlineValueDescription.Name + ": " + dataType + " vs " + adsSymbolInfo.Datatype.ToString());
			} // if

			if (hasDataTypeFromOnlineDescription == true)
			{
				var typeSizeInBytes = PlcDataTypeUtilities.GetSizeInBytes(dataType);
				if (DataType == typeof(string))
					typeSizeInBytes += 1;
				else if (DataType == typeof(WString))
				{
					// Two bytes per character plus a two-byte terminator, e.g. 80 characters gives
					// 162.
					typeSizeInBytes *= 2;
					typeSizeInBytes += 2;
				} // if


				if (typeSizeInBytes != SizeInBytes)
				{
					// structs can be aligned to 4
					if (IsStruct == true && (SizeInBytes - typeSizeInBytes) > 0 && (SizeInBytes - typeSizeInBytes) <= 3)
					{
						// OK
					}
					else
						throw new NotSupportedException("Wrong length of " + onlineValueDescription.Name + ": " + typeSizeInBytes.ToString(CultureInfo.InvariantCulture) + " vs " + SizeInBytes.ToString(CultureInfo.InvariantCulture));
				} // if
			}
				
			// Must cover exactly the cases Read handles before reaching m_ReadMethod; otherwise
			// Read calls a null delegate.
			if (DataType != typeof(string) && DataType != typeof(WString) && IsStruct == false && DataType != typeof(DateTime) && !DataType.IsArray)
				m_ReadMethod = m_ConversionMethods[DataType];
		} // SymbolInfo

		private AdsDatatypeId GetAdsDataType(Type type)
		{
			return m_AdsTypes[type];
		} // GetAdsDataType

		/// <summary>
		/// Raw Ads read Deserialize
		/// </summary>
		/// <param name="rawData"></param>
		/// <param name="position"></param>
		/// <param name="anyType"></param>
		/// <returns></returns>
		public static object RawDeserialize(byte[] rawData, int position, Type anyType)
		{
			int rawsize = Marshal.SizeOf(anyType);
			// Only the total length is checked, not position plus size, so a non-zero position can
			// still overrun in Marshal.Copy.
			if (rawsize > rawData.Length)
				return null;

			// Unmanaged memory is freed only when PtrToStructure returns normally; an exception
			// skips FreeHGlobal.
			IntPtr buffer = Marshal.AllocHGlobal(rawsize);
			Marshal.Copy(rawData, position, buffer, rawsize);
			object retobj = Marshal.PtrToStructure(buffer, anyType);
			Marshal.FreeHGlobal(buffer);

			return retobj;
		} // RawDeserialize

		/// <summary>
		/// Raw Ads read Deserialize
		/// </summary>
		public static object RawDeserializeArray(byte[] rawData, Type anyType)
		{
			int rawsize = rawData.Length;
			
			IntPtr buffer = Marshal.AllocHGlobal(rawsize);
			Marshal.Copy(rawData, 0, buffer, rawsize);
			object retobj = Marshal.PtrToStructure(buffer, anyType);
			Marshal.FreeHGlobal(buffer);

			return retobj;
		} // RawDeserializeArray

		private static byte[] ReadBytes(Stream stream, int count)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			if (count == 0)
				return new byte[0];

			var data = new byte[count];
			var read = 0;

			do
			{
				var block = stream.Read(data, read, count);
				if (block == 0)
				{
					// Stream is not big enough
					break;
				}

				// Move on...
				read += block;
				count -= block;
			} // do

			while (count > 0);

			// Return what we could manage
			if (read != data.Length)
			{
				var newData = new byte[read];
				Buffer.BlockCopy(data, 0, newData, 0, read);
				data = newData;
			} // if

			return data;
		} // ReadBytes
	} // SymbolInfo
} // namespace TalbeTor.HmiScreen.Online.BeckhoffAccess
