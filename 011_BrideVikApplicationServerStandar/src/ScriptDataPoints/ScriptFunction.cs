/*
 * Compiles one configured script into a uniquely named JavaScript wrapper function on a shared
 * engine, and runs it with data point values. The constructor registers the function at once. A
 * registration failure is stored, and every later Execute returns it without running anything.
 * Both registration and execution lock on the shared engine, so calls from different data points
 * are serialized. A read function returns one value. A write function wraps the script so that it
 * assigns out-parameter variables, which come back as an array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Jint;
using Jint.Native;
using Jint.Runtime;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints {
    [DebuggerDisplay("{ToString()}")]
    public sealed class ScriptFunction {
        readonly IScriptFunctionContext m_Context;
        readonly ScriptFunctionInfo m_FunctionInfo;
 
        /// <summary>
        /// Holds the registered function value after a successful registration, or null when
        /// building the code failed.
        /// </summary>
        JsValue m_JsFunction;
        /// <summary>
        /// Null until registration fails, and after that fixed for the life of the instance,
        /// because registration runs only from the constructor.
        /// </summary>
        string  m_RegistrationErrorText;
        public ScriptFunctionType FunctionType { get; }
        public ScriptFunctionDeclaration FunctionDeclaration { get; }
        public string DiagnosisName { get; }
        public IEnumerable<ScriptDataPointParameterInfo> DataPointInParameters => m_FunctionInfo.InParameters;
        public IEnumerable<ScriptDataPointParameterInfo> DataPointOutParameters => m_FunctionInfo.OutParameters;


        public ScriptFunction(IScriptFunctionContext context, ScriptFunctionType functionType, ScriptFunctionInfo functionInfo, [CanBeNull] string diagnosisName = null) {
            m_Context       = context       ?? throw new ArgumentNullException(nameof (context));
            FunctionType    = functionType;
            m_FunctionInfo  = functionInfo  ?? throw new ArgumentNullException(nameof(functionInfo));
            DiagnosisName   = diagnosisName;
            FunctionDeclaration = new ScriptFunctionDeclaration(functionType);
            RegisterFunction(null);
        }

        [CanBeNull]
        public string GetRegistrationErrorsOrNull() {
            return m_RegistrationErrorText;
        }

        /// <summary>
        /// Checks run in this order: registration error, parameter count, parameter access states,
        /// then invocation. The first failure returns an error result with a null value.
        /// </summary>
        public ScriptExecuteResult Execute([NotNull] ScriptParameterValue[] dataPointInParameters, object inputValue = null) {
            if (!string.IsNullOrEmpty(m_RegistrationErrorText))
                return new ScriptExecuteResult(null, m_RegistrationErrorText);

            lock (m_Context.JsEngine) {
                // The values must match the declared in-parameters one to one, because they are
                // passed to the function by position.
                if (dataPointInParameters.Length != DataPointInParameters.Count()) {
                    var errorText = $"Error while executing {FunctionDeclaration.DiplayFunctionName}. Invalid number of in parameters in method.";
                    ScriptDiagnosisHelper.SetError(m_Context.DiagnosisAccess, errorText);
                    return new ScriptExecuteResult(null, errorText);
                }

                if (dataPointInParameters.Any(a => a.AccessState != (int)AccessState.Succeeded)) {
                    var dependingName = string.Join(", ",
                        dataPointInParameters.Where(a => a.AccessState != (int) AccessState.Succeeded)
                                             .Select(a => a.DebuggingName));
                    
                    var errorText = $"Error while executing {FunctionDeclaration.DiplayFunctionName}. The following input parameters could not be read: " + dependingName ;
                    ScriptDiagnosisHelper.SetError(m_Context.DiagnosisAccess, errorText);
                    return new ScriptExecuteResult(null, errorText);
                }

                var functionParameters = dataPointInParameters.Select(a => a.Value).ToList();
                // The input value goes first, matching the wrapper's parameter list, where the
                // input parameter name is also inserted at position 0.
                if (FunctionDeclaration.HasInputValueParameter)
                    functionParameters.Insert(0, inputValue);

                try {
                    var jsValue = m_Context.JsEngine.Invoke(m_JsFunction, functionParameters.ToArray());

                    // A read function's return value becomes a single result. Its quality is set
                    // by BuildResultValue.
                    if (FunctionType == ScriptFunctionType.ReadValue) {
                        return new ScriptExecuteResult(BuildResultValue(jsValue), null);
                    }

                    var resultValues = new List<ScriptExecuteResultValue>();
                    // A write function's wrapper returns an array of out-parameter values. Any
                    // non-array result is treated as error text and is not reported to diagnosis.
                    if (jsValue is JsArray arrayInstance) {
                        foreach (var jsElement in arrayInstance)
                            resultValues.Add(BuildResultValue(jsElement));

                        return new ScriptExecuteResult(resultValues.ToArray());
                    } 
                    var returnedErrorText = jsValue.ToString();
                    return new ScriptExecuteResult(null, returnedErrorText);
                } catch (Exception ex) {
                    var errorText = GetDetailedErrorMessage(ex);
                    ScriptDiagnosisHelper.SetError(m_Context.DiagnosisAccess, $"Error while script execution in {GetDiagnosisName()}: " + errorText);
                    return new ScriptExecuteResult(null, errorText);
                }
            }
        }
    
        /// <summary>
        /// The wrapper declares each out parameter as a local variable, so the script can assign it
        /// through a closure; those variables are then returned as an array. Example with out
        /// parameters a and b: the wrapper calls write(writeValue), then returns [a, b]. A read
        /// wrapper calls an inner read function with the same parameters and returns what the
        /// script returns.
        /// </summary>
        void RegisterFunction(string forcedMethodName) {
            lock (m_Context.JsEngine) {
                string functionCode;
                string uniqueMethodName;
                try {
                    var parameterList = DataPointInParameters.Select(a => a.MappedName).ToList();
                    if (FunctionDeclaration.HasInputValueParameter)
                        parameterList.Insert(0, FunctionDeclaration.InputParameterNameOrNull);
                    var parameters              = string.Join(", ", parameterList);
                    var outParameterNames       = string.Join(", ", DataPointOutParameters.Select(a => a.MappedName));
                    var outParameterCode        = string.Empty;
                    if (!string.IsNullOrEmpty(outParameterNames))
                        outParameterCode = "var " + outParameterNames + ";";
                    const string errorString        = "globalError45902421342346"; //unique string for error
                    outParameterCode                = outParameterCode + "  var " + errorString + ";";

                    // A null or empty forced name takes the context's next unique identifier, so
                    // several functions can share one engine without replacing each other.
                    uniqueMethodName    = string.IsNullOrEmpty(forcedMethodName) ? m_Context.GetNextUniqueIdentifier() : forcedMethodName;
                    const string lineBreak = " ";
                    if (FunctionType == ScriptFunctionType.WriteValue) {
                        var outputParameters = string.Join(", ", DataPointOutParameters.Select(a => a.MappedName));
                        functionCode = 
                            "function " + uniqueMethodName + "(" + parameters + ") { " 
                                                               + lineBreak + outParameterCode + lineBreak
                                                               + " function write(writeValue) {" + Environment.NewLine 
                                                                   + m_FunctionInfo.Script + Environment.NewLine
                                                               + "}" 
                                                               + lineBreak + "write(writeValue);return [" + outputParameters +  "];}";
                    } else {
                        functionCode = "function " + uniqueMethodName + "(" + parameters + ") {" 
                            +  lineBreak + " function read(" + parameters + ") {" + Environment.NewLine + m_FunctionInfo.Script + Environment.NewLine + "}" 
                            +  lineBreak + "return read(" + parameters + ");}";
                    }
                } catch (Exception ex) {
                    m_RegistrationErrorText = ex.Message;
                    ScriptDiagnosisHelper.SetError(m_Context.DiagnosisAccess, $"Error while registering script in {GetDiagnosisName()}: " + m_RegistrationErrorText);
                    return;
                }

                try {
                    // Executing the code defines the wrapper as a global function, and GetValue
                    // then fetches it by name for later Invoke calls.
                    m_JsFunction = m_Context.JsEngine.Execute(functionCode).GetValue(uniqueMethodName);
                } catch (Exception ex) {
                    m_RegistrationErrorText = GetDetailedErrorMessage(ex);
                    ScriptDiagnosisHelper.SetError(m_Context.DiagnosisAccess, $"Error while registering script in {GetDiagnosisName()}: " + m_RegistrationErrorText);
                }
            }
        }
        


        public override string ToString() {
            return $"{nameof (ScriptFunctionType)}" + $": {FunctionType}";
        }

        /// <summary>
        /// Undefined, for example from a script without a return statement, is marked separately.
        /// It is not treated as a conversion error.
        /// </summary>
        ScriptExecuteResultValue BuildResultValue(JsValue jsValue) {
            if (jsValue == JsValue.Undefined)
                return new ScriptExecuteResultValue(null, ScriptExecuteResultValueQualityType.Undefined);

            try {
                var obj = jsValue.ToObject();
                return new ScriptExecuteResultValue(obj, ScriptExecuteResultValueQualityType.Good);
            } catch (Exception) {
                return new ScriptExecuteResultValue(null, ScriptExecuteResultValueQualityType.ConversionError);
            }
        }

        /// <summary>
        /// For JavaScript errors, "&lt;anonymous&gt;:" markers are removed, along with the final
        /// line when it starts with "at". Example: "Error: x" followed by "at foo" gives "Error:
        /// x". Other exceptions return their message.
        /// </summary>
        static string GetDetailedErrorMessage(Exception ex) {
            if (ex is JavaScriptException javaScriptException) {
                var ret = javaScriptException.GetJavaScriptErrorString();
                ret     = ret.Replace("<anonymous>:", "");
                try {
                    var lines = ret.Split(new []{"\r\n", "\r", "\n"}, StringSplitOptions.None);
                    if (lines.LastOrDefault()?.Trim().StartsWith("at") ?? false) {
                        var li = lines.ToList();
                        li.RemoveAt(lines.Length - 1);
                        ret = string.Join(Environment.NewLine, li);
                    }
                } catch (Exception) {
                }
                return ret;
            }
            return ex.Message;
        }

        /// <summary>
        /// Example: a null DiagnosisName gives "Unknown (" followed by the display function name
        /// and ")".
        /// </summary>
        string GetDiagnosisName() {
            return (DiagnosisName ?? "Unknown") + " (" + FunctionDeclaration.DiplayFunctionName + ")";
        }
    }
}
