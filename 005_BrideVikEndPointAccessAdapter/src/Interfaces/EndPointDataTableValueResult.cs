using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
    /// <summary>
    /// Result data table value </summary>
    [Serializable]
    [DataContract]
    public class EndPointDataTableValueResult
    {
        /// <summary>
        /// The read dataTable value. If ModificationType is Add, only the added rows will be returned.
        /// E.g.
        /// - application reads a data table with 100 rows, then requests the next (delta) table often: The result value
        /// contains 100 filled rows and notifies ModificationType.Add every time
        /// - application reads a data table with 100 rows, then requests after the table has been modified to 90 rows:
        /// The result value contains 90 filled rows and notifies ModificationType.Substract
        /// </summary>
        [DataMember]
        public EndPointDataTable DataTable
        {
            // Null is possible when nothing changed since LastModificationId; the store returns no
            // rows in that case.
            get;
            set;
        }

        /// <summary>
        /// Type of modification in the data table compared to the last data read (see <see cref="EndPointDataTableDataPoint.LastModificationId"/>) </summary>
        [DataMember]
        public EndPointDataTableModificationType ModificationType
        {
            // Add means DataTable holds only rows appended after the reader's last id; otherwise
            // the reader should replace its whole copy.
            get;
            set;
        }

        /// <summary>
        /// Status of the read access </summary>
        [DataMember]
        public DataPointAccessState AccessState
        {
            // Check this before using DataTable; on an error state the table content is not
            // meaningful.
            get;
            set;
        }

        /// <summary>
        /// Error message, only valid if AccessState in (OperationError, AddressError) </summary>
        [DataMember]
        public String ErrorMessage
        {
            // Null or stale text is possible for other access states.
            get;
            set;
        }

        /// <summary>
        /// The adapter can implement an incremental modification id, which allows the application to
        /// track modifications in the data table </summary>
        [DataMember]
        public String ModificationId
        {
            // Echo this back as LastModificationId on the next read to receive only the added
            // rows.
            get;
            set;
        }
    }
}
