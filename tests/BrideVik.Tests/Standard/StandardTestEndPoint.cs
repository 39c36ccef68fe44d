/*
 * Assembles a SimpleValueDataPointCache over local data points so that tests can read and write
 * them. An internal adapter is created, and a managed end point returns that adapter to its base
 * class. One DataPointInfo is built per data point, and the cache is placed over the end point,
 * the infos and the global scripts. Static helpers build Local end point data from name/value
 * pairs, poll a condition with a time-out, and create a unique temporary directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.LocalDataPoints;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.Tests.Standard
{
    /// <summary>
    /// The end point as 004's ManagedEndPointAccess builds it for an adapter that is already
    /// created (the internal local data points adapter): names identify data points, one global context.
    /// </summary>
    internal sealed class StandardTestEndPoint : ManagedEndPointAccessBase
    {
        /// <summary>
        /// The adapter created beforehand in CreateCache, returned unchanged whenever the base
        /// class asks for one.
        /// </summary>
        private readonly IEndPointAccessAdapter m_Adapter;

        /// <summary>
        /// The end point's data storage lives under the given session directory and is keyed by the
        /// end point's name.
        /// </summary>
        public StandardTestEndPoint(EndPointAdapterData data, string sessionDirectory, IDiagnosisAccess diagnosisAccess, IEndPointAccessAdapter adapter)
            : base(data, new EndPointDataStorage(sessionDirectory, data.Name, 0), diagnosisAccess)
        {
            m_Adapter = adapter;
        }

        public override DataPointIdentificationType DataPointIdentificationType => DataPointIdentificationType.Name;

        public override DataPointContextType DataPointContextType => DataPointContextType.Global;

        /// <summary>
        /// The base class calls this to get its adapter; returning the stored instance means no
        /// second adapter is created.
        /// </summary>
        protected override IEndPointAccessAdapter CreateAndInitializEndPointAccessAdapter() => m_Adapter;

        /// <summary>As EndPointAccessService: internal adapter, managed end point, data point infos, cache.</summary>
        public static SimpleValueDataPointCache CreateCache(string directory, EndPointAdapterData data, LocalDataPointPersistenceStorage storage,
            GlobalScriptFunctionData[] globalScripts, IDiagnosisAccess diagnosis, out StandardTestEndPoint endPoint)
        {
            // The adapter is built on the storage the caller owns, so the caller disposes it after
            // the cache.
            var adapter = CreateAndInitializeInternalAdapterOrNull(data, diagnosis, storage);
            endPoint = new StandardTestEndPoint(data, Path.Combine(directory, "Sessions"), diagnosis, adapter);
            // Infos are keyed by unique data point name, so a duplicate name makes Add throw.
            var infos = new Dictionary<string, DataPointInfo>();
            foreach (var dataPoint in data.DataPoints)
            {
                var info = new DataPointInfo(data, dataPoint, endPoint, false);
                infos.Add(info.UniqueDataPointName, info);
            }
            // The cache knows only this one end point and these infos, plus the global script
            // functions used by script points.
            return new SimpleValueDataPointCache(new[] { endPoint }, infos, globalScripts, diagnosis);
        }

        /// <summary>Local data points "Local.&lt;name&gt;", not retentive, with their initial values.</summary>
        public static EndPointAdapterData CreateLocalData(params string[] namesAndInitValues)
        {
            var dataPoints = new List<DataPointData>();
            // Arguments are taken two at a time, so they must come in name/value pairs; an odd
            // count makes the i + 1 index throw IndexOutOfRangeException.
            for (int i = 0; i < namesAndInitValues.Length; i += 2)
            {
                // Each point is ReadWrite, not retentive, and starts from the given text as its
                // initial value.
                var info = new LocalDataPointInfo { InitValue = namesAndInitValues[i + 1], PersistenceType = LocalDataPointPersistenceType.NotRetentive };
                dataPoints.Add(new DataPointData { Name = namesAndInitValues[i], Type = DataPointDataType.ReadWrite, AdditionalInfo = info });
            }
            return new EndPointAdapterData { Name = "Local", EndPointType = EndPointType.LocalDataPoints, DataPoints = dataPoints.ToArray() };
        }

        /// <summary>
        /// Polls the condition every 50 ms on the calling thread; once the time-out passes (10
        /// seconds by default), it throws with the optional description appended.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, Func<string> describe = null, int timeoutInMilliseconds = 10000)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.ElapsedMilliseconds > timeoutInMilliseconds)
                    throw new TimeoutException("Condition not met in time. " + describe?.Invoke());
                System.Threading.Thread.Sleep(50);
            }
        }

        public static string NewDirectory()
        {
            // A new GUID without dashes on every call keeps directories apart under
            // BrideVikTests/Standard in the temp folder; nothing here deletes them.
            string directory = Path.Combine(Path.GetTempPath(), "BrideVikTests", "Standard", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
