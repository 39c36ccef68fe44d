/*
 * Static helpers for online values: a configuration folder path, conversions between invariant
 * strings and extended values, bit access on byte arrays and on ints, and splitting of a dotted
 * bit suffix from a tag name. It also orders register-addressed values by start address and cuts
 * them into runs of adjacent registers, which become OnlineValueGroup objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace TalbeTor.HmiScreen.Online.Communication
{
	public static class OnlineUtilities
	{
		public static string GetConfigPath ()
		{
			// The config folder is located next to the executing assembly file, not next to the
			// current working directory.
			var dir = Path.GetDirectoryName ( Assembly.GetExecutingAssembly ().Location );
			return Path.Combine ( dir, "config" );
		}

		public static object ConvertInvariantStringToExtendedValue ( OnlineValueDescription onlineValueDescription, string stringValue )
		{
			if ( onlineValueDescription == null )
			{
				throw new ArgumentNullException ( nameof ( onlineValueDescription ) );
			}

			if ( stringValue == null )
			{
				return null;
			}

			var type = PlcDataTypeUtilities.GetType ( onlineValueDescription.DataType );
			// The string is parsed with the invariant culture, so "1.5" works for REAL. Text that
			// can't be parsed makes ChangeType throw instead of returning null.
			return Convert.ChangeType ( stringValue, type, CultureInfo.InvariantCulture );
		}

		/// <summary>
		///     Returns true if dot notationBit Address was contained and cofiurmed int in the tagName.
		/// </summary>
		/// <param name="fullTagName"></param>
		/// <param name="tagName"></param>
		/// <param name="bit"></param>
		public static void GetAddressAndBitAddress ( string fullTagName, out string tagName, out int? bit )
		{
			tagName = fullTagName;
			bit = null;

			if ( string.IsNullOrEmpty ( fullTagName ) )
			{
				return;
			}
			// The name may contain dots, so look for the last dot. After that there must be a int.
			var dotIndex = fullTagName.LastIndexOf ( '.' );

			if ( dotIndex > 0 && int.TryParse ( fullTagName.Substring ( dotIndex + 1, fullTagName.Length - dotIndex - 1 ), NumberStyles.Number, CultureInfo.InvariantCulture, out int tryBit ) )
			{
				tagName = fullTagName.Substring ( 0, dotIndex );
				bit = tryBit;
			}
			return;
		}

		/// <summary>
		///     Accesses a single bit of a byte array.
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="bit"></param>
		/// <param name="result"></param>
		/// <returns>True if bit exists in array.</returns>
		public static bool GetBit ( byte[] bytes, int bit, out bool result )
		{
			result = false;

			// BitArray numbers bits from the least significant bit of bytes[0] upward, so bit 9 is
			// bit 1 of bytes[1].
			var bitArray = new BitArray ( bytes );

			if ( bit >= bitArray.Length )
			{
				return false;
			}

			if ( bit < 0 )
			{
				return false;
			}

			result = bitArray[ bit ];

			return true;
		}

		/// <summary>
		/// Returns a new array of the same length and leaves the input unchanged. An out-of-range
		/// bit returns null rather than throwing.
		/// </summary>
		public static byte[] SetBit ( byte[] bytes, int bit, bool newValue )
		{
			var bitArray = new BitArray ( bytes );

			if ( bit >= bitArray.Length )
			{
				return null;
			}

			if ( bit < 0 )
			{
				return null;
			}

			bitArray[ bit ] = newValue;

			var result = new byte[ bytes.Length ];
			bitArray.CopyTo ( result, 0 );

			return result;
		}

		public static string ConvertExtendedValueToInvariantString ( OnlineValueDescription onlineValueDescription, object extendedValue )
		{
			if ( onlineValueDescription == null )
			{
				throw new ArgumentNullException ( nameof ( onlineValueDescription ) );
			}

			if ( extendedValue == null )
			{
				return null;
			}

			return ( string )Convert.ChangeType ( extendedValue, typeof ( string ), CultureInfo.InvariantCulture );
		}

		#region bitvalue extension methods

		/// <summary>
		/// C# uses only the low five bits of a uint shift count, so bit 32 acts like bit 0.
		/// SetBit(0, 31) gives int.MinValue because of the bit reinterpretation below.
		/// </summary>
		public static int SetBit ( int value, int bit )
		{
			return GetInt32FromBits ( ( GetUIntFromBits ( value ) | ( 1u << bit ) ) );
		}

		public static int ClearBit ( int value, int bit )
		{
			return GetInt32FromBits ( ( GetUIntFromBits ( value ) & ~( 1u << bit ) ) );
		}

		/// <summary>
		/// Gives 1 or 0. For example, GetBit(6, 1) masks 2, shifts it down and returns 1.
		/// </summary>
		public static int GetBit ( int value, int bit )
		{
			return GetInt32FromBits ( ( ( 1u << bit ) & GetUIntFromBits ( value ) ) >> bit );
		}

		#endregion bitvalue extension methods

		/// <summary>
		/// Symbolic values are skipped, and -1 marks that no register has been seen yet. Equal
		/// start addresses count as ordered.
		/// </summary>
		public static bool AreValuesOrdered ( IEnumerable<IOnlineValue> values )
		{
			var lastAddress = -1;

			foreach ( var value in values )
			{
				if ( value.Description.AddressId.IsSymbolicAddressing )
				{
					continue;
				}
				if ( lastAddress == -1 )
				{
					lastAddress = value.Description.StartAddress;
					continue;
				}
				var address = value.Description.StartAddress;

				if ( lastAddress > address )
				{
					return false;
				}

				lastAddress = address;
			}
			return true;
		}

		public static IEnumerable<IOnlineValue> GetOrderedOnlineValues ( IEnumerable<IOnlineValue> values )
		{
			if ( values == null )
			{
				throw new ArgumentNullException ( "values" );
			}

			// An ordered input is returned as the same instance. Otherwise a sorted copy is made,
			// and List.Sort doesn't keep the order of values with equal addresses.
			if ( AreValuesOrdered ( values ) )
			{
				return values;
			}

			var valuesList = values.ToList ();
			valuesList.Sort ( ( x, y ) => CompareOnlineValuesByStartAddress ( x, y ) );
			return valuesList;
		}

		/// <summary>
		/// Expects register-addressed values sorted by start address, because each value's
		/// StartAddress is read. For example, register 10 with length 2, register 12 and register
		/// 15 give the groups [10, 12] and [15]. Every bit value closes the current run and gets a
		/// group of its own.
		/// </summary>
		public static IEnumerable<Communication.OnlineValueGroup> GetAdjacentBlocks ( IEnumerable<IOnlineValue> values )
		{
			var result = new List<List<IOnlineValue>> ();

			var lastAddress = -1;

			List<IOnlineValue> currentGroup = null;

			foreach ( var value in values )
			{
				if ( value.Description.IsBit )
				{
					if ( currentGroup != null )
					{
						result.Add ( currentGroup );
					}

					currentGroup = new List<IOnlineValue> ();
					currentGroup.Add ( value );
					result.Add ( currentGroup );

					currentGroup = null;
					lastAddress = -1;
					continue;
				}

				if ( lastAddress < 0 )
				{
					// lastAddress holds the last register covered by the run, so the next value
					// joins the run only if it starts exactly one register later.
					lastAddress = value.Description.StartAddress + value.Description.Length - 1;
					currentGroup = new List<IOnlineValue> ();
					currentGroup.Add ( value );
					continue;
				}

				var address = value.Description.StartAddress;

				if ( lastAddress + 1 != address )
				{
					result.Add ( currentGroup );
					currentGroup = new List<IOnlineValue> ();
					currentGroup.Add ( value );
				}
				else
				{
					currentGroup.Add ( value );
				}

				lastAddress = address + value.Description.Length - 1;
			}

			if ( currentGroup != null )
			{
				result.Add ( currentGroup );
			}

			// Select is evaluated lazily, so the OnlineValueGroup objects are built anew each time
			// the result is enumerated.
			return result.Select ( a => new OnlineValueGroup ( a ) );
		}

		private static int CompareOnlineValuesByStartAddress ( IOnlineValue x, IOnlineValue y )
		{
			// Sorts in ascending order of start address.
			return x.Description.StartAddress - y.Description.StartAddress;
		}

		private static int GetInt32FromBits ( uint value )
		{
			// The bits are reinterpreted without a range check, so 0x80000000u becomes
			// int.MinValue.
			var mybytes = BitConverter.GetBytes ( value );
			return BitConverter.ToInt32 ( mybytes, 0 );
		}

		private static uint GetUIntFromBits ( int value )
		{
			var bytes = BitConverter.GetBytes ( value );
			return BitConverter.ToUInt32 ( bytes, 0 );
		}
	}
}
