using System.Collections.Generic;

namespace TalbeTor.HmiScreen.Online.Communication
{
  /// <summary>
  /// Desciption with meta data
  /// </summary>
  public interface IOnlineAccessDescription
  {
    /// <summary>
    /// List of default parameters needed for the driver for minimal run condition
    /// </summary>
    IDictionary<string, string> DefaultParameters { get; }

    /// <summary>
    /// Is the addressing symbolic/string (or false, meaning numeric register addressing)
    /// </summary>
    bool IsSymbolicAddressing { get; }

    /// <summary>
    /// List of supported datatypes, empty list means all datatypes are supported
    /// </summary>
    IEnumerable<string> SupportedDataTypes { get; }
  } // IOnlineAccessDescription
}   // namespace TalbeTor.HmiScreen.Online.Communication
