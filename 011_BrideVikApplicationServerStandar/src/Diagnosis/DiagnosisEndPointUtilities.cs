/*
 * Tells whether an endpoint has active read or write errors by asking the error log item manager
 * about the endpoint's last-read or last-write error text property.
 */
using BrideVik.ApplicationServer.Standard.DataPoints;

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public static class DiagnosisEndPointUtilities
    {
        public static bool HasLastReadErrors(IDiagnosisAccess diagnosisAccess, string endPointName)
        {
            // A null access object or an empty endpoint name counts as having errors, so callers
            // treat missing context as a failure.
            if (diagnosisAccess == null || string.IsNullOrEmpty(endPointName))
            {
                return true;
            }

            return diagnosisAccess.ErrorLogItemManager.HasActiveErrors(DiagnosisObjectType.EndPoint, endPointName, EndPointPropertyIdType.LastReadErrorText);
        }

        public static bool HasLastWriteErrors(IDiagnosisAccess diagnosisAccess, string endPointName)
        {
            if (diagnosisAccess == null || string.IsNullOrEmpty(endPointName))
            {
                return true;
            }

            return diagnosisAccess.ErrorLogItemManager.HasActiveErrors(DiagnosisObjectType.EndPoint, endPointName, EndPointPropertyIdType.LastWriteErrorText);
        }
    }
}
