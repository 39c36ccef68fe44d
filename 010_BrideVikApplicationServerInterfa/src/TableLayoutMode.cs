/*
 * Table layout modes: a table or tiles.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum TableLayoutMode
    {
        Table,
        Tiles
    }
}
