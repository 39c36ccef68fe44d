/*
 * Tests TextService built from XML text files written into a fresh temp directory for each test.
 * The tests cover choosing a language from a culture name, looking up texts in the current or a
 * named language, refreshing after a source is added, and the fallback when the UI culture is
 * invariant. Every service gets a SpecificTextServiceSupport made with a null Dispatcher.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Xunit;

namespace BrideVik.Tests.Foundation
{
    public class TextServiceTests
    {
        /// <summary>
        /// Writes one XML file named after the language id, holding a single Common/Greeting text,
        /// and wraps it as a file source for that language. The greeting is pasted into the
        /// attribute as it is, so callers pass plain text with no quotes or angle brackets.
        /// </summary>
        private static TextLanguageSource WriteSource(string directory, TextLanguages language, string greeting)
        {
            string file = Path.Combine(directory, language.Id + ".xml");
            // The XML comment before the group puts a non-element node in front of the first
            // TextGroup.
            File.WriteAllText(file, "<Texts><!-- test --><TextGroup name=\"Common\"><Text name=\"Greeting\" value=\"" + greeting + "\"/></TextGroup></Texts>");
            return new TextLanguageSource(language, file, TextLanguageSourceType.File);
        }

        [Fact]
        public void TextIsLookedUpInTheChosenLanguage()
        {
            // A GUID-named subfolder keeps tests from reading each other's files.
            string directory = Path.Combine(Path.GetTempPath(), "BrideVikTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            var sources = new[] { WriteSource(directory, TextLanguages.English, "Hello {0}"), WriteSource(directory, TextLanguages.German, "Hallo {0}") };

            // Asking for de-AT when only English and German sources exist gives de-DE, as the next
            // assertion checks.
            var service = new TextService(new SpecificTextServiceSupport((Dispatcher)null), sources, "de-AT");

            Assert.Equal("de-DE", service.CurrentLanguage.Id);
            Assert.Equal("Hallo {0}", service.GetText("Greeting").Text);
            // The lower-case id "en-us" still selects the English source, and {0} is filled with
            // the extra argument.
            Assert.Equal("Hello Anna", service.GetUiStringByLanguage("en-us", "Greeting", "Anna"));
            // A name that no source defines gives a text object that IsTextMissing reports as
            // missing.
            Assert.True(service.IsTextMissing(service.GetText("Unknown")));
        }

        [Fact]
        public void RefreshKeepsTheLanguagesAndUpdatesCachedTexts()
        {
            string directory = Path.Combine(Path.GetTempPath(), "BrideVikTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            var sources = new[] { WriteSource(directory, TextLanguages.English, "Hello {0}"), WriteSource(directory, TextLanguages.German, "Hallo {0}") };
            var service = new TextService(new SpecificTextServiceSupport((Dispatcher)null), sources, "de-DE");
            // Farewell is fetched while no source defines it yet; the same object must show the
            // new value after the refresh.
            IMultiLanguageText farewell = service.GetText("Farewell");
            string file = Path.Combine(directory, "more.xml");
            File.WriteAllText(file, "<Texts><TextGroup name=\"Common\"><Text name=\"Farewell\" value=\"Auf Wiedersehen\"/></TextGroup></Texts>");
            // The new file is added to the current German language rather than as a new language,
            // so the language count stays at two.
            service.CurrentLanguage.AddSource(new TextLanguageSource(TextLanguages.German, file, TextLanguageSourceType.File));

            service.RefreshAsync();
            // The frame pumps this thread's dispatcher until the Background-priority item ends it.
            // Any dispatcher work queued at a higher priority has therefore run before the
            // assertions.
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);

            Assert.Equal(2, service.LanguageInfos.Count());
            Assert.Equal("de-DE", service.CurrentLanguage.Id);
            Assert.Equal("Auf Wiedersehen", farewell.Text);
        }

        [Fact]
        public void InvariantUiCultureFallsBackToEnglish()
        {
            string directory = Path.Combine(Path.GetTempPath(), "BrideVikTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            // German is listed before English, so getting English cannot come from simply taking
            // the first source.
            var sources = new[] { WriteSource(directory, TextLanguages.German, "Hallo {0}"), WriteSource(directory, TextLanguages.English, "Hello {0}") };
            // CurrentUICulture is thread state shared with later tests, so it is saved here and
            // restored in finally.
            CultureInfo uiCulture = CultureInfo.CurrentUICulture;
            try
            {
                // The invariant culture's name is "", shorter than a language code.
                CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
                // With no culture name passed, the service goes by the current UI culture.
                var service = new TextService(new SpecificTextServiceSupport((Dispatcher)null), sources);

                Assert.Equal("en-US", service.CurrentLanguage.Id, StringComparer.OrdinalIgnoreCase);
                // An unknown preferred language falls back to the current one.
                Assert.Equal("Hello Anna", service.GetUiStringByLanguage("x", "Greeting", "Anna"));
            }
            finally
            {
                CultureInfo.CurrentUICulture = uiCulture;
            }
        }
    }
}
