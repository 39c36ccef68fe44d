/*
 * A single flag telling whether an element ignores the input lock.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class InputLockBehaviorDescription
  {
    [DataMember]
    public bool IsInputLockIgnored { get; set; }
  }
}
