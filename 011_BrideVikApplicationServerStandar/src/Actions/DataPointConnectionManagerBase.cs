/*
 * Base class for components that copy source data point values to destination data points. The
 * constructor keeps only connections that pass DataPointConnection.IsConfigured. A derived class
 * passes each batch of freshly read source values to SetNewSourceValues, which drops failed reads
 * and unchanged values and hands everything left to the derived WriteValues in a single call. Read
 * failures and exceptions end up in the trace and the diagnosis system and are not rethrown.
 * Dispose(bool) is an empty hook for derived classes.
 */
using System;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.Actions
{
    public abstract class DataPointConnectionManagerBase : IDisposable
    {
        protected IDiagnosisAccess DiagnosisAccess { get; }

        protected List<DataPointConnection> DataPointConnections { get; }

        // ----------------------------------- CONSTRUCTOR


        protected DataPointConnectionManagerBase([NotNull] IEnumerable<DataPointConnectionData> dataPointConnectionDatas, IDiagnosisAccess diagnosisAccess)
        {
            // A null sequence throws, but a null diagnosis access is accepted; errors are then
            // only traced, because SetError returns at once on null.
            if (dataPointConnectionDatas == null) throw new ArgumentNullException("dataPointConnectionDatas");
            DataPointConnections = new List<DataPointConnection>();
            DiagnosisAccess      = diagnosisAccess;
            foreach (DataPointConnectionData connectionData in dataPointConnectionDatas)
            {
                // Pairings that are incomplete or point a data point at itself are dropped without
                // any report.
                if (DataPointConnection.IsConfigured(connectionData))
                {
                    DataPointConnections.Add(new DataPointConnection(connectionData));
                }
            }
        }

        // ----------------------------------- CONSTRUCTOR

        // ----------------------------------- IDisposable

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        // ----------------------------------- IDisposable

        // ----------------------------------- protected

        protected void SetNewSourceValues(DataPointConnectionSourceValueData[] newSourceValues)
        {
            try
            {
                // destinationDataPoints and values are filled in step, so index i in one always
                // belongs to index i in the other.
                List<string> destinationDataPoints = new List<string>();
                List<string> values = new List<string>();
                List<string> accessFailedDataPoints = new List<string>();

                // A null array counts as empty, and the loop then reports and writes nothing.
                for (int i = 0; i < (newSourceValues?.Length ?? 0); i++)
                {
                    DataPointConnectionSourceValueData value = newSourceValues[i];

                    // For a failed read IsWriteRequired is not called, so the connection keeps its
                    // remembered value. Reads denied for lack of operator rights are skipped
                    // without a report; every other failure is collected by source name.
                    if (value.NewValue.AccessState != AccessState.Succeeded)
                    {
                        if (value.NewValue.AccessState != AccessState.OperatorHasNoRights)
                        {
                            accessFailedDataPoints.Add(value.Connection.SourceDataPointName);
                        }
                        continue;
                    }

                    StatusValue newSourceValue = value.NewValue;
                    DataPointConnection dataPointConnection = value.Connection;

                    // IsWriteRequired stores the new value here, before WriteValues runs, so a
                    // value whose write throws is not offered again until the source value
                    // changes.
                    if (dataPointConnection.IsWriteRequired(newSourceValue) == false)
                    {
                        continue;
                    }
                    
                    destinationDataPoints.Add(dataPointConnection.DestinationDataPointName);
                    values.Add(newSourceValue.Value);
                }

                // All read failures of a batch go into one message; sources "A" and "B" failing
                // give "Error while reading the following datapoints: A, B".
                if (accessFailedDataPoints.Count > 0)
                {
                    DataPointConnectionDiagnosisHelper.SetError(DiagnosisAccess, "Error while reading the following datapoints: " + string.Join(", ", accessFailedDataPoints));
                }

                // The inner try gives write exceptions their own text, and the read failure report
                // above has already been made by the time a write can fail.
                try
                {
                    // WriteValues is called only when at least one value changed.
                    if (values.Count > 0)
                    {
                        WriteValues(destinationDataPoints.ToArray(), values.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                    DataPointConnectionDiagnosisHelper.SetError(DiagnosisAccess, "General error while writing: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Catches everything else, for example the NullReferenceException from a null
                // element in the array.
                AppTracer.WriteLine(ex);
                DataPointConnectionDiagnosisHelper.SetError(DiagnosisAccess, "General error: " + ex.Message);
            }
        }

        /// <summary>
        /// Receives two arrays of equal length, at least one element long, where dataPointNames[i]
        /// is the destination for values[i].
        /// </summary>
        protected abstract void WriteValues(string[] dataPointNames, string[] values);

        // ----------------------------------- protected

    }
}
