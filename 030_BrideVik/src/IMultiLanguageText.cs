/*
 * Exposes one text value whose changes are reported through INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace BrideVik
{
	public interface IMultiLanguageText : INotifyPropertyChanged
	{
		string Text { get; }
	}
}
