/*
 * Reads status values for named data points and writes new values given as strings.
 */
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public interface ISimpleDataPointValueAccess
    {
        StatusValue[] ReadValues(string[] dataPoints);

        SetValuesResult WriteValues(string[] dataPointNames, string[] newValues);
    }
}
