/*
 * Plain IOnlineValue that holds a description, an extended value object and a quality. Value is an
 * int view over ExtendedValue, converted through OnlineExtensions with the DataType of the
 * description.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace TalbeTor.HmiScreen.Online.Communication
{
	[DebuggerDisplay ( "OnlineValue: {DebuggingText}" )]
	public class OnlineValue : IOnlineValue
	{
		public string DebuggingText => ToString ();

		/// <summary>
		/// Returns the description.
		/// </summary>
		public OnlineValueDescription Description { get; private set; }

		public int Value
		{
			get { return this.GetInt32FromExtendedValue (); }
			// The conversion follows Description.DataType, so an int written here is stored as
			// that PLC type's CLR value, for example a short for "INT".
			set { ExtendedValue = OnlineExtensions.GetExtendedValueFromInt32 ( Description.DataType, value ); }
		}

		public object ExtendedValue { get; set; }

		public OnlineValue ( OnlineValueDescription description )
		{
			Description = description;
		}

		public OnlineValueQuality Quality { get; set; }

		public override string ToString ()
		{
			string valueString;
			if ( ExtendedValue != null )
			{
				if ( ExtendedValue.GetType ().IsArray )
				{
					// Arrays show only their element type name, not their contents.
					valueString = "ARRAY:  (" + ExtendedValue.GetType ().GetElementType ().Name + ")";
				}
				else
				{
					valueString = Convert.ToString ( ExtendedValue, CultureInfo.InvariantCulture ) + " (" + ExtendedValue.GetType ().Name + ")";
				}
			}
			else
			{
				// ExtendedValue is null in this branch, so the text is "null".
				valueString = ExtendedValue?.ToString () ?? "null";
			}

			return Description.ToString () + ": " + valueString;
		}
	}
}
