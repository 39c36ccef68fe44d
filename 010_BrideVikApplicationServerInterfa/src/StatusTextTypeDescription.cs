/*
 * Named status text type holding the list of value-to-display-name entries that make up its texts.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class StatusTextTypeDescription
    {
        [DataMember()]
        public string TypeName { get; set; }

        [DataMember()]
        public StatusTextNamedValueDescription[] StatusTexts { get; set; }
    }
}
