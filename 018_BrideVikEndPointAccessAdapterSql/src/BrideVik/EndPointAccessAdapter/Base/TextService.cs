using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace BrideVik.EndPointAccessAdapter.Base
{
	/// <summary>
	/// Localizes texts that go to the UI or that are visible externally, e.g. to device managers.
	/// </summary>
	public sealed class TextService
	{
		#region --- public interface -----------------------------------------------------------------

		/// <summary>Start text service. Call this as early in the program as possible.</summary>
		public static void Init(LanguageFileInfo[] infos)
		{
			// Replaces any earlier instance, which resets CurrentUiLanguageCode to "en".
			_instance = new TextService(infos);
		}

		public static TextService Instance
		{
			get
			{
				// Init must run first; there is no lazy creation here.
				if (_instance == null) throw new NotSupportedException("_instance is null. Init must be called before usage.");

				return _instance;
			}
		}

		/// <summary>Determines the language to be used. Initially 'en'.</summary>
		public string CurrentUiLanguageCode { get; set; }

		/// <summary>Returns the text for the given Id, using the locale given set in CurrentLanguageCode.</summary>
		public string GetUiText(string textId)
		{
			return GetText(CurrentUiLanguageCode, textId);
		}

		/// <summary>
		/// Returns the text for the given Id, using the given locale.
		/// This function is made public so that it can be test independently of internal fields and functions.
		/// </summary>
		public string GetText(string langCode, string textId)
		{
			string result = null;

			if (!string.IsNullOrEmpty(langCode))
			{
				// Only the first two characters of the trimmed, lower-cased code are used, so
				// "de-DE" and "DE" both select "de". A code shorter than two characters makes
				// Substring throw.
				_allTexts.TryGetValue(langCode.ToLowerInvariant().Trim().Substring(0, 2), out var current);

				if (current != null)
					current.TryGetValue(textId, out result);

				// if that failed, try English
				if (string.IsNullOrEmpty(result))
					if (!_allTexts["en"].TryGetValue(textId, out result))
						return "<" + textId + ">";
			}

			return result;
		}

		#endregion
		#region --- definition of the codes and xml resource names for the supported languages -------

		private static IEnumerable<LanguageFileInfo> GetLanguageInfos()
		{
			return new[]
			{
				new LanguageFileInfo("de", "_TextService.Sql-de-de.xml"),
				new LanguageFileInfo("en", "_TextService.Sql-en-us.xml"),
			};
		}

		#endregion
		#region --- implementation -------------------------------------------------------------------
		/// <summary>Singleton lock object</summary>
		private static readonly object LockObject = new object();
		private static TextService _instance;
		private readonly Dictionary<string, Dictionary<string, string>> _allTexts;

		private TextService(LanguageFileInfo[] infos)
		{
			if (infos == null) throw new ArgumentNullException(nameof(infos));

			_allTexts = new Dictionary<string, Dictionary<string, string>>();

			LoadTexts(infos);

			CurrentUiLanguageCode = "en";
		}

		private void LoadTexts(LanguageFileInfo[] infos)
		{
			// Reloading starts from an empty table so removed texts do not linger.
			_allTexts.Clear();

			foreach (var info in infos)
			{
				var a = typeof(TextService).Assembly;
				// Manifest resource names are prefixed with the assembly name, e.g.
				// "<AssemblyName>._TextService.Sql-de-de.xml".
				var resourceName = a.GetName().Name + "." + info.XmlResourceName;

				using (var stream = a.GetManifestResourceStream(resourceName))
				{
					using (var reader = GetXmlReaderWithoutComments(stream))
					{
						var doc = XDocument.Load(reader);
						var newDict = new Dictionary<string, string>();
						// Add throws if two infos share a language code.
						_allTexts.Add(info.LangCode, newDict);

						foreach (var mainElem in doc.Root.Elements()) // <sections>
						{
							var section = mainElem.Attribute("name")?.Value;

							foreach (var item in mainElem.Elements()) // <section>
							{
								var textId = item.Attribute("name")?.Value;
								var textValue = item.Attribute("value")?.Value;
								// Keys take the form "section.name"; a later duplicate overwrites
								// the earlier value instead of throwing.
								var fullKey = section + "." + textId;
								newDict[fullKey] = textValue;
							}
						}
					}
				}
			}
		}

		/// <summary>Diagnostic method to find bugs in the language files.</summary>
		private void ListMissingTexts()
		{
			// Walks every text of every language and looks it up in each other language; nothing
			// is reported or collected.
			foreach (var translation in _allTexts)
			{
				foreach (var fromBaseTranslation in translation.Value)
				{
					foreach (var otherTranslation in _allTexts)
					{
						if (otherTranslation.Key == translation.Key)
							continue;

						otherTranslation.Value.TryGetValue(fromBaseTranslation.Key, out var otherOriginalEnglish);
					}
				}
			}
		}

		private static XmlReader GetXmlReaderWithoutComments(System.IO.Stream stream)
		{
			var xmlReaderSettings = new XmlReaderSettings();
			// Whitespace and comments are dropped so that Root.Elements() sees only the section
			// elements.
			xmlReaderSettings.IgnoreWhitespace = true;
			xmlReaderSettings.IgnoreComments = true;
			var ret = XmlReader.Create(stream, xmlReaderSettings);
			return ret;
		}

		#endregion
	}
}
