/*
 * Lists outcomes of installing an endpoint adapter; since Succeeded is first, a
 * default-initialized value reads as success.
 */
namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
    public enum InstallEndPointAdapterResultType
    {
        Succeeded,
        PackageNotFound,
        InvalidPackageFile,
        AdapterAlreadyInstalled,
        Unknown,
        AdapterRequiresNewerEnvironment
    }
}
