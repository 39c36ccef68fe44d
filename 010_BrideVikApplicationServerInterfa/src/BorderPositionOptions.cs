/*
 * Bit flags for border positions; All (31) combines Top through Middle and excludes TitleBorder
 * (32).
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    [System.Flags]
    public enum BorderPositionOptions
    {
        None = 0,
        Top = 1,
        Right = 2,
        Bottom = 4,
        Left = 8,
        Middle = 16,
        All = 31,
        TitleBorder = 32
    }
}
