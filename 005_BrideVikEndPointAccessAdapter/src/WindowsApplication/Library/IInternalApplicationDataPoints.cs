/*
 * Internal callback for reporting an externally changed data point, tagged by language or user.
 */
namespace BrideVik.EndpointAccessAdapter.WindowsApplication.Library
{
  internal interface IInternalApplicationDataPoints {
    void DataPointExternallyModified(ApplicationDataPoint dataPoint, string userOrLanguage);
  }
}
