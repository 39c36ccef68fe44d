/*
 * Describes an adapter package: GUID, publisher, names, multi-language description, documentation
 * and version URLs, adapter and interface versions, assembly and class name, and a sort number. It
 * carries both DataContract and Serializable, so it is marked both for the data contract
 * serializer and for serializers that need Serializable. Its MultiLanguageTextData and
 * SpecificMultiLanguageTextData members carry both attributes as well.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
    [Serializable]
    public class EndPointAdapterPackageDescriptionData
    {
        [DataMember]
        public string AdapterGuid { get; set; }

        [DataMember]
        public string Publisher { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ShortName { get; set; }

        [DataMember]
        public MultiLanguageTextData MultiLanguageDescription { get; set; }

        [DataMember]
        public string DocumentationFileUrl { get; set; }

        [DataMember]
        public string LatestAdapterVersionUrl { get; set; }

        [DataMember]
        public Version AdapterVersion { get; set; }

        [DataMember]
        public Version InterfaceVersion { get; set; }

        [DataMember]
        public string AssemblyName { get; set; }

        [DataMember]
        public string ClassName { get; set; }

        [DataMember]
        public int SortId { get; set; }
    }
}
