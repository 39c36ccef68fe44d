/*
 * Pairs a data point name with the value to write to it, given as a string.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class DataPointSetterDescription
    {
        [DataMember]
        public string DataPoint { get; set; }
        [DataMember]
        public string Value { get; set; }
    }
}
