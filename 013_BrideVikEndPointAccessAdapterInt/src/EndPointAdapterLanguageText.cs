/*
 * Pairs a language code with localized text; neither value is checked for null.
 */
namespace BrideVik.EndPointAccessAdapter.Interfaces {
	public class EndPointAdapterLanguageText {
		public string LanguageCode { get; }
		public string Text { get; }

		public EndPointAdapterLanguageText(string language, string text) {
			LanguageCode = language;
			Text = text;
		}
	}
}
