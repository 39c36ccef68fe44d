/*
 * Exposes the interface version as a Version, parsed anew from Constants on each access.
 */
using System;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	public static class EndPointAdapterUtilities {
		public static Version EndPointAdapterInterfaceVersion => new Version(Constants.InterfaceVersion);
	}
}
