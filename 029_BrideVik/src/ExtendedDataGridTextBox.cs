/*
 * Editing text box for grid cells: no select-all on focus, ForceValidInput on.
 */
namespace BrideVik
{
    public class ExtendedDataGridTextBox
        : ExtendedTextBox
    {
        public ExtendedDataGridTextBox()
        {
            IsSelectAllOnFocusActive = false;
            ForceValidInput = true;
        }
    }
}
