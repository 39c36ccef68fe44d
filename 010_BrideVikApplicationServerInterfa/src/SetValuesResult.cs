/*
 * Outcome of a set-values call, given as a result kind plus an error message text.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract]
    public class SetValuesResult
    {
		[DataMember]
		public SetControlValuesResult ResultType { get; set; }

		[DataMember]
		public string ErrorMessage { get; set; }
	}
}
