/*
 * Describes a local data point by its initial value, kept as text, and its persistence type.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class LocalDataPointInfo
  {
    [DataMember]
    public string InitValue { get; set; }
    [DataMember]
    public LocalDataPointPersistenceType PersistenceType { get; set; }
  }
}
