/*
 * A column that can tell a grid to ignore its custom header template.
 */
namespace BrideVik._DataGrid
{
    public interface IExtendedColumn
    {
        bool IgnoreCustomHeaderTemplate { get; }
    }
}
