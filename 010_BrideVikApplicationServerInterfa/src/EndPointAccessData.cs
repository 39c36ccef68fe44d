/*
 * Top-level contract listing endpoint adapters together with an interface version string, under
 * the configuration contract namespace.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
    public class EndPointAccessData
    {
		[DataMember]
		public string AppManagerInterfaceVersion { get; set; }

		[DataMember]
		public EndPointAdapterData[] Adapters { get; set; }
	}
}
