namespace BrideVik.ApplicationServer.Interfaces
{
    public enum EndPointType
    {
        Adapter,
        Direct,
        LocalDataPoints
    }
}
