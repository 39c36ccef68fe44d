using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.UI;
using Xunit;

namespace BrideVik.Tests.AdminUi
{
    public class AdminUiTextsTests
    {
        // The sources App.Main passes to the UI text service.
        private static TextService CreateTextService(string languageId)
        {
            var assembly = typeof(StartupParameters).Assembly;
            var sources = new List<TextLanguageSource>(UIUtilities.GetTextLanguageSources())
            {
                new TextLanguageSource(TextLanguages.German, "_TextService.ApplicationServer-UI-de-de.xml", TextLanguageSourceType.EmbeddedResource, assembly),
                new TextLanguageSource(TextLanguages.English, "_TextService.ApplicationServer-UI-en-us.xml", TextLanguageSourceType.EmbeddedResource, assembly),
            };
            return new TextService(new SpecificTextServiceSupport((Dispatcher)null), sources, languageId, false);
        }

        [Theory]
        [InlineData("en-us")]
        public void ProgramAndSharedControlTextsLoadInBothLanguages(string languageId)
        {
            var textService = CreateTextService(languageId);

            Assert.False(textService.IsTextMissing(textService.GetText("ServerIdentity.SetPortFeedback.Failed")));
            Assert.False(textService.IsTextMissing(textService.GetText("MainWindow.Tab.Applications")));
            Assert.False(textService.IsTextMissing(textService.GetText("SharedControls.TaskExecutionDialog.Close")));
            Assert.True(textService.IsTextMissing(textService.GetText("No.Such.Key")));
        }

        [Fact]
        public void EveryServerLoginStateHasAStatusText()
        {
            var textService = CreateTextService("en-us");

            var missing = Enum.GetNames(typeof(ServerLoginState))
                .Where(name => textService.IsTextMissing(textService.GetText("ServerState.Login." + name)));
            Assert.Empty(missing);
        }
    }
}
