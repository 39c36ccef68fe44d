#region Using Directives

using System;

#endregion

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
  /// <summary>
  /// Diagnosis property data.
  /// </summary>
  public class DiagnosisPropertyData : IDiagnosisProperty
  {
    #region Interface IDiagnosisProperty

    /// <summary>
    /// Gets the time then value has been modified.
    /// </summary>
    public DateTime ModifiedOn { get; set; }

    /// <summary>
    /// Gets the value.
    /// </summary>
    public object Value { get; set; }

    /// <summary>
    /// Gets the property id.
    /// </summary>
    public int PropertyId { get; set; }

    #endregion Interface IDiagnosisProperty
  }
}
