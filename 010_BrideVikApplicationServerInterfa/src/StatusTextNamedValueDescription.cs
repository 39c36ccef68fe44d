/*
 * Pairs a raw status value with the id of its display name, forming one entry of a status text
 * type.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class StatusTextNamedValueDescription
    {
        [DataMember()]
        public string Value { get; set; }

        [DataMember()]
        public string DisplayNameId { get; set; }
    }
}
