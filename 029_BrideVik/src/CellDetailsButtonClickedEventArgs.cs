/*
 * Event data that carries one DataGridColumn, set by the constructor and read-only afterwards.
 */
using System;
using System.Windows.Controls;

namespace BrideVik;

public class CellDetailsButtonClickedEventArgs : EventArgs
{
    public DataGridColumn Column { get; private set; }

    public CellDetailsButtonClickedEventArgs(DataGridColumn column)
        : base()
    {
        this.Column = column;
    }
}
