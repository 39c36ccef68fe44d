using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace BrideVik;

/// <summary>
/// Helper class for DataGrid.
/// </summary>
public static class DataGridHelper
{
    /// <summary>
    /// Gets the cell from a given row index and a column index.
    /// </summary>
    /// <param name="dataGrid">The data grid.</param>
    /// <param name="row">The row index.</param>
    /// <param name="column">The column index.</param>
    /// <returns>The <see cref="DataGridCell"/> from a given row index and a column index.</returns>
    public static DataGridCell? GetCell(DataGrid dataGrid, int row, int column)
    {
        // Throws for an index outside Items, because GetRow indexes Items directly.
        DataGridRow? rowContainer = GetRow(dataGrid, row);

        if (rowContainer != null)
        {
            DataGridCellsPresenter? presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);

            // Try to get the cell but it may possibly be virtualized.
            if (presenter == null)
            {
                // Now try to bring into view and retreive the cell.  
                dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);
                presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
            }

            if (presenter == null)
            {
                return null;
            }

            // Column index is the generator position of the cell, which may differ from the
            // display order.
            DataGridCell? cell = (DataGridCell?)presenter.ItemContainerGenerator.ContainerFromIndex(column);
            if (cell == null)
            {
                dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);
                cell = (DataGridCell?)presenter.ItemContainerGenerator.ContainerFromIndex(column);
            }

            return cell;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the DataGridRow from a given row index.
    /// </summary>
    /// <param name="dataGrid">The data grid.</param>
    /// <param name="index">The row index.</param>
    /// <returns>The <see cref="DataGridRow"/> from a row index.</returns>
    public static DataGridRow? GetRow(DataGrid dataGrid, int index)
    {
        DataGridRow? row = (DataGridRow?)dataGrid.ItemContainerGenerator.ContainerFromIndex(index);
        if (row == null)
        {
            // May be virtualized, bring into view and try again.
            object item = dataGrid.Items[index];
            dataGrid.ScrollIntoView(item);
            // UpdateLayout forces container generation synchronously so the second lookup can
            // succeed.
            dataGrid.UpdateLayout();
            row = (DataGridRow?)dataGrid.ItemContainerGenerator.ContainerFromIndex(index);
        }

        return row;
    }

    /// <summary>
    /// Gets the visual child.
    /// </summary>
    /// <typeparam name="T">The generic type.</typeparam>
    /// <param name="parent">The parent.</param>
    /// <returns></returns>
    public static T? GetVisualChild<T>(Visual parent) where T : Visual
    {
        T? child = default(T);
        int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < numVisuals; i++)
        {
            var v = (Visual)VisualTreeHelper.GetChild(parent, i);
            child = v as T;
            if (child == null)
            {
                // Searched depth-first; the first match in a child's subtree stops the loop.
                child = GetVisualChild<T>(v);
            }

            if (child != null)
            {
                break;
            }
        }

        return child;
    }

    public static int GetColumnIndex(DataGrid dataGrid, DataGridColumn column)
    {
        return dataGrid.Columns.IndexOf(column);
    }

    public static DataGridRow? GetRow(DataGrid dataGrid, object item)
    {
        // Returns null for an item whose row is virtualized; no scrolling is attempted here.
        return (DataGridRow?)dataGrid.ItemContainerGenerator.ContainerFromItem(item);
    }

    private static ResourceDictionary GetResourceDictionary(string fileNameWithRelativePath)
    {
        // The /component/ requires a reference to the BrideVik.Shared.Controls project.
        var uriString = $"/BrideVik.Shared.Controls;component/" + fileNameWithRelativePath;

        return (ResourceDictionary)Application.LoadComponent(new Uri(uriString, UriKind.RelativeOrAbsolute));
    }

    private static object? GetResource(string fileName, object resource)
    {
        var resourceDictionary = GetResourceDictionary(fileName);

        return resourceDictionary[resource];
    }
}
