/*
 * Mode of a color appearance; Default is the zero value.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ColorAppearanceMode
    {
        Default,
        Constant,
        Dynamic,
        Empty
    }
}
