/*
 * Result of listing installed applications: a result kind plus the application entries, under its
 * own explicit contract namespace, separate from the configuration one.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Interfaces.Data")]
    public class GetInstalledApplicationsResult
    {
        [DataMember]
        public GetInstalledApplicationsResultType ResultType { get; set; }

        [DataMember]
        public InstalledApplicationInfo[] InstalledApplications { get; set; }
    }
}
