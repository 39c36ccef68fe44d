/*
 * A data contract class with no data members, so it carries no values.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class AppDataPointDescription
  {
  }
}
