/*
 * Multi-language text held as an array of per-language entries; no lookup and no uniqueness of
 * language codes is enforced here.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System;
    using System.Runtime.Serialization;
    
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
    [Serializable]
    public class MultiLanguageTextData
    {
        [DataMember]
        public SpecificMultiLanguageTextData[] Texts { get; set; }
    }
}
