/*
 * One text in one language, keyed by a language code string; like its container, it is marked
 * Serializable as well as DataContract.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System;  
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
    [Serializable]
    public class SpecificMultiLanguageTextData
    {
        [DataMember]
        public string LanguageCode { get; set; }

        [DataMember]
        public string Text { get; set; }
    }
}
