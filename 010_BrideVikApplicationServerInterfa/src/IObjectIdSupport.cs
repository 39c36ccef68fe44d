/*
 * Marks any object that exposes a settable string Id.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public interface IObjectIdSupport
    {
        string Id { get; set; }
    }
}
