/*
 * Selects reading or writing for a script function; ReadValue, being zero, is the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints {

  public enum ScriptFunctionType {
    ReadValue,
    WriteValue,
  } // enum
}
