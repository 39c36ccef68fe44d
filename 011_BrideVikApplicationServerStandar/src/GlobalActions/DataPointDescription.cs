/*
 * Immutable holder for an endpoint name, a data point name and a full name, stored exactly as
 * passed.
 */
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.DataPoints;

namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
    public class DataPointDescription
    {
        public string EndPointName { get; private set; }

        public string DataPointName { get; private set; }

        public string FullName { get; private set; }

        /// <summary>
        /// No validation is done, so null or inconsistent names pass through unchanged.
        /// </summary>
        public DataPointDescription(string endPointName, string dataPointName, string fullName)
        {
            EndPointName = endPointName;
            DataPointName = dataPointName;
            FullName = fullName;
        }
    }
}
