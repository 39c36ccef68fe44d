/*
 * Data contract describing one application package: version strings, publisher, name, id, creation
 * time, description, update URL and a list of signing name/value pairs.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
    public class ApplicationInfoData
    {
        [DataMember]
        public string AppManagerInterfaceVersion { get; set; }

        [DataMember]
        public string ApplicationVersion { get; set; }

        [DataMember]
        public string Publisher { get; set; }

        [DataMember]
        public string ApplicationName { get; set; }

        [DataMember]
        public string ApplicationId { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string OnlineUpdateUrl { get; set; }

        /// <summary>
        /// When this element is absent from the serialized input, the property is left unset and
        /// stays null rather than becoming an empty array.
        /// </summary>
        [DataMember]
        public NamedParameterData[] AppSigningProperties { get; set; }
    }
}
