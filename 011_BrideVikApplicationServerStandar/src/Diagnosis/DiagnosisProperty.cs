/*
 * Holds one property value of a diagnosis object along with its last-modified time, guarded by a
 * lock on the instance. Value and time are always replaced together in SetProperty and read
 * together in ToDiagnosisMessageData, so a snapshot never pairs a new value with an old time.
 */
using System;
using System.Diagnostics;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    [DebuggerDisplay("{ToString()}")]
    internal class DiagnosisProperty
    {
        /// <summary>
        /// Starts as default(DateTime) until SetProperty first runs.
        /// </summary>
        private DateTime m_ModifiedOn;
        private object m_Value;

        public DiagnosisObject DiagnosisEntityObject { get; }
        public int PropertyId { get; }

        public object Value
        {
            get
            {
                lock (this)
                {
                    return m_Value;
                }
            }
        }

        public DiagnosisProperty([NotNull] DiagnosisObject diagnosisEntityObject, int propertyId)
        {
            // Every property must belong to an owning object; a null owner throws at construction.
            DiagnosisEntityObject = diagnosisEntityObject ?? throw new ArgumentNullException(nameof(diagnosisEntityObject));
            PropertyId = propertyId;
        }

        public void SetProperty(DateTime timeStamp, object value)
        {
            lock (this)
            {
                m_ModifiedOn = timeStamp;
                m_Value = value;
            }
        }

        public DiagnosisPropertyData ToDiagnosisMessageData()
        {
            lock (this)
            {
                // The Value getter takes the same lock again on the same thread, which Monitor
                // allows because it is reentrant.
                return new DiagnosisPropertyData { PropertyId = PropertyId, Value = Value, ModifiedOn = m_ModifiedOn };
            }
        }

        public override string ToString()
        {
            return $"{nameof(DiagnosisProperty)}: PropertyId={PropertyId}, Value={Value}";
        }
    }
}
