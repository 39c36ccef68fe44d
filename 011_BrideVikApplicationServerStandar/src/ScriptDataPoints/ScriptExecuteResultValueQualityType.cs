/*
 * Rates a script result value; Good is zero, hence the enum default.
 */
using System.Diagnostics.CodeAnalysis;

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints {

  public enum ScriptExecuteResultValueQualityType {
    Good,
    Undefined,
    ConversionError
  } // enum
}
