/*
 * View-model contract for items with an inline-editable display name, selection state, edit-mode
 * flag and change notification.
 */
using System.ComponentModel;


namespace BrideVik
{
	public interface IInlineEditableViewModel : INotifyPropertyChanged
	{
		bool IsSelected { get; }
		bool IsSelectionActive { get; }
		bool IsDisplayNameEditable { get; }

		string EditableDisplayName { get; set; }
		bool IsInEditMode { get; set; }
	}
}
