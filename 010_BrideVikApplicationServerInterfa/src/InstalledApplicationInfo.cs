/*
 * Entry for one installed application: its GUID, install time and installer, a unique name, and
 * the nested ApplicationInfoData package description.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class InstalledApplicationInfo
    {
        [DataMember]
        public string ApplicationGuid { get; set; }

        [DataMember]
        public DateTime InstalledOn { get; set; }

        [DataMember]
        public string InstalledBy { get; set; }

        [DataMember]
        public string UniqueApplicationName { get; set; }

        [DataMember]
        public ApplicationInfoData ApplicationInfo { get; set; }
    }
}
