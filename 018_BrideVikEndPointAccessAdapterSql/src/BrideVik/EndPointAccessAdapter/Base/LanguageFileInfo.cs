/*
 * Pairs a language code with the embedded XML resource name of its texts; only this assembly can
 * create instances.
 */
namespace BrideVik.EndPointAccessAdapter.Base
{
	public sealed class LanguageFileInfo
	{
		internal LanguageFileInfo(string langCode, string xmlResourceName)
		{
			LangCode = langCode;
			XmlResourceName = xmlResourceName;
		}

		public string LangCode { get; }
		public string XmlResourceName { get; }
	}
}
