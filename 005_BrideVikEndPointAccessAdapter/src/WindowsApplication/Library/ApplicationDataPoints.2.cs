/*
 * Enumerates data point value kinds and read or read-write access.
 */
namespace BrideVik.EndpointAccessAdapter.WindowsApplication.Library
{
  public enum DataPointType
  {
    Numeric, YesNo, Text, DataTable
  }
  public enum DataPointAccessMode
  {
    Read, ReadAndWrite
  }
}
