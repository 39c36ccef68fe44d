/*
 * Records read and write durations and states on each user's operator-device diagnosis object. A
 * one-second timer later sets the reported current read state back to None. The Before methods
 * mark a read as in progress. The After methods store the outcome, clear that flag, update the
 * last and max durations and timestamps, and queue the object in one of two pending sets: simple
 * reads and writes, or data-table reads. Each tick walks both sets and resets objects whose flag
 * has been false for over four seconds, removing them from the set. Every property update runs
 * under a lock on the diagnosis object itself, which the tick also takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    /// <summary>
    /// Updates the diagnosisobject (of the operatordevice of the client with the given username), providing it the object is not busy with updates
    /// </summary>
    internal sealed class OperatorDeviceDiagnosisManager : IDisposable
    {
        private readonly IDiagnosisAccess m_DiagnosisAccess;
        /// <summary>
        /// A thread-pool timer whose first tick comes one second after construction, then every
        /// second.
        /// </summary>
        private readonly Timer m_Timer;

        /// <summary>
        /// Sets keep an object queued by several calls from being tracked more than once. Each set
        /// is also used as its own lock.
        /// </summary>
        private readonly HashSet<IDiagnosisObject> m_ReadSimplePendingObjects;
        private readonly HashSet<IDiagnosisObject> m_ReadDataTablesPendingObjects;


        /// <summary>
        /// Create a new OperatorDeviceDiagnosisObject-manager
        /// </summary>
        public OperatorDeviceDiagnosisManager([NotNull]IDiagnosisAccess diagnosisAccess)
        {
            m_DiagnosisAccess = diagnosisAccess ?? throw new ArgumentNullException(nameof(diagnosisAccess));

            m_ReadSimplePendingObjects = new HashSet<IDiagnosisObject>();
            m_ReadDataTablesPendingObjects = new HashSet<IDiagnosisObject>();

            // The timer starts at construction, so ticks may run before any diagnosis data is
            // recorded. An empty set just returns.
            m_Timer = new Timer(Tick, null, 1000, 1000);
        }

        /// <summary>
        /// Close the internal timer
        /// </summary>
        public void Dispose()
        {
            // Stops further ticks. A tick callback that is already running may still finish after
            // this returns.
            m_Timer.Dispose();
        }


        #region ReadData

        /// <summary>
        /// Prepare the diagnosis-object for a new readdata
        /// </summary>
        public void SetBeforeReadDiagnosisData(string userName)
        {
            var diagnosisObject = m_DiagnosisAccess.GetRootObject(DiagnosisObjectType.OperatorDevice, userName);

            // Locking the diagnosis object serializes this update with other calls for the same
            // object and with the tick.
            lock (diagnosisObject)
            {
                var modifiedOn = DateTime.Now;

                diagnosisObject.SetPropertyValue((int)OperatorDeviceAppManagerRequestPropertyIdType.IsWithinReading, modifiedOn, true);
            }
        }

        /// <summary>
        /// Set the diagnosis-object with extra information about the readdata that was just executed
        /// </summary>
        public void SetAfterReadDiagnosisData(string userName, bool hasReadErrors, long timeInMilliseconds)
        {
            var diagnosisObject = m_DiagnosisAccess.GetRootObject(DiagnosisObjectType.OperatorDevice, userName);

            lock (diagnosisObject)
            {
                // One timestamp serves as both the modification time and the stored value of the
                // "on" properties, so they match exactly.
                var modifiedOn = DateTime.Now;

                diagnosisObject.SetPropertyValue((int)OperatorDeviceAppManagerRequestPropertyIdType.CurrentReadState, modifiedOn, hasReadErrors ? DiagnosisReadState.ReadingWithErrors : DiagnosisReadState.ReadingWithSuccess);
                // Setting the flag to false stamps its ModifiedOn, which starts the four-second
                // window the tick measures before resetting the state.
                diagnosisObject.SetPropertyValue((int)OperatorDeviceAppManagerRequestPropertyIdType.IsWithinReading, modifiedOn, false);
                diagnosisObject.SetLastAndMaxTimeProperties(OperatorDeviceAppManagerRequestPropertyIdType.LastReadTime, OperatorDeviceAppManagerRequestPropertyIdType.MaxReadTime, modifiedOn, timeInMilliseconds);
                diagnosisObject.SetPropertyValue((int)OperatorDeviceAppManagerRequestPropertyIdType.LastDataPointsReadOn, modifiedOn, modifiedOn);

                if (hasReadErrors)
                {
                    diagnosisObject.SetPropertyValue((int)OperatorDeviceAppManagerRequestPropertyIdType.LastReadErrorOn, modifiedOn, modifiedOn);
                }
            }

            // The object is queued only after its lock is released. The tick nests the set lock
            // outside the object lock, so this call never holds the two in the opposite order.
            lock (m_ReadSimplePendingObjects)
                m_ReadSimplePendingObjects.Add(diagnosisObject);
        }


        /// <summary>
        /// Prepare the diagnosis-object for a new readdata
        /// </summary>
        public void SetBeforeReadDataTablesDiagnosisData(string userName)
        {
            var diagnosisObject = m_DiagnosisAccess.GetRootObject(DiagnosisObjectType.OperatorDevice, userName);

            lock (diagnosisObject)
            {
                var modifiedOn = DateTime.Now;

                // The data-table flag is separate from IsWithinReading, so a data-table read does
                // not hold back the reset of the simple read state.
                diagnosisObject.SetPropertyValue((int)OperatorDeviceAppManagerRequestPropertyIdType.DataTablesIsWithinReading, modifiedOn, true);
            }
        }

        /// <summary>
        /// Set the diagnosis-object with extra information about the readdata that was just executed
        /// </summary>
        public void SetAfterReadDataTablesDiagnosisData(string userName, bool hasReadErrors, long timeInMilliseconds)
        {
            var diagnosisObject = m_DiagnosisAccess.GetRootObject(DiagnosisObjectType.OperatorDevice, userName);

            lock (diagnosisObject)
            {
                var modifiedOn = DateTime.Now;

                diagnosisObject.SetPropertyValue((int)OperatorDeviceAppManagerRequestPropertyIdType.CurrentReadDataTablesState, modifiedOn, hasReadErrors ? DiagnosisReadState.ReadingWithErrors : DiagnosisReadState.ReadingWithSuccess);
                diagnosisObject.SetPropertyValue((int)OperatorDeviceAppManagerRequestPropertyIdType.DataTablesIsWithinReading, modifiedOn, false);
                diagnosisObject.SetLastAndMaxTimeProperties(OperatorDeviceAppManagerRequestPropertyIdType.DataTablesLastReadTime, OperatorDeviceAppManagerRequestPropertyIdType.DataTablesMaxReadTime, modifiedOn, timeInMilliseconds);
                diagnosisObject.SetPropertyValue((int)OperatorDeviceAppManagerRequestPropertyIdType.DataTablesLastDataPointsReadOn, modifiedOn, modifiedOn);

                if (hasReadErrors)
                {
                    diagnosisObject.SetPropertyValue((int)OperatorDeviceAppManagerRequestPropertyIdType.DataTablesLastReadErrorOn, modifiedOn, modifiedOn);
                }
            }

            // Queued in the data-table set, which the tick checks against
            // DataTablesIsWithinReading and CurrentReadDataTablesState.
            lock (m_ReadDataTablesPendingObjects)
                m_ReadDataTablesPendingObjects.Add(diagnosisObject);
        }

        #endregion ReadData


        #region WriteData

        /// <summary>
        /// Set the diagnosis-object with extra information about the writedata that was just executed
        /// </summary>
        public void SetWriteDiagnosisData(string userName, bool hasWriteErrors, long timeInMilliseconds)
        {
            var diagnosisObject = m_DiagnosisAccess.GetRootObject(DiagnosisObjectType.OperatorDevice, userName);

            lock(diagnosisObject)
            {
                var modifiedOn = DateTime.Now;

                // Writes update only timing and timestamp properties; no write state or
                // in-progress flag is set.
                diagnosisObject.SetLastAndMaxTimeProperties(OperatorDeviceAppManagerRequestPropertyIdType.LastWriteTime, OperatorDeviceAppManagerRequestPropertyIdType.MaxWriteTime, modifiedOn, timeInMilliseconds);
                diagnosisObject.SetPropertyValue((int)OperatorDeviceAppManagerRequestPropertyIdType.LastDataPointsWrittenOn, modifiedOn, modifiedOn);

                if (hasWriteErrors)
                {
                    diagnosisObject.SetPropertyValue((int)OperatorDeviceAppManagerRequestPropertyIdType.LastWriteErrorOn, modifiedOn, modifiedOn);
                }
            }

            // Write results go into the simple read set. The tick decides from the IsWithinReading
            // flag, which this method leaves unchanged.
            lock (m_ReadSimplePendingObjects)
                m_ReadSimplePendingObjects.Add(diagnosisObject);
        }

        #endregion WriteData


        /// <summary>
        /// Ticker that checks if the objects in pending have finished reading, if it has we reset its current read state
        /// </summary>
        private void Tick(object state)
        {
            ResetCurrentReadStateIfNotActive(m_ReadSimplePendingObjects,    OperatorDeviceAppManagerRequestPropertyIdType.IsWithinReading,    OperatorDeviceAppManagerRequestPropertyIdType.CurrentReadState);
            ResetCurrentReadStateIfNotActive(m_ReadDataTablesPendingObjects, OperatorDeviceAppManagerRequestPropertyIdType.DataTablesIsWithinReading, OperatorDeviceAppManagerRequestPropertyIdType.CurrentReadDataTablesState);
        }


        /// <summary>
        /// Checks if there are objects reading the given withinReading-type, if so we check if they are done, if so we update the value of currentReadState
        /// </summary>
        private static void ResetCurrentReadStateIfNotActive(HashSet<IDiagnosisObject> pendingObjects, OperatorDeviceAppManagerRequestPropertyIdType withinReading, OperatorDeviceAppManagerRequestPropertyIdType currentReadState)
        {
            lock (pendingObjects)
            {
                // Iterating over an array copy lets the loop remove objects from the set without
                // invalidating the enumeration.
                foreach (var pendingObject in pendingObjects.ToArray())
                {
                    lock (pendingObject)
                    {
                        var withinReadProperty = pendingObject.GetPropertyOrNull((int)withinReading);

                        // An object whose flag is true stays pending and is checked again on the
                        // next tick.
                        if (withinReadProperty?.Value is bool withinRead && withinRead)
                            continue; // We are still reading

                        // If the flag was cleared at time t, ticks up to t+4s leave the object
                        // alone and the first tick after that sets the state to None. An object
                        // without the flag property is never removed.
                        if (withinReadProperty != null && withinReadProperty.ModifiedOn + TimeSpan.FromSeconds(4) < DateTime.Now)
                        {
                            pendingObject.SetPropertyValue((int)currentReadState, DateTime.Now, DiagnosisReadState.None);
                            pendingObjects.Remove(pendingObject);
                        }
                    }
                }
            }
        }
    }
}
