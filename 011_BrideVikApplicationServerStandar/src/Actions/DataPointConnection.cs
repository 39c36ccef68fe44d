/*
 * Decides, for one pairing of a source data point with a destination data point, whether a freshly
 * read source value has to be written to the destination. IsConfigured screens pairing data before
 * an instance is built, and IsWriteRequired compares each successful read with the last value it
 * let through and remembers the new one. That remembered value is the only changing state and is
 * read and replaced under a lock on the instance.
 */
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.App;

namespace BrideVik.ApplicationServer.Standard.Actions
{
    public sealed class DataPointConnection
    {
        private readonly DataPointConnectionData m_DataPointConnectionData;
        /// <summary>
        /// Last value let through for writing; null until the first successful read, and replaced
        /// only inside IsWriteRequired while the instance lock is held.
        /// </summary>
        private volatile ConditionTypeValueHolder m_OldValue;

 
        /// <summary>
        /// Both names must be non-empty and must differ; string == compares ordinally and
        /// case-sensitively, so source "A" with destination "A" is rejected while "A" with "a"
        /// passes.
        /// </summary>
        public static bool IsConfigured(DataPointConnectionData connectionData)
        {
            if (string.IsNullOrEmpty(connectionData.SourceDataPoint)) return false;
            if (string.IsNullOrEmpty(connectionData.DestinationDataPoint)) return false;
            if (connectionData.SourceDataPoint == connectionData.DestinationDataPoint) return false;
            return true;
        }
        
        public string SourceDataPointName
        {
            get
            {
                return m_DataPointConnectionData.SourceDataPoint;
            }
        }

        public string DestinationDataPointName
        {
            get
            {
                return m_DataPointConnectionData.DestinationDataPoint;
            }
        }

        public DataPointConnection(DataPointConnectionData connectionData)
        {
            if (connectionData != null)
            {
                this.m_DataPointConnectionData = connectionData;
            }
            this.m_DataPointConnectionData = connectionData;
        }

        public bool IsWriteRequired(StatusValue newSourceValue)
        {
            // The lock makes the read, compare and replace of m_OldValue one step, so two
            // concurrent calls with the same new value cannot both return true.
            lock (this)
            {
                // A null or failed read returns false and keeps the remembered value, so the next
                // good read is compared with the last value actually let through.
                if (IsStatusValueOkay(newSourceValue) == false)
                {
                    return false;
                }
                
                // The first successful read always asks for a write, whatever the destination
                // currently holds.
                if (m_OldValue == null)
                {
                    m_OldValue = new ConditionTypeValueHolder(newSourceValue.Value);
                    return true;
                }

                // Example: remembered "5" and new "5" gives false with nothing changed; new "6"
                // replaces the remembered value and gives true.
                if (m_OldValue.Value != newSourceValue.Value)
                {
                    m_OldValue = new ConditionTypeValueHolder(newSourceValue.Value);
                    return true;
                }

                return false;
            }
        }

        private static bool IsStatusValueOkay(StatusValue statusValue)
        {
            if (statusValue == null || statusValue.AccessState != AccessState.Succeeded) return false;
            return true;
        }
        
    }
}
