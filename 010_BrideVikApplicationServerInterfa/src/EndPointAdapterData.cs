/*
 * Configuration of one endpoint adapter: name, address, endpoint type, name/value parameters,
 * package description and its data points, each a DataPointData whose AdditionalInfo may hold one
 * of that type's known types.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
    public class EndPointAdapterData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public EndPointType EndPointType { get; set; }

        [DataMember]
        public NamedParameterData[] Parameters { get; set; }

        [DataMember]
        public EndPointAdapterPackageDescriptionData PackageDescription { get; set; }

        [DataMember]
        public DataPointData[] DataPoints { get; set; }
    }
}
