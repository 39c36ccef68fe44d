/*
 * Pairs a text id with its display text as a serializable data contract.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class TextDescription
    {
        [DataMember()]
        public string TextId { get; set; }

        [DataMember()]
        public string DisplayText { get; set; }
    }
}
