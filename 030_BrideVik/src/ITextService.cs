/*
 * Declares the localization service: a settable current language, the date and time format strings
 * that go with it, and the list of available languages. Texts are looked up by id, either as
 * notifying objects or as strings formatted with parameters, optionally in a named language. It
 * also checks whether a text is missing, and property changes are reported through
 * INotifyPropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace BrideVik
{
	public interface ITextService : INotifyPropertyChanged
	{
		TextLanguageInfo CurrentLanguage { get; set; }
		string DateFormat { get; }
		string TimeFormat { get; }
		string TimeFormatWithSeconds { get; }
		string DateTimeFormat { get; }
		string DateTimeFormatWithSeconds { get; }
		IEnumerable<TextLanguageInfo> LanguageInfos { get; }
		IMultiLanguageText GetText(string textId);
		string GetUiString(string textId, params object[] parameters);
		string GetUiStringByLanguage(string language, string textId, params object[] parameters);
		bool IsTextMissing(IMultiLanguageText multiLanguageText);
	}
}
