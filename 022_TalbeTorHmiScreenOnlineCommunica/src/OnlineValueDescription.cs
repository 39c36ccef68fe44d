/*
 * Describes what to read or write: an AddressId, driver-specific custom parameters, an optional
 * PLC data type name and a length in registers. Bit, StartAddress and Name forward to AddressId
 * and throw NotSupportedException when the address is in the other mode or has no bit.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace TalbeTor.HmiScreen.Online.Communication
{
	[DebuggerDisplay ( "{OnlineValueDescription: {Name}" )]
	public class OnlineValueDescription
	{
		public AddressId AddressId { get; private set; }
		public virtual IDictionary<string, string> CustomParameters { get; private set; }

		public virtual int Bit => AddressId.Bit;
		public virtual int StartAddress => AddressId.Register;
		public virtual string Name => AddressId.Name;
		public int Length { get; private set; }
		public string DataType { get; private set; }

		/// <summary>
		/// Returns true when this instance represents a bit address.
		/// </summary>
		public virtual bool IsBit => AddressId.IsBit;

		/// <summary>
		/// A value has an extended value only when a data type name is given; a description without
		/// a data type uses the plain int path.
		/// </summary>
		public bool HasExtendedValue => !string.IsNullOrEmpty ( DataType );

		/// <summary>
		/// The length defaults to 1 register. OnlineValueGroup and GetAdjacentBlocks use it to find
		/// the last register covered.
		/// </summary>
		public OnlineValueDescription ( AddressId addressId, IDictionary<string, string> customParameters, string dataType = null, int length = 1 )
		{
			AddressId = addressId;
			DataType = dataType;
			Length = length;
			CustomParameters = customParameters;
		}

		public override string ToString ()
		{
			if ( !string.IsNullOrEmpty ( AddressId.Name ) )
			{
				return "OnlineValueDescription: " + Name;
			}
			else
			{
				// Register-addressed descriptions print as "register" or as "register.bit", for
				// example "40.3".
				var result = AddressId.Register.ToString ( CultureInfo.InvariantCulture );
				if ( AddressId.IsBit )
				{
					result += "." + AddressId.Bit.ToString ( CultureInfo.InvariantCulture );
				}

				return "OnlineValueDescription: " + result;
			}
		}
	}
}
