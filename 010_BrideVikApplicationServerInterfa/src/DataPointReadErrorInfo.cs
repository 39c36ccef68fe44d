/*
 * Two text messages describing a read error, one for the data point and one general.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DataPointReadErrorInfo
    {
		[DataMember]
		public string DataPointErrorText { get; set; }

		[DataMember]
		public string GeneralReadErrorText { get; set; }
	}
}
