/*
 * Supplies script functions with diagnosis access, a Jint JavaScript engine and a source of unique
 * identifier strings.
 */
using Jint;
using System.Diagnostics.CodeAnalysis;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints {

  public interface IScriptFunctionContext {
    IDiagnosisAccess DiagnosisAccess { get; }

    Engine JsEngine { get; }

    string GetNextUniqueIdentifier();
  } // interface
}
