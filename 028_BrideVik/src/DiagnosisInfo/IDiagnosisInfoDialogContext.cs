using System.Collections.Generic;

namespace BrideVik.DiagnosisInfo
{
	/// <summary>
	/// Source of the rows of a DiagnosisInfoDialog: builds them, refreshes their values and
	/// clears the diagnosis data of the object.
	/// </summary>
	public interface IDiagnosisInfoDialogContext
	{
		string DiagnosisObjectName { get; }

		IMultiLanguageText DisplayObjectName { get; }

		IEnumerable<DiagnosisInfoPropertyListItem> GetListItems();

		void UpdateListItemValues(IEnumerable<DiagnosisInfoPropertyListItem> listItems);

		void Clear();
	}
}
