/*
 * Diagnosis flags for one application, keyed by its GUID string: whether system errors are active
 * and whether an error status is set.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DiagnosisApplicationErrorInfo
    {
        [DataMember]
        public string ApplicationGuid { get; set; }

        [DataMember]
        public bool HasActiveSystemErrors { get; set; }

        [DataMember]
        public bool HasErrorStatus { get; set; }
    }
}
