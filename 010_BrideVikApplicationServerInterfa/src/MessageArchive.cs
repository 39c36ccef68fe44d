/*
 * Settings for one message archive: name, file interval, idle-deletion switch and month count, a
 * class and group filter, and the columns written. MessagesData uses it both for the system
 * archive and for each CSV archive.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
    public class MessageArchive
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public MessageArchiveFileInterval FileInterval { get; set; }

        [DataMember]
        public bool IsDeleteFileAfterIdleInMonthsEnabled { get; set; }

        [DataMember]
        public int DeleteFileAfterIdleInMonths { get; set; }

        [DataMember]
        public MessageFilterDescription MessageFilter { get; set; }

        [DataMember]
        public MessageTableColumnType[] Columns { get; set; }
    }
}
