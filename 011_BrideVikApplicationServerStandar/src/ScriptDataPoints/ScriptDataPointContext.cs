/*
 * Ties together the script state for one set of script data points. It combines a ScriptContext
 * (with its engine and identifier counter), a cache of ScriptDataPoint objects keyed by unique
 * name, and the outside parameter access that reads and writes data point values. Each data point
 * is created with a reference back to this context. The context forwards the direct read and write
 * calls unchanged, so it can be passed on wherever an IScriptDataPointParameterAccess is needed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jint;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;

#nullable enable

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints
{
    public sealed class ScriptDataPointContext : IScriptDataPointContext, IScriptFunctionContext, IScriptDataPointParameterAccess, IDisposable
    {
        #region Private Fields

        private readonly IScriptDataPointParameterAccess m_ScriptDataPointParameterAccess;

        private readonly ScriptContext m_ScriptContext;

        private readonly Dictionary<string, ScriptDataPoint> m_ScriptDataPoints;

        #endregion Private Fields

        #region Construction

        public ScriptDataPointContext([NotNull] IScriptDataPointParameterAccess scriptDataPointParameterAccess, IEnumerable<GlobalScriptFunctionData>? globalScriptsData, IDiagnosisAccess? diagnosisAccess)
        {
            // Only the parameter access is required; the global scripts and the diagnosis access
            // may be null.
            m_ScriptDataPointParameterAccess = scriptDataPointParameterAccess ?? throw new ArgumentNullException(nameof(scriptDataPointParameterAccess));
            m_ScriptContext = new ScriptContext(globalScriptsData);

            DiagnosisAccess = diagnosisAccess;

            m_ScriptDataPoints = new Dictionary<string, ScriptDataPoint>();
        }

        #endregion Construction

        #region Public Properties

        public IDiagnosisAccess? DiagnosisAccess { get; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Disposes only the script engine; the wrapped parameter access and the cached data points
        /// are left alone.
        /// </summary>
        public void Dispose()
        {
            m_ScriptContext.Dispose();
        }

        /// <summary>
        /// Returns the cached data point when the name is already known and ignores the passed info
        /// in that case, so the info from the first request wins. Names are matched with the
        /// dictionary's default case-sensitive comparison. The lock gives concurrent requests for
        /// the same name one shared instance.
        /// </summary>
        public ScriptDataPoint GetScriptDataPoint([NotNull] string uniqueDataPointName, [NotNull] ScriptDataPointInfo scriptDataPointInfo)
        {
            if (null == uniqueDataPointName)
            {
                throw new ArgumentNullException(nameof(uniqueDataPointName));
            }

            if (null == scriptDataPointInfo)
            {
                throw new ArgumentNullException(nameof(scriptDataPointInfo));
            }

            lock (m_ScriptDataPoints)
            {
                if (m_ScriptDataPoints.TryGetValue(uniqueDataPointName, out var existingScriptDataPoint))
                {
                    return existingScriptDataPoint;
                }

                var scriptDataPoint = new ScriptDataPoint(this, scriptDataPointInfo, uniqueDataPointName);

                m_ScriptDataPoints.Add(uniqueDataPointName, scriptDataPoint);

                return scriptDataPoint;
            }
        }

        /// <summary>
        /// Identifiers are numbered per context, so two separate contexts can hand out the same
        /// identifier.
        /// </summary>
        public string GetNextUniqueIdentifier()
        {
            return m_ScriptContext.UniqueIdentifierProvider.GetNextUniqueIdentifier();
        }

        /// <summary>
        /// Reading this creates the engine and runs the global scripts on first use.
        /// </summary>
        public Engine JsEngine => m_ScriptContext.Engine;

        /// <summary>
        /// Results and exceptions come straight from the wrapped parameter access.
        /// </summary>
        public async Task<StatusValue[]> GetDataPointValuesDirectlyAsync(string[] dataPointNames, object? dataPointAccessContext, CancellationToken cancellationToken)
        {
            return await m_ScriptDataPointParameterAccess.GetDataPointValuesDirectlyAsync(dataPointNames, dataPointAccessContext, cancellationToken);
        }

        public async Task<SetValuesResult> SetDataPointValuesDirectlyAsync(string[] dataPointNames, string[] newValues, object? dataPointAccessContext, CancellationToken cancellationToken)
        {
            return await m_ScriptDataPointParameterAccess.SetDataPointValuesDirectlyAsync(dataPointNames, newValues, dataPointAccessContext, cancellationToken);
        }

        #endregion Public Methods
    }
}
