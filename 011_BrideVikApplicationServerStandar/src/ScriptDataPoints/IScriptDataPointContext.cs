namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints {

  /// <summary>
  /// What a script data point needs: the script engine services and direct data point access.
  /// </summary>
  public interface IScriptDataPointContext : IScriptFunctionContext, IScriptDataPointParameterAccess {
  } // interface
}
