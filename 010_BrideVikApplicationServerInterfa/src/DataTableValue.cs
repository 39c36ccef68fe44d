/*
 * Data table reply: rows as string arrays, a modification kind and id, an access state, and an
 * error info that is left out of the output when null.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	[DataContract]
	public class DataTableValue
	{
		[DataMember]
		public IEnumerable<string[]> DataTable { get; set; }

		[DataMember]
		public DataTableModificationType ModificationType { get; set; }

		[DataMember]
		public AccessState AccessState { get; set; }

		[DataMember]
		public string ModificationId { get; set; }

		[DataMember(EmitDefaultValue=false)]
		public DataPointReadErrorInfo ErrorInfo { get; set; }
	}
}
