/*
 * Serves local data points as an endpoint adapter: only data points whose configuration carries a
 * LocalDataPointInfo are known, and their values are read and written through a
 * LocalDataPointCache wrapping the shared persistence storage. Storage keys join the endpoint name
 * and the data point address with a dot. There is no real link to open, so Connect and Disconnect
 * only flip a flag and raise IsConnectedChanged. When the storage starts disposing, this adapter
 * unsubscribes and marks itself disposed, after which reads and writes return errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.LocalDataPoints
{
    public sealed class ServerLocalDataPointsEndPointAccess : IEndPointAccessAdapter
    {
        private readonly IDiagnosisAccess m_DiagnosisAccess;
        private volatile bool m_IsDisposing;
        private bool m_IsConnected;
        private readonly DisposeLockWrapper m_ReaderWriterLock;
        /// <summary>
        /// Keyed by data point name; the same string is looked up as the address in read and write
        /// requests.
        /// </summary>
        private readonly Dictionary<string, LocalDataPointInfo> m_LocalDataPointInfos;
        private readonly string m_EndPointName;
        private readonly LocalDataPointCache m_LocalDataPointCache;

        public ServerLocalDataPointsEndPointAccess([NotNull]IDiagnosisAccess diagnosisAccess, [NotNull] LocalDataPointPersistenceStorage localDataPointStorage, [NotNull] EndPointAdapterData endPointAdapterData)
        {
            if (localDataPointStorage == null)
                throw new ArgumentNullException(nameof(localDataPointStorage));
            if (endPointAdapterData == null)
                throw new ArgumentNullException(nameof(endPointAdapterData));

            m_DiagnosisAccess = diagnosisAccess ?? throw new ArgumentNullException(nameof(diagnosisAccess));
            m_LocalDataPointCache = new LocalDataPointCache(localDataPointStorage);
            m_EndPointName = endPointAdapterData.Name;
            // Reads run inside a lock scope from this wrapper, which DisposeInternal disposes.
            m_ReaderWriterLock = new DisposeLockWrapper(10000);
            m_LocalDataPointInfos = new Dictionary<string, LocalDataPointInfo>();

            foreach (DataPointData dataPoint in endPointAdapterData.DataPoints)
            {
                // Data points without a LocalDataPointInfo are left out and later report as not
                // found.
                var config = dataPoint.AdditionalInfo as LocalDataPointInfo;
                if (config != null)
                {
                    // Dictionary.Add throws on a duplicate name, so repeated names fail
                    // construction.
                    m_LocalDataPointInfos.Add(dataPoint.Name, config);
                }
            }

            // Subscribing ties this adapter's lifetime to the storage's Disposing event.
            localDataPointStorage.Disposing += M_LocalDataPointStorage_Disposing;
        }

        private void DisposeInternal()
        {
            m_IsDisposing = true;

            m_ReaderWriterLock.Dispose();
        }

        public EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request)
        {
            using (m_ReaderWriterLock.CreateLock())
            {
                if (m_IsDisposing)
                    return new EndPointReadValuesResult { Result = EndPointOperationResultHelper.CreateErrorResult("Object already disposed") };

                var valueList = new List<DataPointValueResult>();
                // Unknown addresses do not fail the whole request; each gets its own
                // DataPointNotFound result, in request order.
                foreach (EndPointDataPoint dataPointDataPoint in request.DataPoints)
                {
                    // GetValue catches its own errors, so a failing data point yields an Error
                    // entry while the others still succeed.
                    valueList.Add(GetValue(dataPointDataPoint.DataPointAddress));
                }
                DataPointValueResult[] results = valueList.ToArray();

                return new EndPointReadValuesResult { Result = EndPointOperationResultHelper.CreateSucceededResult(), Values = results };
            }
        }

        public EndPointOperationResult WriteValues(EndPointWriteValuesRequest request)
        {
            if (m_IsDisposing)
                return EndPointOperationResultHelper.CreateErrorResult("Object already disposed");

            try
            {
                // Values are applied one by one; if one throws, the earlier ones stay set and the
                // error message is returned.
                foreach (NamedDataPointValue namedDataPointValue in request.DataPointValues)
                {
                    // A false return for an unknown address is ignored, so such values are dropped
                    // and the request still succeeds.
                    SetValue(namedDataPointValue.DataPoint.DataPointAddress, namedDataPointValue.Value);
                }
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                return EndPointOperationResultHelper.CreateErrorResult(e.Message);
            }

            return EndPointOperationResultHelper.CreateSucceededResult();
        }

        public void Initialize(string address, IEnumerable<OnlineNamedParameter> parameters)
        {
            // nothing to do
        }

        public bool IsConnected
        {
            get { return m_IsConnected; }
        }

        /// <summary>
        /// Nothing can fail here, so Connect reports success every time.
        /// </summary>
        public EndPointOperationResult Connect()
        {
            m_IsConnected = true;
            OnIsConnectedChanged();

            return new EndPointOperationResult { IsSucceeded = true };
        }

        public EndPointOperationResult Disconnect()
        {
            m_IsConnected = false;
            OnIsConnectedChanged();

            return new EndPointOperationResult { IsSucceeded = true };
        }

        public int TimeoutInMilliseconds
        {
            get { return 10000; }
        }

        public event EventHandler IsConnectedChanged;

        private void OnIsConnectedChanged()
        {
            IsConnectedChanged?.Invoke(this, EventArgs.Empty);
        }

        private DataPointValueResult GetValue(string dataPointDataPointAddress)
        {
            try
            {
                LocalDataPointInfo localDataPointInfo;
                if (!m_LocalDataPointInfos.TryGetValue(dataPointDataPointAddress, out localDataPointInfo))
                {
                    return new DataPointValueResult { AccessState = DataPointAccessState.DataPointNotFound, ErrorMessage = "Unknown datapoint" };
                }

                // Example: endpoint Local and address Counter give the key Local.Counter.
                var statusValue = m_LocalDataPointCache.GetValue(m_EndPointName + "." + dataPointDataPointAddress, localDataPointInfo);
                // Any state other than Succeeded becomes Error, and the value is passed through as
                // returned.
                return new DataPointValueResult { AccessState = statusValue.AccessState == AccessState.Succeeded ? DataPointAccessState.Valid : DataPointAccessState.Error, Value = statusValue.Value };
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                return new DataPointValueResult { AccessState = DataPointAccessState.Error, ErrorMessage = e.Message };
            }
        }

        private bool SetValue(string dataPointDataPointAddress, string newValue)
        {
            try
            {
                LocalDataPointInfo localDataPointInfo;
                if (!m_LocalDataPointInfos.TryGetValue(dataPointDataPointAddress, out localDataPointInfo))
                {
                    return false;
                }

                m_LocalDataPointCache.SetValue(m_EndPointName + "." + dataPointDataPointAddress, localDataPointInfo, newValue);
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                // Rethrown after logging so WriteValues can turn it into an error result.
                throw;
            }

            return true;
        }

        private void M_LocalDataPointStorage_Disposing(object sender, EventArgs e)
        {
            var localDataPointPersistenceStorage = (LocalDataPointPersistenceStorage)sender;
            // Unsubscribing first means a repeated Disposing event from the same storage does not
            // reach this handler again.
            localDataPointPersistenceStorage.Disposing -= M_LocalDataPointStorage_Disposing;

            DisposeInternal();
        }
    }
}
