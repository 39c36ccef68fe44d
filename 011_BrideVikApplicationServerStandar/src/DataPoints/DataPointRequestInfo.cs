/*
 * Carries the unique data point name a caller asks for, plus the client's last modification id and
 * request parameters used by data table reads; the one-argument constructor leaves those two null.
 */
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public sealed class DataPointRequestInfo
    {
        public string UniqueDataPointName { get; }
        public string LastModificiationId { get; }
        public DataPointParameter[] Parameters { get; }

        public DataPointRequestInfo(string uniqueDataPointName)
        {
            UniqueDataPointName = uniqueDataPointName;
        }

        public DataPointRequestInfo(string uniqueDataPointName, string lastModificiationId, DataPointParameter[] parameters)
        {
            UniqueDataPointName = uniqueDataPointName;
            LastModificiationId = lastModificiationId;
            Parameters = parameters;
        }
    }
}
