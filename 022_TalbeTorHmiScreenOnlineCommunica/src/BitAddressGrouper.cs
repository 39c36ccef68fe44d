using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace TalbeTor.HmiScreen.Online.Communication
{
	/// <summary>
	/// Splits "name.bit" items so that all bits of one word share a single access and are read or
	/// written once per word.
	/// </summary>
	public static class BitAddressGrouper
	{
		/// <summary>
		///     Converts an byte array into an object
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		private static object ByteArrayToObject ( byte[] bytes, Type type )
		{
			var ptr = Marshal.AllocHGlobal ( bytes.Length );
			Marshal.Copy ( bytes, 0, ptr, bytes.Length );
			var obj = Marshal.PtrToStructure ( ptr, type );
			Marshal.FreeHGlobal ( ptr );

			return obj;
		}

		/// <summary>
		/// Creates list with original online values. All values with a bit address are replaced
		/// by grouped online values.
		/// These values have to be intialized with <see cref="InitializeGroupedOnlineValues"/>   first.
		/// </summary>
		/// <param name="originalOnlineValues"></param>
		/// <returns></returns>
		public static List<IOnlineValue> GetGroupedOnlineValues ( IEnumerable<IOnlineValue> originalOnlineValues )
		{
			var result = new List<IOnlineValue> ();

			Dictionary<string, GroupedOnlineValue> conbinedValues = null;

			foreach ( var originalOnlineValue in originalOnlineValues )
			{
				// Items without a trailing ".digits" pass through unchanged; bit items are keyed
				// by the text before the last dot.
				GetAddressAndBitAddress ( originalOnlineValue.Description.Name, out string tagName, out int? bit );

				if ( !bit.HasValue )
				{
					result.Add ( originalOnlineValue );
				}
				else
				{
					if ( conbinedValues == null )
					{
						conbinedValues = new Dictionary<string, GroupedOnlineValue> ();
						// The first bit of a word creates the group; later bits with the same tag
						// name are appended to it.
						var onlineValue = new GroupedOnlineValue ( originalOnlineValue, tagName, bit.Value );
						conbinedValues.Add ( tagName, onlineValue );
					}
					else
					{
						if ( !conbinedValues.TryGetValue ( tagName, out GroupedOnlineValue combinedDescription ) )
						{
							combinedDescription = new GroupedOnlineValue ( originalOnlineValue, tagName, bit.Value );
							conbinedValues.Add ( tagName, combinedDescription );
						}
						else
						{
							combinedDescription.AddOriginalOnlineValue ( originalOnlineValue, bit.Value );
						}
					}
				}
			}
			if ( conbinedValues != null )
			{
				// Grouped values are appended after all plain values, so the output order differs
				// from the input order.
				result.AddRange ( conbinedValues.Values );
			}

			return result;
		}

		/// <summary>
		/// All grouped online values must be initialized at start, so their current extended value is known.
		/// If new grouped online values are added later, they must be initilized first.
		/// </summary>
		/// <param name="groupedOnlineValues">Created with <see cref="GetGroupedOnlineValues"/></param>
		/// <param name="onlineAccess"></param>
		/// <returns></returns>
		public static OnlineOperationResult InitializeGroupedOnlineValues ( IOnlineAccess onlineAccess, IEnumerable<IOnlineValue> groupedOnlineValues )
		{
			if ( onlineAccess == null )
			{
				throw new ArgumentNullException ( "onlineAccess" );
			}
			if ( groupedOnlineValues == null )
			{
				throw new ArgumentNullException ( "groupedOnlineValues" );
			}

			foreach ( var onlineValue in groupedOnlineValues )
			{
				if ( onlineValue is GroupedOnlineValue )
				{
					var groupedOnlineValue = ( GroupedOnlineValue )onlineValue;
					// Reads the whole word through a fresh value with no data type, so the group
					// itself is not overwritten by the read.
					var descr = new OnlineValueDescription ( groupedOnlineValue.Description.AddressId, groupedOnlineValue.Description.CustomParameters );
					var newValue = new OnlineValue ( descr );

					var readResult = onlineAccess.GetValues ( new[] { newValue } );

					if ( !readResult.IsSucceeded )
					{
						// Stops at the first failed read; groups after it stay uninitialized.
						return readResult;
					}
					// Now call initialize each grouped online value, so they know the currrent state.
					groupedOnlineValue.InitializeExtendedValue ( newValue.ExtendedValue );
				}
			}
			return OnlineOperationResult.Succeeded;
		}

		/// <summary>
		/// Call when GetValues completed on a list with grouped online values and combined descriptions.
		/// This will apply the bit values to the the original online values from the objects the user created.
		/// </summary>
		/// <param name="onlineValues"></param>
		public static void ApplyBitValues ( IEnumerable<IOnlineValue> onlineValues )
		{
			if ( onlineValues == null )
			{
				throw new ArgumentNullException ( nameof ( onlineValues ) );
			}

			foreach ( var onlineValue in onlineValues )
			{
				var combinedOnlineValue = onlineValue as GroupedOnlineValue;
				if ( combinedOnlineValue != null )
				{
					combinedOnlineValue.ApplyBitValues ();
				}
			}
		}

		/// <summary>
		///     Returns true if dot notationBit Address was contained and cofiurmed int in the tagName.
		/// </summary>
		/// <param name="fullTagName"></param>
		/// <param name="tagName"></param>
		/// <param name="bit"></param>
		private static void GetAddressAndBitAddress ( string fullTagName, out string tagName, out int? bit )
		{
			tagName = fullTagName;
			bit = null;

			if ( string.IsNullOrEmpty ( fullTagName ) )
			{
				return;
			}
			// The name may contain dots, so look for the last dot. After that there must be a int.
			// We search backwards until we find a dot, but only while we find digits.
			var dotIndex = -1;
			var i = fullTagName.Length - 1;

			// Scans backwards over trailing digits only; any other character before a dot means
			// there is no bit suffix. The loop stops at index 1, so a dot at index 0 never counts.
			while ( i > 0 )
			{
				if ( fullTagName[ i ] == '.' )
				{
					dotIndex = i;
					break;
				}
				if ( !char.IsDigit ( fullTagName[ i ] ) )
				{
					break;
				}
				i--;
			}

			// Example: "Motor.State.5" gives tag "Motor.State" and bit 5; "Motor.State" has no bit
			// because "State" is not digits.
			if ( dotIndex > 0 && int.TryParse ( fullTagName.Substring ( dotIndex + 1, fullTagName.Length - dotIndex - 1 ), NumberStyles.Number, CultureInfo.InvariantCulture, out int tryBit ) )
			{
				tagName = fullTagName.Substring ( 0, dotIndex );
				bit = tryBit;
			}
			return;
		}

		internal class OriginalOnlineValueInfo
		{
			public int BitAddress { get; }
			public IOnlineValue OriginalOnlineValue { get; }

			public OriginalOnlineValueInfo ( int bitAddress, IOnlineValue onlineValue )
			{
				BitAddress = bitAddress;
				OriginalOnlineValue = onlineValue;
			}
		}

		/// <summary>
		/// This class is used internally for online operations in case of bit addressing.
		/// Please call GetGroupedOnlineValues to get a list which may contain these objects.
		/// </summary>
		internal class GroupedOnlineValue : IOnlineValue
		{
			private OnlineValueDescription m_OnlineValueDescription;
			private object m_ExtendedValue;
			private List<OriginalOnlineValueInfo> m_OriginalOnlineValues;

			/// <summary>
			/// Adds the original online value to the list of the grouped online value.
			/// </summary>
			/// <param name="originalOnlineValue"></param>
			/// <param name="bitAddress"></param>
			public void AddOriginalOnlineValue ( IOnlineValue originalOnlineValue, int bitAddress )
			{
				m_OriginalOnlineValues.Add ( new OriginalOnlineValueInfo ( bitAddress, originalOnlineValue ) );
			}

			public GroupedOnlineValue ( IOnlineValue originalOnlineValue, string tagName, int bitAddress )
			{
				m_OriginalOnlineValues = new List<OriginalOnlineValueInfo> ();
				m_OriginalOnlineValues.Add ( new OriginalOnlineValueInfo ( bitAddress, originalOnlineValue ) );

				m_OnlineValueDescription = new OnlineValueDescription ( new AddressId ( tagName ), originalOnlineValue.Description.CustomParameters );
			}

			public OnlineValueDescription Description => m_OnlineValueDescription;

			public int Value
			{
				get
				{
					if ( Description.HasExtendedValue )
					{
						return this.GetInt32FromExtendedValue ();
					}
					return 0;
				}
				set
				{
					if ( Description.HasExtendedValue )
					{
						ExtendedValue = OnlineExtensions.GetExtendedValueFromInt32 ( Description.DataType, value );
					}
				}
			}

			public object ExtendedValue
			{
				get => m_ExtendedValue;
				set => m_ExtendedValue = value;
			}

			public OnlineValueQuality Quality { get; set; }

			public void ApplyBitValues ()
			{
				// Only primitive word values are split into bits; a null or non-primitive value
				// leaves the items untouched.
				if ( m_ExtendedValue != null && m_ExtendedValue.GetType ().IsPrimitive )
				{
					var valueAsByteArray = ObjectToByteArray ( m_ExtendedValue );

					if ( valueAsByteArray != null )
					{
						foreach ( var onlineValueInfo in m_OriginalOnlineValues )
						{
							// Bit indices outside the word's byte size are skipped, so that item
							// keeps its previous value.
							if ( OnlineUtilities.GetBit ( valueAsByteArray, onlineValueInfo.BitAddress, out bool bitValue ) )
							{
								onlineValueInfo.OriginalOnlineValue.ExtendedValue = bitValue;
							}
						}
					}
				}
			}

			public void InitializeExtendedValue ( object currentExtendedValue )
			{
				if ( currentExtendedValue != null )
				{
					var asByteArray = ObjectToByteArray ( currentExtendedValue );

					foreach ( var onlineValueInfo in m_OriginalOnlineValues )
					{
						var bitValue = GetBooleanValueFromExtendedValue ( onlineValueInfo.OriginalOnlineValue.ExtendedValue );
						// SetBit returns null for an out-of-range bit; that bit is then skipped
						// and the previous bytes are kept.
						asByteArray = OnlineUtilities.SetBit ( asByteArray, onlineValueInfo.BitAddress, bitValue ) ?? asByteArray;
					}

					var modifiedValue = BitAddressGrouper.ByteArrayToObject ( asByteArray, currentExtendedValue.GetType () );
					ExtendedValue = modifiedValue;
				}
			}

			private bool GetBooleanValueFromExtendedValue ( object extendedValue )
			{
				if ( extendedValue == null )
				{
					return false;
				}
				// Booleans, integers and the string "1" count as set; any other type or value
				// reads as false.
				if ( !extendedValue.GetType ().IsPrimitive && !( extendedValue is string ) )
				{
					return false;
				}
				if ( extendedValue is bool )
				{
					return ( bool )extendedValue;
				}
				if ( extendedValue is string )
				{
					if ( ( string )extendedValue == "1" )
					{
						return true;
					}
					return false;
				}

				try
				{
					return Convert.ToInt32 ( extendedValue ) == 1;
				}
				catch ( Exception )
				{
					return false;
				}
			}

			private static byte[] ObjectToByteArray ( object obj )
			{
				try
				{
					// Marshal size of the boxed primitive, for example 2 bytes for a ushort,
					// giving bit indices 0 to 15.
					var size = Marshal.SizeOf ( obj );
					var arr = new byte[ size ];
					var ptr = Marshal.AllocHGlobal ( size );
					Marshal.StructureToPtr ( obj, ptr, false );
					Marshal.Copy ( ptr, arr, 0, size );
					Marshal.FreeHGlobal ( ptr );
					return arr;
				}
				catch ( Exception )
				{
					// Types that cannot be marshalled yield null; ApplyBitValues then skips the
					// group.
					return null;
				}
			}
		}
	}
}
