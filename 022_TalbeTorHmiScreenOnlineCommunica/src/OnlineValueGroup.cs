/*
 * Groups online values and records the register range they span. The list must be non-empty and
 * its values register-addressed, because each start address and length are read to compute the
 * range.
 */
using System;
using System.Collections.Generic;

namespace TalbeTor.HmiScreen.Online.Communication
{
	public class OnlineValueGroup
	{
		public int MinRegister { get; private set; }
		public int MaxRegister { get; private set; }

		public List<IOnlineValue> ContainingOnlineValues { get; private set; }

		public OnlineValueGroup ( List<IOnlineValue> containingValues )
		{
			if ( containingValues == null )
			{
				throw new ArgumentNullException ( "containingValues" );
			}

			// An empty list is rejected; otherwise min and max would stay at int.MaxValue and
			// int.MinValue.
			if ( containingValues.Count == 0 )
			{
				throw new NotSupportedException ( "containingValues must not be empty" );
			}

			var min = int.MaxValue;
			var max = int.MinValue;

			foreach ( var value in containingValues )
			{
				if ( value.Description.StartAddress < min )
				{
					min = value.Description.StartAddress;
				}
				// The last register covered is the start plus the length minus 1. For example,
				// start 20 with length 4 covers up to 23.
				if ( value.Description.StartAddress + value.Description.Length - 1 > max )
				{
					max = value.Description.StartAddress + value.Description.Length - 1;
				}
			}

			MinRegister = min;
			MaxRegister = max;

			ContainingOnlineValues = containingValues;
		}
	}
}
