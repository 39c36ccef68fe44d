/*
 * Brings stored endpoint access data up to the current interface version. The stored version
 * string is parsed, and each registered step whose target is above it runs in list order. When at
 * least one step ran, the data is stamped with the current interface version string and Upgraded
 * is returned. Any exception from a step is traced and reported as UpgradeErrors; the data may
 * then be partly changed and keeps its old version string.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using System.Collections.Generic;
    using BrideVik.ApplicationServer.Interfaces;
    using BrideVik.ApplicationServer.Standard.Annotations;
    using BrideVik.ApplicationServer.Standard.GlobalActions;

    public static class EndPointAccessDataUpgrader
    {
        public static EndPointAccessDataUpgradeResult Upgrade(EndPointAccessData data, [NotNull] IDataPointRecordingPersistenceSupport recordingPersistenceSupport)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (recordingPersistenceSupport == null)
            {
                throw new ArgumentNullException(nameof(recordingPersistenceSupport));
            }

            // Runs outside the try, so a malformed version string throws to the caller.
            Version interfaceVersion = GetInterfaceVersion(data);

            bool result = false;
            try
            {
                foreach (var upgrader in GetUpgraders())
                {
                    // only upgrade the ones that are higher than the current version
                    if (interfaceVersion < upgrader.UpgradeToVersion)
                    {
                        upgrader.Execute(data, recordingPersistenceSupport);
                        result = true;
                    }
                }
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                return EndPointAccessDataUpgradeResult.UpgradeErrors;
            }

            // update application server interface version
            if (result)
            {
                data.AppManagerInterfaceVersion = ApplicationServerUtilities.AppManagerInterfaceVersionAsString;
                return EndPointAccessDataUpgradeResult.Upgraded;
            }
            else
            {
                return EndPointAccessDataUpgradeResult.None;
            }
        }
        private static Version GetInterfaceVersion(EndPointAccessData version)
        {
            if (string.IsNullOrEmpty(version.AppManagerInterfaceVersion))
            {
                // A missing version means the oldest format, so every step runs.
                return new Version(1, 0, 0, 0);
            }
            else
            {
                return Version.Parse(version.AppManagerInterfaceVersion);
            }
        }

        /// <summary>
        /// List order is execution order and must stay ascending by target version.
        /// </summary>
        private static IEnumerable<EndPointAccessDataUpgraderStep> GetUpgraders()
        {
            List<EndPointAccessDataUpgraderStep> upgraders = new List<EndPointAccessDataUpgraderStep>
                                                               {
                                                                   new EndPointAccessDataUpgrader_33_To_1_34()
                                                               };
            return upgraders;
        }
    }
}
