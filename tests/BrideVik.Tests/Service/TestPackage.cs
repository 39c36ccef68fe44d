using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using BrideVik.ApplicationServer.Core.DomainLogic;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard;

namespace BrideVik.Tests.Service
{
    /// <summary>
    /// A small application package (zip of the package's XML files): application info, one end point on
    /// the Modbus device stand-in (adapter found in the core's "EndPoint Adapters"), two data points and
    /// a presentation, a role "Operator", a recording of "Plc.Speed", a message raised while "Plc.Running" is 1 (pushed to devices) and a recipe type
    /// "Bread" whose parameter loads into "Plc.Speed".
    /// </summary>
    internal static class TestPackage
    {
        /// <summary>
        /// The Modbus adapter as the build lays it out beside the service exe, laid out the same way beside
        /// the core loaded by the tests (the configuration service's adapter install copies with Windows'
        /// elevated cmd, which is not there under Mono).
        /// </summary>
        private static readonly Lazy<EndPointAdapterPackageDescriptionData> ModbusAdapter = new Lazy<EndPointAdapterPackageDescriptionData>(() =>
        {
            string layout = Path.Combine(RepositoryRoot(), "004_BrideVikApplicationServerCore", "bin",
#if DEBUG
                "Debug",
#else
                "Release",
#endif
                "EndPoint Adapters", "Modbus");
            string target = Path.Combine(CoreServices.EnvironmentService.EndPointAdaptersDirectory, "Modbus");
            foreach (string file in Directory.GetFiles(layout, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(target, file.Substring(layout.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
            }
            CoreServices.EndPointAdapterService.Refresh();
            return CoreServices.EndPointAdapterService.LoadAdapterDescriptionFromDirectory(layout);
        });

        private static string RepositoryRoot([CallerFilePath] string thisFile = "") =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", ".."));

        public static string Create(int modbusPort)
        {
            string directory = Path.Combine(Path.GetTempPath(), "package-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            PackageDataFilePersistence.SaveToDirectory(new ApplicationInfoData { ApplicationName = "Line", ApplicationId = "line", ApplicationVersion = "1.0.0.0", CreatedOn = DateTime.Now }, directory);
            var modbus = ModbusAdapter.Value;
            PackageDataFilePersistence.SaveToDirectory(new EndPointAccessData
            {
                Adapters = new[]
                {
                    new EndPointAdapterData
                    {
                        Name = "Plc", Address = "127.0.0.1", EndPointType = EndPointType.Adapter, PackageDescription = modbus,
                        Parameters = new[] { new NamedParameterData { Name = "CommunicationType", Value = "Tcp" }, new NamedParameterData { Name = "TcpPort", Value = modbusPort.ToString() } },
                        DataPoints = new[]
                        {
                            new DataPointData { Name = "Speed", Address = "H:10:INT", Type = DataPointDataType.ReadWrite, IsControlPinRequired = true },
                            new DataPointData { Name = "Running", Address = "C:3:BOOL", Type = DataPointDataType.Read },
                            new DataPointData { Name = "SpeedLog", Type = DataPointDataType.Table, AdditionalInfo = new DataPointRecordingData { RecordingDataPoint = "Plc.Speed", PersistenceId = "SpeedLog1", RecordingIntervalInSeconds = 1, MaxCacheSize = 100 } }
                        }
                    }
                }
            }, directory);
            PackageDataFilePersistence.SaveToDirectory(new PresentationData
            {
                Views = new ViewDescription[0],
                LanguageTexts = new[] { new LanguageTextData { LanguageId = "en-US", LanguageName = "English", Texts = new[] { new TextDescription { TextId = "T1", DisplayText = "Line running" } } } }
            }, directory);
            PackageDataFilePersistence.SaveToDirectory(new AccessControlData { Roles = new[] { new RoleData { Name = "Operator" } }, AccessProtectedObjects = new AccessProtectedObjectData[0] }, directory);
            PackageDataFilePersistence.SaveToDirectory(new MessagesData
            {
                AppManagerInterfaceVersion = ApplicationServerUtilities.AppManagerInterfaceVersionAsString,
                Messages = new[]
                {
                    new MessageData
                    {
                        Id = "M1", MessageId = 1, MessageClassId = 1, TextId = "T1", TextDescription = new StatusImageLabelTextDescription { TextId = "T1" }, DataPoint = "Plc.Running",
                        IsActiveCondition = ConditionType.Equal, CompareType = ConditionCompareType.Numeric, Parameter1 = "1", EvaluationRateInSeconds = 1,
                        AcknowledgeType = MessageAcknowledgeType.NotAcknowledgeable, ArchiveLogEvents = MessageLogEvents.Arrived, PushNotificationLogEvents = MessageLogEvents.Arrived
                    }
                }
            }, directory);
            PackageDataFilePersistence.SaveToDirectory(new RecipeTypesData
            {
                RecipeTypes = new[]
                {
                    new RecipeTypeData
                    {
                        Name = "Bread", Version = "1", EnableDatasetFolderManagement = true,
                        ParameterGroups = new[]
                        {
                            new RecipeTypeGroupData
                            {
                                Name = "Oven", StepType = RecipeTypeStepType.Fixed, StepCount = 1,
                                Parameters = new[] { new RecipeTypeParameterData { Name = "Speed", DefaultValue = "0", StepDetails = new[] { new RecipeTypeParameterStepDetailsData { LoadDataPoint = "Plc.Speed" } } } }
                            }
                        }
                    }
                }
            }, directory);

            string package = directory + ".zip";
            ZipFile.CreateFromDirectory(directory, package);
            Directory.Delete(directory, true);
            return package;
        }
    }
}
