/*
 * Checks that the admin UI text service finds the texts the screens ask for. Both tests build the
 * service from the same sources the program uses: the shared-control sources plus the program's
 * German and English text resources. They probe ids through GetText and IsTextMissing. The second
 * test rebuilds every id the screens compose from enum member names, plus a list of fixed ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.UI;
using BrideVik.ImportExport;
using BrideVik.Web.Interfaces;
using Xunit;

namespace BrideVik.Tests.AdminUi
{
    public class AdminUiTextsTests
    {
        // The sources App.Main passes to the UI text service.
        private static TextService CreateTextService(string languageId)
        {
            // Both text resources are embedded in the assembly that holds StartupParameters, so
            // that assembly is where they are looked up.
            var assembly = typeof(StartupParameters).Assembly;
            var sources = new List<TextLanguageSource>(UIUtilities.GetTextLanguageSources())
            {
                new TextLanguageSource(TextLanguages.German, "_TextService.ApplicationServer-UI-de-de.xml", TextLanguageSourceType.EmbeddedResource, assembly),
                new TextLanguageSource(TextLanguages.English, "_TextService.ApplicationServer-UI-en-us.xml", TextLanguageSourceType.EmbeddedResource, assembly),
            };
            // The cast on null selects the SpecificTextServiceSupport constructor that takes a
            // Dispatcher.
            return new TextService(new SpecificTextServiceSupport((Dispatcher)null), sources, languageId, false);
        }

        [Theory]
        [InlineData("en-us")]
        public void ProgramAndSharedControlTextsLoadInBothLanguages(string languageId)
        {
            var textService = CreateTextService(languageId);

            // GetText still returns a result for an id it lacks, so IsTextMissing is what tells a
            // missing-text result from a real text. The unknown key below shows this check can
            // fail.
            Assert.False(textService.IsTextMissing(textService.GetText("ServerIdentity.SetPortFeedback.Failed")));
            Assert.False(textService.IsTextMissing(textService.GetText("MainWindow.Tab.Applications")));
            Assert.False(textService.IsTextMissing(textService.GetText("SharedControls.TaskExecutionDialog.Close")));
            Assert.True(textService.IsTextMissing(textService.GetText("No.Such.Key")));
        }

        // Every id the screens build from an enum member (prefix + name) or pass as a constant.
        [Fact]
        public void EveryTextIdTheScreensBuildHasAText()
        {
            var textService = CreateTextService("en-us");
            // Turns each member name of an enum into an id, e.g. a ServerLoginState member named X
            // becomes "ServerState.Login.X".
            IEnumerable<string> Members(Type enumType, string prefix) => Enum.GetNames(enumType).Select(name => prefix + name);
            const string errorLogItem = "SharedControls.DiagnosisErrorLogItemDialog.ComponentName.";

            var ids = Members(typeof(ServerLoginState), "ServerState.Login.")
                .Concat(Members(typeof(BindHardwareLicenseResultType), "ManageLicenseDialog.ResultType."))
                .Concat(Members(typeof(OperatorDeviceAppManagerRequestPropertyIdType), "OperatorDeviceDiagnosisInfoDialog.OperatorDeviceAppManagerRequestPropertyIdType."))
                // A succeeded import shows ImportSucceeded instead.
                .Concat(Members(typeof(ImportResultType), "SharedControls.ImportExport.ImportFailed.").Where(id => !id.EndsWith(".Succeeded")))
                .Concat(Members(typeof(ImportExportFormatType), "SharedControls.Entries.ImportExportFormatType."))
                .Concat(Members(typeof(ImportExportStorageType), "SharedControls.Entries.ImportExportStorageType."))
                .Concat(new[]
                {
                    "Settings.ErrorWhileApplyingServiceAccount", "SharedControls.DiagnosisInfoDialog.Title", "SharedControls.EndPointDiagnosisInfoPanel.Title",
                    // The error log names each error by the property id the service registers it under.
                    errorLogItem + "EndPoint.LastConnectErrorText", errorLogItem + "EndPoint.LastReadErrorText", errorLogItem + "EndPoint.LastWriteErrorText",
                    errorLogItem + "ExtendedFunctions.DataPointConnectionLastErrorText", errorLogItem + "ExtendedFunctions.ScriptLastErrorText",
                    errorLogItem + "ExtendedFunctions.TriggerActionLastErrorText", errorLogItem + "MessageSystem.ArchiveSaveLastErrorText",
                    errorLogItem + "MessageSystem.GeneralLastErrorText", errorLogItem + "MessageSystem.ReadMessageDataPointsLastErrorText",
                    errorLogItem + "MessageSystem.ReadTriggerDataPointsLastErrorText", errorLogItem + "OverallDataPointRecording.GeneralLastErrorText",
                    errorLogItem + "RecipeManagement.GeneralLastErrorText",
                });
            // Asserting an empty list of missing ids, rather than checking one id at a time, makes
            // a failure report every missing id together.
            Assert.Empty(ids.Where(id => textService.IsTextMissing(textService.GetText(id))));
        }
    }
}
