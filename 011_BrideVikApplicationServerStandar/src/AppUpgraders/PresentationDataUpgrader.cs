/*
 * Brings stored presentation data up to the current interface version. GetUpgraders supplies the
 * steps in a fixed order, and Upgrade runs each one whose target version is above the stored
 * version. When at least one step ran, the current interface version string is written back. An
 * exception from any step is swallowed without tracing and reported as UpgradeError. Steps that
 * already ran keep their changes and the version string stays as it was, so a later call runs them
 * again.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using System.Collections.Generic;
    using BrideVik.ApplicationServer.Interfaces;

    public static class PresentationDataUpgrader
    {
        public static PresentationDataUpgradeResult Upgrade(PresentationData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Stays None when every step is at or below the stored version, and then the data is
            // not touched at all.
            PresentationDataUpgradeResult upgradeResult = PresentationDataUpgradeResult.None;

            // Outside the try, so a malformed version string throws to the caller instead of
            // becoming UpgradeError.
            Version interfaceVersion = GetInterfaceVersion(data);

            try
            {
                // Each step is compared with the version read before the loop, not with anything
                // earlier steps produced, so one call runs every pending step in sequence.
                foreach (var upgrader in GetUpgraders())
                {
                    // only upgrade the ones that are higher than the current version
                    if (interfaceVersion < upgrader.UpgradeToVersion)
                    {
                        upgrader.Execute(data);
                        upgradeResult = PresentationDataUpgradeResult.Upgraded;
                    }
                }
            }
            catch (Exception)
            {
                return PresentationDataUpgradeResult.UpgradeError;
            }

            // update application server interface version
            if (upgradeResult == PresentationDataUpgradeResult.Upgraded)
            {
                data.AppManagerInterfaceVersion = ApplicationServerUtilities.AppManagerInterfaceVersionAsString;
            }

            return upgradeResult;
        }

        internal static Version GetInterfaceVersion(PresentationData version)
        {
            if (string.IsNullOrEmpty(version.AppManagerInterfaceVersion))
            {
                return new Version(1, 0, 0, 0);
            }
            else
            {
                return Version.Parse(version.AppManagerInterfaceVersion);
            }
        }

        /// <summary>
        /// A new list is built on each call; the entries must stay in ascending order so that each
        /// step sees data already shaped by the steps before it.
        /// </summary>
        private static IEnumerable<PresentationDataUpgraderStep> GetUpgraders()
        {
            List<PresentationDataUpgraderStep> upgraders = new List<PresentationDataUpgraderStep>
                                                           {
                                                               new PresentationDataUpgrader1_0_To_1_2(),
                                                               new PresentationDataUpgrader1_2_To_1_3(),
                                                               new PresentationDataUpgrader1_5_To_1_6(),
                                                               new PresentationDataUpgrader1_8_To_1_9(),
                                                               new PresentationDataUpgrader1_12_To_1_13(),
                                                               new PresentationDataUpgrader1_15_To_1_16(),
                                                               new PresentationDataUpgrader1_16_To_1_17(),
                                                               new PresentationDataUpgrader1_17_To_1_18(),
                                                               new PresentationDataUpgrader1_20_To_1_21(),
                                                               new PresentationDataUpgrader1_22_To_1_23(),
                                                               new PresentationDataUpgrader1_26_To_1_27(),
                                                               new PresentationDataUpgrader1_27_To_1_28(),
                                                               new PresentationDataUpgrader1_28_To_1_29(),
                                                               new PresentationDataUpgrader1_30_To_1_31(),
                                                               new PresentationDataUpgrader1_31_To_1_33(),
                                                               new PresentationDataUpgrader1_33_To_1_34(),
                                                               new PresentationDataUpgrader1_34_To_1_35(),
                                                               new PresentationDataUpgrader1_35_To_1_40()
                                                           };

            return upgraders;
        }
    }
}
