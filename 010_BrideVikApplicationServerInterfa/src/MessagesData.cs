/*
 * Top-level message configuration: the message list, a message state data point name, one system
 * archive and any number of CSV archives, plus an interface version string.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

	[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
    public class MessagesData
    {
		[DataMember]
		public string AppManagerInterfaceVersion { get; set; }

		[DataMember]
		public MessageData[] Messages { get; set; }

		[DataMember]
		public string MessageStateDataPoint { get; set; }

		[DataMember]
		public MessageArchive SystemArchive { get; set; }

		[DataMember]
		public MessageArchive[] CsvFileArchives { get; set; }
	}
}
