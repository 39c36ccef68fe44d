/*
 * Holds the default parameters, the symbolic-addressing flag and the supported data type names of
 * an online access; all three are set once in the constructor and only read afterwards.
 */
using System.Collections.Generic;

namespace TalbeTor.HmiScreen.Online.Communication
{
	public class OnlineAccessDescription : IOnlineAccessDescription
	{
		public IDictionary<string, string> DefaultParameters { get; private set; }
		public bool IsSymbolicAddressing { get; private set; }
		public IEnumerable<string> SupportedDataTypes { get; private set; }

		/// <summary>
		/// The arguments are stored as given, with no null check and no copy of the dictionary or
		/// the sequence.
		/// </summary>
		public OnlineAccessDescription ( IDictionary<string, string> defaultParameters, bool isSymbolicAddressing, IEnumerable<string> supportedDataTypes )
		{
			DefaultParameters = defaultParameters;
			IsSymbolicAddressing = isSymbolicAddressing;
			SupportedDataTypes = supportedDataTypes;
		}
	}
}
