/*
 * Holds one lazily created Jint JavaScript engine, preloaded with the global script functions
 * given to the constructor. The engine is built on the first read of Engine,
 * GlobalFunctionsErrorText or GetGlobalScriptFunctionErrorsOrNull. A lock ensures that concurrent
 * first callers share one engine. Each global script runs in enumeration order, and failures are
 * collected as messages rather than thrown, so one broken function does not stop the rest. The
 * context also owns a UniqueIdentifierProvider whose counter is shared by every user of this
 * context.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Jint;
using BrideVik.ApplicationServer.Interfaces;
#nullable enable

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints
{
    public sealed class ScriptContext : IDisposable
    {
        #region Private Fields

        private readonly IEnumerable<GlobalScriptFunctionData>? m_GlobalScriptFunctions;

        private Engine? m_Engine = null;

        private string? m_GlobalFunctionsErrorText;

        #endregion Private Fields

        #region Construction

        public ScriptContext(IEnumerable<GlobalScriptFunctionData>? globalScriptsData)
        {
            UniqueIdentifierProvider = new UniqueIdentifierProvider();
            // A null collection becomes an empty list, so engine creation never enumerates null.
            m_GlobalScriptFunctions = globalScriptsData ?? new List<GlobalScriptFunctionData>();
        }

        #endregion Construction

        #region Public Properties

        public string? GlobalFunctionsErrorText
        {
            get
            {
                // Creating the engine first guarantees the error text has been set before it is
                // returned. It is an empty string when every global function registered without
                // error.
                EnsureEngineCreated();
                return m_GlobalFunctionsErrorText;
            }
        }

        public Engine Engine
        {
            get
            {
                EnsureEngineCreated();
                return m_Engine!;
            }
        }

        public UniqueIdentifierProvider UniqueIdentifierProvider { get; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Disposes the engine only if it was created; it never creates one.
        /// </summary>
        public void Dispose()
        {
            m_Engine?.Dispose();
        }

        public string? GetGlobalScriptFunctionErrorsOrNull()
        {
            EnsureEngineCreated();

            // An empty joined text means no errors, which this method reports as null.
            if (string.IsNullOrEmpty(m_GlobalFunctionsErrorText))
            {
                return null;
            }

            return m_GlobalFunctionsErrorText;
        }

        #endregion Public Methods

        #region Nonpublic Methods

        private void EnsureEngineCreated()
        {
            lock (this)
            {
                if (null == m_Engine)
                {
                    var options = new Options();

                    // Limits each script run to two seconds. A global script that runs longer
                    // throws inside the loop below and is recorded like any other error.
                    options.TimeoutInterval(TimeSpan.FromSeconds(2.0));

                    options.Culture = CultureInfo.InvariantCulture;

                    options.Constraints.MaxArraySize = 2000000;
                    options.Constraints.MaxRecursionDepth = 500;
                    options.Constraints.MaxExecutionStackCount = 500;

                    // All scripts, including the global functions, run in JavaScript strict mode.
                    options.Strict = true;

                    m_Engine = new Engine(options);

                    var globalFunctionErrorMessages = new List<string>();

                    if (m_GlobalScriptFunctions != null)
                    {
                        foreach (var globalFunction in m_GlobalScriptFunctions)
                        {
                            try
                            {
                                // Entries with no code are skipped without an error message.
                                if (!string.IsNullOrEmpty(globalFunction.ScriptCode))
                                {
                                    m_Engine.Execute(globalFunction.ScriptCode!);
                                }
                            }
                            catch (Exception ex)
                            {
                                globalFunctionErrorMessages.Add(@"Error while registering global function '" +
                                                                globalFunction.FunctionName + @"': " + ex.Message);
                            }
                        }

                        // Messages are joined one per line, in the order the functions were run.
                        m_GlobalFunctionsErrorText = string.Join(Environment.NewLine, globalFunctionErrorMessages);
                    }
                }
            }
        }

        #endregion Nonpublic Methods
    }
}
