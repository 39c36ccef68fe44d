/*
 * A single flag telling whether a control action requires confirmation.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ControlConfirmationDescription
  {
    [DataMember]
    public bool IsControlConfirmationRequired { get; set; }
  }
}
