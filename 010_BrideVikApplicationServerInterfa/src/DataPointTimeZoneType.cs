/*
 * Time zone of a data point: Local, the zero default, or Utc.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum DataPointTimeZoneType
    {
        Local,
        Utc
    }
}
