/*
 * Defines the Modbus enumerations and static helpers that check, size and map PLC data type
 * strings such as "INT", "STRING[8]" or "INT[10]", and that convert user addresses to Modbus
 * registers. Bracketed string types go through GetIndex and arrays through GetArrayInformation.
 * String prefixes are tested before the array check, so a WSTRING[n] is never treated as an array.
 * SpecificOnlineValueGroup applies GetModbusAddress and GetLengthInBytes to every value of a group
 * to find the register span to read.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using TalbeTor.HmiScreen.Online.Communication;
using System.Globalization;

namespace BrideVik.Online.Modbus.Standard
{
	/// <summary>
	/// GetBaudRate parses the digits after the "BaudRate" prefix of each member name, so new
	/// members must follow that pattern; the numeric enum values are positions, not rates.
	/// </summary>
	public enum BaudRate
	{
		BaudRate2400 = 0,
		BaudRate4800,
		BaudRate9600,
		BaudRate19200,
		BaudRate38400,
		BaudRate57600,
		BaudRate115200,
		BaudRate230400,
	}

	public enum ByteOrdering
	{
		BigEndian = 0,
		LittleEndian = 1,
	}

	public enum BytePosition
	{
		Low = 0,
		High = 1,
	}

	public enum CommunicationType
	{
		Tcp,
		Serial
	}

	public enum DataAreaType
	{
		HoldingRegister = 0,
		InputRegister = 1,
		Coil = 2,
		DiscretInput = 3,
	}

	public enum VirtualRegisterSize
	{
		/// <summary>
		/// 1 Modbus-address = 1 Byte
		/// </summary>
		Byte = 0,

		/// <summary>
		/// 1 Modbus-address = 1 Word (= 2 Bytes)
		/// </summary>
		Word = 1,
	}

	public static class ModbusUtilities
	{
		/// <summary>
		/// IsValidDataType compares the uppercased input against these entries, so they must stay
		/// uppercase; bracketed forms such as STRING[8] are accepted by separate checks.
		/// </summary>
		public static readonly string[] SupportedDataTypes = { "BOOL", "BYTE", "USINT", "SINT", "WORD", "UINT", "INT", "DWORD", "UDINT", "DINT", "LINT", "ULINT", "REAL", "LREAL", "STRING", "WSTRING" };
		public const int MaxRegistersPerRead = 101;
		/// <summary>
		/// Upper bound enforced by GetIndex, and the length assumed for a bare STRING or WSTRING.
		/// </summary>
		public const int MaxStringLength = 100;

		/// <summary>
		/// Unknown names return a text starting with "Unknown PLC type:" instead of throwing,
		/// unlike GetPlcTypeToCSharpType; a null plcType throws at ToUpper.
		/// </summary>
		public static string GetPlcTypeDescription(string plcType)
		{
			// Do not translate !
			switch (plcType.ToUpper())
			{
				case "BOOL":
					return "Boolean, 1 bit";
				case "BYTE":
					return "Unsigned 8-bit Integer";
				case "WORD":
					return "Unsigned 16-bit Integer";
				case "DWORD":
					return "Unsigned 32-bit Integer";
				case "SINT":
					return "Signed 8-bit Integer";
				case "INT":
					return "Signed 16-bit Integer";
				case "DINT":
					return "Signed 32-bit Integer";
				case "LINT":
					return "Signed 64-bit Integer";
				case "USINT":
					return "Unsigned 8-bit Integer";
				case "UINT":
					return "Unsigned 16-bit Integer";
				case "UDINT":
					return "Unsigned 32-bit Integer";
				case "ULINT":
					return "Unsigned 64-bit Integer";
				case "REAL":
					return "Single-precision floating point, 32 bit";
				case "LREAL":
					return "Double-precision floating point, 64 bit";
				case "STRING":
					return "ANSI string, Byte per character";
				case "WSTRING":
					return "Unicode string, Word per character";
				default:
					return "Unknown PLC type: " + plcType;
			}
		}

		/// <summary>
		/// Returns a type name as text: most come from typeof(...).Name, such as "Boolean" or
		/// "UInt16", while the 8-bit types and REAL get the literal names "UInt8", "Int8" and
		/// "Float".
		/// </summary>
		public static string GetPlcTypeToCSharpType(string plcType)
		{
			switch (plcType.ToUpperInvariant())
			{
				//Data types that use one Modbus address to represent data
				case "BOOL":
					return typeof(bool).Name;
				case "BYTE":
					return "UInt8";
				case "WORD":
					return typeof(UInt16).Name;
				case "DWORD":
					return typeof(UInt32).Name; 
				case "SINT":
					return "Int8";
				case "INT":
					return typeof(Int16).Name;
				case "DINT":
					return typeof(Int32).Name;
				case "LINT":
					return typeof(Int64).Name;
				case "USINT":
					return "UInt8";
				case "UINT":
					return typeof(UInt16).Name;
				case "UDINT":
					return typeof(UInt32).Name;
				case "ULINT":
					return typeof(UInt64).Name;
				case "REAL":
					return "Float";
				case "LREAL":
					return typeof(Double).Name;
				case "STRING":
					return typeof(string).Name;
				case "WSTRING":
					return typeof(string).Name;

				default:
					throw new ArgumentException("Unknown PLC type: " + plcType);
			}
		}


		/// <summary>
		/// Converts the enum <see cref="BaudRate"/> to the according integer value.
		/// </summary>
		/// <param name="baudRate"></param>
		/// <returns></returns>
		public static int GetBaudRate(BaudRate baudRate)
		{
			// For BaudRate.BaudRate9600 the name becomes "9600" and parses to 9600; the invariant
			// culture keeps parsing independent of the machine's locale.
			return int.Parse(baudRate.ToString().Replace("BaudRate", ""), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Validates if the given data type is supported and can be created.
		/// Bool, Byte, STRING[2]..
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public static bool IsValidDataType(string dataType)
		{
			if (string.IsNullOrEmpty(dataType))
			{
				return false;
			}
			if (ModbusUtilities.SupportedDataTypes.Contains(dataType.ToUpperInvariant()))
			{
				return true;
			}
			else if (dataType.StartsWith("STRING[", StringComparison.InvariantCultureIgnoreCase) ||
				dataType.StartsWith("WSTRING[", StringComparison.InvariantCultureIgnoreCase))
			{
				// A bracketed string type is valid only when GetIndex parses a length from 1 to
				// MaxStringLength; "STRING[0]", "STRING[101]" or "STRING[x]" throw inside GetIndex
				// and yield false.
				try
				{
					if (ModbusUtilities.GetIndex(dataType) < 0)
					{
						throw new NotSupportedException();
					}
				}
				catch (Exception)
				{
					return false;
				}
				return true;

			}
			else if (IsArray(dataType))
			{
				try
				{
					string arrayType;
					int arrayItemCount;
					ModbusUtilities.GetArrayInformation(dataType, out arrayType, out arrayItemCount);
					// GetArrayInformation swallows parse errors and leaves the count at 0, so
					// "INT[10]" passes while "INT[0]" or "INT[abc]" return false.
					if (arrayItemCount <= 0)
					{
						return false;
					}
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}

			return false;
		}

		// Check if a string contains an array definition like ARRAYNAME[01 TO 10]
		public static bool IsArray(string dataType)
		{
			// For strings aas STRING8 is not ty an array
			if (IsAnsiStringDataType(dataType) || IsUnicodeStringDataType(dataType))
			{
				return false;
			}
			// Any non-string type ending in ']' counts as an array, for example "INT[10]"; a null
			// dataType fails both string checks and then throws at EndsWith.
			return dataType.EndsWith("]");
		}

		// Get base type and count 
		public static void GetArrayInformation(string dataType, out string baseType, out int count)
		{
			// Parses the text between the first '[' and the first ']' as an unsigned count:
			// "DINT[4]" gives "DINT" and 4. On failure these defaults remain, but since baseType
			// is set before the count is parsed, "REAL[x]" yields "REAL" with count 0.
			baseType = "INT"; count = 0;
			try
			{
				int iPosLB = dataType.IndexOf('[');
				int iPosRB = dataType.IndexOf(']');
				string strArraySize = dataType.Substring(iPosLB + 1, iPosRB - (iPosLB + 1));
				baseType = dataType.Substring(0, iPosLB);
				count = (int)uint.Parse(strArraySize, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// Gets the length of the given data type in bytes
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public static int GetLengthInBytes(string dataType)
		{
			if (dataType == null)
			{
				throw new ArgumentNullException("dataType");
			}
			dataType = dataType.ToUpperInvariant(); // Only uppercase

			// Strings are handled differently
			if (dataType.StartsWith("STRING", StringComparison.InvariantCultureIgnoreCase))
			{
				// One extra byte beyond the character count, for example STRING[8] takes 9 bytes.
				// A bare STRING without a length counts as MaxStringLength characters.
				return 1 + (dataType.IndexOf('[') < 0 ? MaxStringLength : GetIndex(dataType));
			}
			else if (dataType.StartsWith("WSTRING", StringComparison.InvariantCultureIgnoreCase))
			{
				// Two bytes per character, including the extra one: WSTRING[8] gives (1 + 8) * 2 =
				// 18 and a bare WSTRING gives 202. Unlike IsValidDataType, exceptions from
				// GetIndex are not caught here.
				return (1 + (dataType.IndexOf('[') < 0 ? MaxStringLength : GetIndex(dataType))) * 2;
			}
			else if (dataType == "BOOL")
			{
				// Raw bits are returned, since we currently do not have a DataType for it
				return 2;
			}
			else if (IsArray(dataType))
			{
				string arrayBaseType;
				int arrayItemCount;
				ModbusUtilities.GetArrayInformation(dataType, out arrayBaseType, out arrayItemCount);
				// Element count times the element size reported by PlcDataTypeUtilities; an
				// unparsable count gives 0 bytes.
				return arrayItemCount * PlcDataTypeUtilities.GetSizeInBytes(arrayBaseType);
			}
			else
			{
				return PlcDataTypeUtilities.GetSizeInBytes(dataType);
			}
		}

		public static bool IsValidDataTypeSize(string dataType)
		{
			// Compares the byte length with MaxRegistersPerRead (101): a bare STRING at 101 bytes
			// passes, while WSTRING[50] at 102 bytes fails.
			if (GetLengthInBytes(dataType) > ModbusUtilities.MaxRegistersPerRead)
			{
				return false;
			}
			return true;
		}

		public static int MaxDataTypeSize
		{
			get { return MaxRegistersPerRead; }
		}

		/// <summary>
		/// Checks if the given data type represents a string with ANSi encoding (Account for STRING[n])
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public static bool IsAnsiStringDataType(string dataType)
		{
			if (string.IsNullOrEmpty(dataType))
			{
				return false;
			}
			if (dataType.StartsWith("STRING", StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks if the given data type represents a string with Unicode encoding (Account for WSTRING[n])
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public static bool IsUnicodeStringDataType(string dataType)
		{
			if (string.IsNullOrEmpty(dataType))
			{
				return false;
			}
			if (dataType.StartsWith("WSTRING", StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks if the given data type represents a 8 bit bytes (Byte, SINT, USINT)
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public static bool Is8BitValueByte(string dataType)
		{
			dataType = dataType.ToUpperInvariant();
			if (dataType == "BYTE" || dataType == "SINT" || dataType == "USINT")
			{
				return true;
			}
			return false;
		}

		public static bool IsBool(string dataType)
		{
			dataType = dataType.ToUpperInvariant();
			if (dataType == "BOOL")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Extract the index/length from a string like STRING[8]
		/// </summary>
		/// <param name="dataType">Format STRING[size]</param>
		/// <returns></returns>
		public static int GetIndex(string dataType)
		{
			int i = dataType.IndexOf('[');
			if (i < 0)
			{
				throw new NotSupportedException("[ not found in string");
			}

			// The length lies between '[' and the last character, which is taken to be ']': for
			// "STRING[8]", i = 6 and Substring(7, 9 - 2 - 6) gives "8". A non-numeric length
			// throws FormatException, not NotSupportedException.
			int size = int.Parse(dataType.Substring(i + 1, dataType.Length - 2 - i), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture);
			if (size < 1)
			{
				throw new NotSupportedException("Invalid count: Min. string length is 1");
			}
			if (size > MaxStringLength)
			{
				throw new NotSupportedException("Invalid count: Max string length is " + MaxStringLength);
			}
			return size;
		}


		internal static int GetModbusAddress(int userAddress, VirtualRegisterSize virtualRegisterSize)
		{
			// In Byte mode two user addresses share one 16-bit register, so addresses 6 and 7 both
			// map to register 3; in Word mode the address is used unchanged.
			if (virtualRegisterSize == VirtualRegisterSize.Byte)
			{
				return userAddress / 2;
			}
			else
			{
				return userAddress;
			}
		}

		internal static int GetNumberOfRegisters(int numberInBytes)
		{
			// Computes floor(n / 2) + 1 through float truncation: 3 bytes give 2 and 4 bytes give
			// 3, while the group's own ceiling version gives 2 for 4 bytes.
			return (int)(numberInBytes / 2.0f + 1);
		}
	}

	/// <summary>
	/// Collects the online values of one data area and addressing mode and derives the register
	/// range that covers them.
	/// </summary>
	internal sealed class SpecificOnlineValueGroup
	{
		internal int GetFirstModbusRegister()
		{
			// The start comes from the first list element only, and First() throws on an empty
			// list; the count covers every value only when the list begins with its lowest
			// address.
			int startModbusAddress = ModbusUtilities.GetModbusAddress(this.OnlineValues.First().Description.StartAddress, this.VirtualRegisterSize);
			return startModbusAddress;
		}

		private int GetLastModusRegister()
		{
			return this.GetLastRegister(this.OnlineValues);
		}

		internal int GetRegisterCount()
		{
			// Example in Word mode: STRING[3] at 10 (4 bytes, 2 registers) followed by BOOL at 12
			// (1 register) gives first 10, last max(11, 12) = 12, count 3.
			return this.GetLastModusRegister() - this.GetFirstModbusRegister() + 1;
		}

		private int GetLastRegister(List<IOnlineValue> onlineValues)
		{
			// Seeded with the first value's register; each value ends at its start register plus
			// its register count minus one, and the largest end wins.
			int lastModbusRegister = ModbusUtilities.GetModbusAddress(onlineValues.First().Description.StartAddress, VirtualRegisterSize);

			foreach (var onlineValue in onlineValues)
			{
				int numberOfRegisters = GetNumberOfRegisters(ModbusUtilities.GetLengthInBytes(onlineValue.Description.DataType));

				int lastRegisterOfOnlineValue = ModbusUtilities.GetModbusAddress(onlineValue.Description.StartAddress, VirtualRegisterSize) + numberOfRegisters - 1;

				if (lastRegisterOfOnlineValue > lastModbusRegister)
				{
					lastModbusRegister = lastRegisterOfOnlineValue;
				}
			}
			return lastModbusRegister;
		}

		private int GetNumberOfRegisters(int numberInBytes)
		{
			// Rounds up: 3 or 4 bytes need 2 registers, and 0 bytes give 0.
			return (int)Math.Ceiling(numberInBytes / 2.0f);
		}

		internal SpecificOnlineValueGroup(VirtualRegisterSize addressingMode, DataAreaType dataAreaType)
		{
			VirtualRegisterSize = addressingMode;
			DataAreaType = dataAreaType;
			OnlineValues = new List<IOnlineValue>();
		}

		internal SpecificOnlineValueGroup(VirtualRegisterSize addressingMode, DataAreaType dataAreaType, List<IOnlineValue> values)
		{
			VirtualRegisterSize = addressingMode;
			DataAreaType = dataAreaType;
			OnlineValues = values;
		}

		public DataAreaType DataAreaType { get; private set; }
		public VirtualRegisterSize VirtualRegisterSize { get; private set; }
		public List<IOnlineValue> OnlineValues { get; private set; }
	}

}
