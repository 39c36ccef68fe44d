/*
 * Extension helpers for reading and writing PLC values as plain ints or as single objects, so
 * callers don't have to build OnlineValue lists themselves. Each single-value helper wraps its
 * value in a one-element array and calls IOnlineAccess.GetValues or SetValues. The register block
 * helpers create one OnlineValue per block and step the address by the register length.
 * Conversions between ints and extended values work only for the CLR types in the
 * supported-conversion list and give 0 for any other type.
 */
using System;
using System.Collections.Generic;

namespace TalbeTor.HmiScreen.Online.Communication
{
	public static class OnlineExtensions
	{
		/// <summary>
		/// These are the only CLR types that take part in the int round trip. uint, long, float,
		/// double and string are not listed, so they give 0 in both directions.
		/// </summary>
		private static readonly List<Type> m_SupportedInt32Conversions = new List<Type>()
		{ typeof(bool), typeof( sbyte ), typeof( short ), typeof( int ), typeof( byte ), typeof( ushort ) };

		public static OnlineOperationResult GetValue ( this IOnlineAccess onlineAccess, OnlineValueDescription description, out int newValue )
		{
			if ( onlineAccess == null )
			{
				throw new ArgumentNullException ( "onlineAccess" );
			}

			if ( description == null )
			{
				throw new ArgumentNullException ( "description" );
			}

			// Both branches below end in GetInt32FromExtendedValue, because the Value getter of
			// OnlineValue calls that method too.
			var value = new OnlineValue ( description );
			var result = onlineAccess.GetValue ( value );
			if ( result.IsSucceeded )
			{
				if ( value.HasExtendedValue () )
				{
					newValue = value.GetInt32FromExtendedValue ();
				}
				else
				{
					newValue = value.Value;
				}
			}
			else
			{
				// A failed read leaves newValue at 0, so callers must check the returned result to
				// tell a failure from a real 0.
				newValue = 0;
			}
			return result;
		}

		public static bool HasExtendedValue ( this IOnlineValue onlineValue )
		{
			if ( onlineValue == null )
			{
				throw new ArgumentNullException ( "onlineValue" );
			}

			return onlineValue.Description.HasExtendedValue;
		}

		/// <summary>
		/// Returns extendedValue as Int32. If there is no known conversion to Int32, it returns 0.
		/// Use HasExtendedValue to check wether there is an extendedValue.
		/// </summary>
		/// <param name="onlineValue"></param>
		/// <returns></returns>
		public static int GetInt32FromExtendedValue ( this IOnlineValue onlineValue )
		{
			if ( onlineValue == null )
			{
				throw new ArgumentNullException ( "onlineValue" );
			}

			// A value that was never read, with ExtendedValue still null, gives 0 like a real 0.
			if ( onlineValue.ExtendedValue == null )
			{
				return 0;
			}

			var type = onlineValue.ExtendedValue.GetType ();
			// The match is on the exact runtime type, so a boxed uint 5 or a float 1.0 gives 0.
			if ( !m_SupportedInt32Conversions.Contains ( type ) )
			{
				return 0;
			}

			if ( type == typeof ( bool ) )
			{
				return ( ( bool )onlineValue.ExtendedValue ) == true ? 1 : 0;
			}
			// Each listed type fits in an int, so this widening conversion can't overflow.
			return ( int )Convert.ChangeType ( onlineValue.ExtendedValue, typeof ( int ) );
		}

		/// <summary>
		/// Conevrts intValue into an extendedValue. For plc datatypes which are not numeric, it returns 0.
		/// </summary>
		/// <param name="plcDataType"></param>
		/// <param name="intValue"></param>
		/// <returns></returns>
		public static object GetExtendedValueFromInt32 ( string plcDataType, int intValue )
		{
			if ( plcDataType == null )
			{
				throw new ArgumentNullException ( "plcDataType" );
			}

			// An unknown type name makes PlcDataTypeUtilities.GetType throw NotSupportedException,
			// so such a name fails before the fallback to 0 is reached.
			var type = PlcDataTypeUtilities.GetType ( plcDataType );

			if ( !m_SupportedInt32Conversions.Contains ( type ) )
			{
				return 0;
			}

			if ( type == typeof ( bool ) )
			{
				// Only exactly 1 gives true; 2 or -1 give false.
				if ( intValue == 1 )
				{
					return ( bool )true;
				}
				else
				{
					return ( bool )false;
				}
			}
			// A narrowing conversion throws OverflowException when the value is out of range, for
			// example 300 with "BYTE" or -1 with "WORD".
			return Convert.ChangeType ( intValue, type );
		}

		public static OnlineOperationResult GetValue ( this IOnlineAccess onlineAccess, IOnlineValue value )
		{
			return onlineAccess.GetValues ( new IOnlineValue[] { value } );
		}

		/// <summary>
		/// Reads count blocks laid out one after another. For example, start 100, registerLength 2
		/// and count 3 read the blocks at 100, 102 and 104. The values land in the output array in
		/// request order.
		/// </summary>
		public static OnlineOperationResult GetValues ( this IOnlineAccess onlineAccess, int startAddress, IDictionary<string, string> customParameters, int registerLength, int count, out int[] values )
		{
			var onlineValueList = new List<OnlineValue> ();

			var plcAddress = startAddress;

			for ( var i = 0; i < count; i++ )
			{
				var onlineValue = new OnlineValue ( new OnlineValueDescription ( new AddressId ( plcAddress ), customParameters, null, registerLength ) );
				onlineValueList.Add ( onlineValue );
				plcAddress += registerLength;
			}

			var result = onlineAccess.GetValues ( onlineValueList );

			// The array is created even when the read fails, and in that case all of its entries
			// stay 0.
			values = new int[ count ];

			if ( result.IsSucceeded )
			{
				var i = 0;
				foreach ( var onlineValue in onlineValueList )
				{
					values[ i ] = onlineValue.Value;
					i++;
				}
			}
			return result;
		}

		/// <summary>
		/// The int is converted through the Value setter, using the DataType of the description.
		/// </summary>
		public static OnlineOperationResult SetValue ( this IOnlineAccess onlineAccess, OnlineValueDescription description, int newValue )
		{
			var value = new OnlineValue ( description );
			value.Value = newValue;
			return onlineAccess.SetValue ( value );
		}

		public static OnlineOperationResult SetValue ( this IOnlineAccess onlineAccess, IOnlineValue value )
		{
			return onlineAccess.SetValues ( new IOnlineValue[] { value } );
		}

		/// <summary>
		/// Uses the same address stepping as the block read, with one block written per entry of
		/// values. All blocks go out in a single SetValues call.
		/// </summary>
		public static OnlineOperationResult SetValues ( this IOnlineAccess onlineAccess, int startAddress, IDictionary<string, string> customParameters, int registerLength, int[] values )
		{
			var onlineValueList = new List<OnlineValue> ();

			var plcAddress = startAddress;

			foreach ( var value in values )
			{
				var onlineValue = new OnlineValue ( new OnlineValueDescription ( new AddressId ( plcAddress ), customParameters, null, registerLength ) );
				onlineValue.Value = value;
				onlineValueList.Add ( onlineValue );
				plcAddress += registerLength;
			}

			return onlineAccess.SetValues ( onlineValueList );
		}

		/// <summary>
		/// The object is written unchanged, with no conversion by data type.
		/// </summary>
		public static OnlineOperationResult SetExtendedValue ( this IOnlineAccess onlineAccess, OnlineValueDescription description, object newValue )
		{
			var value = new OnlineValue ( description );
			value.ExtendedValue = newValue;
			return onlineAccess.SetValue ( value );
		}
	}
}
