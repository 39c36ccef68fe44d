using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace BrideVik.ApplicationServer.Standard.SystemEndPointAdapters {

  /// <summary>
  /// A system endpoint publishing its own data points under Name.
  /// </summary>
  public interface ISystemEndPointAccess {
    string Name { get; }

    /// <summary>
    /// Eine Liste aller Datapunkte, die vom Endpunkt unterstützt werden.
    /// </summary>
    IEnumerable<SystemDataPointData> SupportedDataPoints { get; }

  } // interface
}
