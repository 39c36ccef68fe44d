/*
 * Whether a local data point is not retentive or kept in SQLite.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum LocalDataPointPersistenceType
    {
        NotRetentive,
        RetentiveInSqlLiteDatabase
    }
}
