namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BrideVik.ApplicationServer.Interfaces;

    public static class MessagesDataUpgrader
    {
        public enum UpgradeResult
        {
            None,
            Upgraded
        }

        public static UpgradeResult Upgrade(MessagesData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            Version interfaceVersion = GetInterfaceVersion(data);

            bool result = false;
            foreach (var upgrader in GetUpgraders().ToArray())
            {
                // only upgrade the ones that are higher than the current version
                if (interfaceVersion < upgrader.UpgradeToVersion)
                {
                    upgrader.Execute(data);
                    result = true;
                }
            }

            // update application server interface version
            if (result)
            {
                data.AppManagerInterfaceVersion = ApplicationServerUtilities.AppManagerInterfaceVersionAsString;
                return UpgradeResult.Upgraded;
            }
            else
            {
                return UpgradeResult.None;
            }
        }
        /// <summary>
        /// A malformed version string makes Version.Parse throw.
        /// </summary>
        internal static Version GetInterfaceVersion(MessagesData version)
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

        private static IEnumerable<MessagesDataUpgraderStep> GetUpgraders()
        {
            List<MessagesDataUpgraderStep> upgraders = new List<MessagesDataUpgraderStep>
                                                       {
                                                           new MessagesDataUpgrader_1_0_To_1_19(),
                                                           new MessagesDataUpgrader_1_22_To_1_23(),
                                                           new MessagesDataUpgrader_1_30_To_1_31()
                                                       };
            return upgraders;
        }
    }
}
