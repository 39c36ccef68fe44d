/*
 * Holds the interface version string that EndPointAdapterUtilities parses into a Version.
 */
namespace BrideVik.EndPointAccessAdapter.Interfaces {
	public class Constants {
		public const string InterfaceVersion = "1.8.0.0";
	}
}
