/*
 * Kind of a data point: read, read-write or table; Read is zero.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum DataPointDataType
    {
        Read,
        ReadWrite,
        Table
    }
}
