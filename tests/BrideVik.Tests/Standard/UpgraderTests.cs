/*
 * Checks the configuration upgraders. Each takes data saved under an older interface version,
 * rewrites it in place, stamps the current version and returns Upgraded. Where a test calls it
 * again, the second call returns None. The tests build small data objects by hand with only the
 * fields each upgrade step reads, run the upgrader, then inspect references taken before the call,
 * because the upgrade changes those objects in place. The endpoint test also runs an upgraded
 * expression through a real local cache to show the generated script yields the old expression's
 * result. The presentation tests cover separate version steps, one of them called directly.
 */
using System.IO;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard;
using BrideVik.ApplicationServer.Standard.AppUpgraders;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.GlobalActions;
using BrideVik.ApplicationServer.Standard.LocalDataPoints;
using Xunit;

namespace BrideVik.Tests.Standard
{
    public class UpgraderTests
    {
        /// <summary>
        /// Every upgrader is expected to stamp exactly this version string.
        /// </summary>
        private static readonly string Current = ApplicationServerUtilities.AppManagerInterfaceVersionAsString;

        [Fact]
        public void EndPointAccessDataGetsScriptsAndRecordingIds()
        {
            string directory = StandardTestEndPoint.NewDirectory();
            var persistence = new RecordingPersistenceSupport(directory);
            // The recording file must exist before the upgrade, which writes the persistence id
            // into it.
            Directory.CreateDirectory(persistence.RecordingsDirectory);
            string recordingFile = Path.Combine(persistence.RecordingsDirectory, "Log.xml");
            // No persistenceId attribute yet; the upgrade adds one equal to the full data point
            // name.
            File.WriteAllText(recordingFile, "<Recordings fullDataPointName=\"Plc.Log\" />");
            var local = StandardTestEndPoint.CreateLocalData("TempA", "50", "TempB", "70");
            // An expression over two local points. With 50 and 70 it must give 50 + 70 * 2 = 190,
            // which also checks that operator precedence survives the conversion to a script.
            local.DataPoints = local.DataPoints.Concat(new[] { new DataPointData { Name = "Oven", Type = DataPointDataType.Read, IsExpression = true, Address = "[Local.TempA] + [Local.TempB] * 2" } }).ToArray();
            var data = new EndPointAccessData
            {
                AppManagerInterfaceVersion = "1.33.0.0",
                Adapters = new[]
                {
                    new EndPointAdapterData
                    {
                        Name = "Plc",
                        DataPoints = new[]
                        {
                            new DataPointData { Name = "Sum", IsExpression = true, Address = "[Plc.A] + [Plc.B]" },
                            new DataPointData { Name = "Log", Recording = new DataPointRecordingData { RecordingDataPoint = "Plc.A" } },
                        },
                    },
                    local,
                },
            };

            Assert.Equal(EndPointAccessDataUpgradeResult.Upgraded, EndPointAccessDataUpgrader.Upgrade(data, persistence));

            Assert.Equal(Current, data.AppManagerInterfaceVersion);
            var script = Assert.IsType<ScriptDataPointInfo>(data.Adapters[0].DataPoints[0].AdditionalInfo);
            // Bracketed names become in-parameters in order of appearance, and the script refers
            // to them as p1, p2 and so on.
            Assert.Equal(new[] { "Plc.A", "Plc.B" }, script.ReadScript.InParameters.Select(a => a.DataPoint));
            Assert.Equal("return p1 + p2;", script.ReadScript.Script);
            // A recording without a PersistenceId gets its full data point name, Plc.Log.
            Assert.Equal("Plc.Log", Assert.IsType<DataPointRecordingData>(data.Adapters[0].DataPoints[1].AdditionalInfo).PersistenceId);
            Assert.Contains("persistenceId=\"Plc.Log\"", File.ReadAllText(recordingFile));
            // A second run finds the current version and changes nothing.
            Assert.Equal(EndPointAccessDataUpgradeResult.None, EndPointAccessDataUpgrader.Upgrade(data, persistence));

            // The upgraded expression computes with its inputs' numbers.
            using (var storage = new LocalDataPointPersistenceStorage(new LocalDataPointContext(directory)))
            {
                var cache = StandardTestEndPoint.CreateCache(directory, local, storage, new GlobalScriptFunctionData[0], new DiagnosisAccess(), out var endPoint);
                // The read goes through the cache, so the script runs on the local values 50 and
                // 70.
                Assert.Equal("190", new SpecificSimpleValueTagServiceAccess(cache).ReadValues(new[] { "Local.Oven" })[0].Value);
                cache.Dispose();
                endPoint.Dispose();
            }
        }

        [Fact]
        public void MessagesDataGetsTextDescriptionsAndIds()
        {
            // Each TextId moves into a TextDescription, and messages are numbered from 1 in array
            // order.
            var data = new MessagesData { Messages = new[] { new MessageData { TextId = "T1" }, new MessageData { TextId = "T2" } } };

            Assert.Equal(MessagesDataUpgrader.UpgradeResult.Upgraded, MessagesDataUpgrader.Upgrade(data));

            Assert.Equal(Current, data.AppManagerInterfaceVersion);
            Assert.Equal("T2", data.Messages[1].TextDescription.TextId);
            Assert.Equal(new long[] { 1, 2 }, data.Messages.Select(a => a.MessageId));
            Assert.Equal(MessagesDataUpgrader.UpgradeResult.None, MessagesDataUpgrader.Upgrade(data));
        }

        [Fact]
        public void AccessControlOfAReferencedViewMovesToItsContainer()
        {
            // View V1 embeds view V2 through reference Ref1.
            var reference = new ViewReferenceDescription { Id = "Ref1", ViewId = "V2" };
            var presentation = new PresentationData
            {
                Views = new[]
                {
                    new ViewDescription { ViewId = "V1", ViewElements = new ILayoutPanelElementDescription[] { reference } },
                    new ViewDescription { ViewId = "V2", ViewElements = new ILayoutPanelElementDescription[0] },
                },
            };
            // An access rule from an older version on V2, the view that Ref1 points at.
            var data = new AccessControlData
            {
                AppManagerInterfaceVersion = "1.31.0.0",
                AccessProtectedObjects = new[] { new AccessProtectedObjectData { ObjectScope = AccessProtectedObjectScope.HmiView, ObjectId = "V2", GrantedRoles = new[] { "Admin" } } },
            };

            Assert.Equal(AccessControlDataUpgradeResult.Upgraded, AccessControlDataUpgrader.Upgrade(data, presentation));

            Assert.Equal(Current, data.AppManagerInterfaceVersion);
            // The original rule stays at index 0 but now guards V2 as a container. A copy for the
            // reference, with the same roles, is appended at index 1.
            Assert.Equal(AccessProtectedObjectScope.HmiViewContainer, data.AccessProtectedObjects[0].ObjectScope);
            var moved = data.AccessProtectedObjects[1];
            Assert.Equal(AccessProtectedObjectScope.HmiView, moved.ObjectScope);
            Assert.Equal("Ref1", moved.ObjectId);
            Assert.Equal(new[] { "Admin" }, moved.GrantedRoles);
        }

        [Fact]
        public void PresentationDataFromFirstVersionReachesCurrentVersion()
        {
            // No version and only the fields the earliest format had, so every step from the first
            // one runs.
            var data = new PresentationData
            {
                LanguageTexts = new[] { new LanguageTextData { LanguageId = "en-US", Texts = new TextDescription[0] } },
                Views = new[]
                {
                    new ViewDescription
                    {
                        Id = "V1", IsRootView = true, ItemAppearances = new ItemAppearanceDescription[0],
                        MessageListPanels = new[] { new MessageListPanelDescription { Id = "P1", ItemAppearances = new ItemAppearanceDescription[0], MessageList = new MessageListDescription { DataPoint = "Msg.ActualMessages" } } },
                    },
                },
            };
            // Kept before upgrading so the checks below see the same panel object rewritten in
            // place.
            var panel = data.Views[0].MessageListPanels[0];

            Assert.Equal(PresentationDataUpgradeResult.Upgraded, PresentationDataUpgrader.Upgrade(data));

            Assert.Equal(Current, data.AppManagerInterfaceVersion);
            // The message list's data point moves onto the panel, and the initial row count is
            // filled in as 25.
            Assert.Equal("Msg.ActualMessages", panel.DataPoint);
            Assert.Equal(25, panel.InitialMaxRowRount);
            Assert.NotEmpty(panel.LayoutElements);
            Assert.NotEmpty(data.DefaultItemAppearances);
            Assert.Equal(PresentationDataUpgradeResult.None, PresentationDataUpgrader.Upgrade(data));
        }

        [Fact]
        public void MessageListDetailColumnFollowsTheMessageColumn()
        {
            // With a detail entry in use, the panel gets two layout elements, with the detail
            // column placed right after the message column at position 1.
            var panel = new MessageListPanelDescription { Id = "P1", ItemAppearances = new ItemAppearanceDescription[0], MessageList = new MessageListDescription { DataPoint = "Msg.ActualMessages", IsDetailEntryUsed = true } };
            var data = new PresentationData { Views = new[] { new ViewDescription { Id = "V1", IsRootView = true, ItemAppearances = new ItemAppearanceDescription[0], MessageListPanels = new[] { panel } } } };

            Assert.Equal(PresentationDataUpgradeResult.Upgraded, PresentationDataUpgrader.Upgrade(data));

            Assert.Equal(new[] { 0, 1 }, panel.LayoutElements.Select(a => a.PositionIndex));
        }

        [Fact]
        public void GridColumnsOfA1_20PanelShareTheWidth()
        {
            // One row with two columns; upgrading from 1.20 must give every column a Star unit so
            // they share the width.
            var panel = new StatusControlPanelDescription { Id = "P1", ItemAppearances = new ItemAppearanceDescription[0], TextDescription = new StatusImageLabelTextDescription(), BorderDescription = new BorderDescription(), LayoutElementDescription = new LayoutElementDescription(), LayoutContainerDescription = new LayoutContainerDescription { RowCount = 1, ColumnCount = 2 } };
            var data = new PresentationData { AppManagerInterfaceVersion = "1.20.0.0", Views = new[] { new ViewDescription { Id = "V1", ItemAppearances = new ItemAppearanceDescription[0], StatusControlPanels = new[] { panel } } } };

            Assert.Equal(PresentationDataUpgradeResult.Upgraded, PresentationDataUpgrader.Upgrade(data));

            Assert.All(panel.LayoutContainerDescription.ColumnDefinitions, a => Assert.Equal(LayoutGridUnitType.Star, a.GridUnitType));
        }

        [Fact]
        public void A1_26PanelWithViewReferencesMovesOnceAndKeepsItsElementOrder()
        {
            // Local factory that gives each element the border and layout descriptions the step
            // reads.
            StatusDisplayElementDescription Element(int position) => new StatusDisplayElementDescription { PositionIndex = position, BorderDescription = new BorderDescription(), LayoutElementDescription = new LayoutElementDescription() };
            var controls = new StatusControlPanelDescription { Id = "P1", BorderDescription = new BorderDescription(), StatusDisplayElements = new[] { Element(0), Element(1) } };
            var reference = new ViewReferenceDescription { Id = "R1", PositionIndex = 2, BorderDescription = new BorderDescription(), LayoutElementDescription = new LayoutElementDescription() };
            // The message panel sits at position 3 and holds a view reference at position 2.
            var messages = new MessageListPanelDescription { Id = "M1", PositionIndex = 3, BorderDescription = new BorderDescription(), LayoutElementDescription = new LayoutElementDescription(), StatusDisplayElements = new[] { Element(0), Element(1) }, ViewReferences = new[] { reference } };
            var data = new PresentationData { Views = new[] { new ViewDescription { Id = "V1", StatusControlPanels = new[] { controls }, MessageListPanels = new[] { messages } } } };

            // Calls the single 1.26 to 1.27 step directly, without the version dispatch of
            // Upgrade.
            new PresentationDataUpgrader1_26_To_1_27().Execute(data);

            // Moving the message panel once leaves it out of the view's top-level elements.
            Assert.DoesNotContain(messages, data.Views[0].ViewElements);
            // Each panel's two elements keep their order as flow indexes 0 and 1.
            Assert.Equal(new[] { 0, 1 }, controls.LayoutElements.Select(a => a.LayoutElementDescription.FlowIndex));
            Assert.Equal(new[] { 0, 1 }, messages.LayoutElements.Select(a => a.LayoutElementDescription.FlowIndex));
        }

        [Fact]
        public void A1_30TemplateKeepsItsDisabledTransparencyOverride()
        {
            // The 0.5 override set on the enabled/disabled description must end up in one of the
            // template's item appearances.
            var template = new StatusTemplateElementDescription { Id = "T1", EnabledDisabledDescription = new EnabledDisabledDescription { DataPoint = "Plc.On", DisabledTransparencyOverride = 0.5 }, ControlPanelDescription = new StatusControlPanelDescription() };
            var data = new PresentationData { AppManagerInterfaceVersion = "1.30.0.0", DefaultItemAppearances = new ItemAppearanceDescription[0], Views = new[] { new ViewDescription { Id = "V1", ViewElements = new ILayoutPanelElementDescription[] { template } } } };

            Assert.Equal(PresentationDataUpgradeResult.Upgraded, PresentationDataUpgrader.Upgrade(data));

            // Appearances without effects are skipped by the null-conditional check.
            Assert.Contains(template.ItemAppearances, a => a.Effects?.DisabledTransparencyOverride == 0.5);
        }

        [Fact]
        public void A1_30ViewReferenceDisabledTransparencyOverrideMovesIntoOneAppearancePerType()
        {
            var reference = new ViewReferenceDescription { Id = "R1", EnabledDisabledDescription = new EnabledDisabledDescription { DataPoint = "Plc.On", DisabledTransparencyOverride = 0.5 } };
            var data = new PresentationData { AppManagerInterfaceVersion = "1.30.0.0", DefaultItemAppearances = new ItemAppearanceDescription[0], Views = new[] { new ViewDescription { Id = "V1", ViewElements = new ILayoutPanelElementDescription[] { reference } } } };

            Assert.Equal(PresentationDataUpgradeResult.Upgraded, PresentationDataUpgrader.Upgrade(data));

            // Exactly two appearances carry the 0.5 override, one per type, in this order.
            Assert.Equal(new[] { ItemAppearanceType.ViewReference, ItemAppearanceType.ViewReferenceViewTitle }, reference.ItemAppearances.Where(a => a.Effects?.DisabledTransparencyOverride == 0.5).Select(a => a.ItemAppearanceType).ToArray());
        }

        [Fact]
        public void A1_31ViewWithoutElementsIsUpgraded()
        {
            // A view with no element arrays at all must still upgrade and report Upgraded.
            var data = new PresentationData { AppManagerInterfaceVersion = "1.31.0.0", Views = new[] { new ViewDescription { Id = "V1" } } };

            Assert.Equal(PresentationDataUpgradeResult.Upgraded, PresentationDataUpgrader.Upgrade(data));
        }
    }
}
