namespace BrideVik
{
    /// <summary>
    /// Group box of a dialog's body; spaced from the group box above it.
    /// </summary>
    public class ExtendedDialogGroupBox : ExtendedGroupBox
    {
        public ExtendedDialogGroupBox()
        {
            Margin = ExtendedDialogWindow.DefaultGroupBoxTopMargin;
        }
    }
}
