/*
 * Source mode of a setting: constant, data point or application server; Constant is zero.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ConfigurationMode
    {
        Constant,
        DataPoint,
        InApplicationServer
    }
}
