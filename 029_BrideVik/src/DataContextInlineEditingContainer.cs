/*
 * Resets the inline-editing container whenever its DataContext changes, passing the new context as
 * an IInlineEditableViewModel, or null when it does not implement that interface.
 */
using System.Windows;

namespace BrideVik
{
    public class DataContextInlineEditingContainer : InlineEditingContainer
    {
        public DataContextInlineEditingContainer()
        {
            DataContextChanged += InlineEditingContainer_DataContextChanged;
        }

        private void InlineEditingContainer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Reset(DataContext as IInlineEditableViewModel);
        }
    }
}
