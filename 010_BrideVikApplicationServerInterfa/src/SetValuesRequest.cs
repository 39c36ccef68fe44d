/*
 * Write request carrying user token, local user name, language id, a control pin, and three string
 * arrays of data points, new values and UI elements; nothing in this type checks that their
 * lengths match.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract]
    public class SetValuesRequest
    {
		[DataMember]
		public string UserToken { get; set; }

		[DataMember]
		public string LocalUserName { get; set; }

		[DataMember]
		public string LanguageId { get; set; }

		[DataMember]
		public string ControlPin { get; set; }

		[DataMember]
		public string[] DataPoints { get; set; }

		[DataMember]
		public string[] NewValues { get; set; }

		[DataMember]
		public string[] AssociatedUiElements { get; set; }
	}
}
