namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using System.Collections.Generic;
    using BrideVik.ApplicationServer.Interfaces;
    using BrideVik.ApplicationServer.Standard.Annotations;

    public static class AccessControlDataUpgrader
    {
        public static AccessControlDataUpgradeResult Upgrade(
            AccessControlData data,
            [NotNull] PresentationData helperPresentationData)
        {
            if (data == null) { throw new ArgumentNullException("data"); }
            
            if (helperPresentationData == null) 
            {
                throw new ArgumentNullException("helperPresentationData"); 
            }

            var dataVersion = GetInterfaceVersion(data);

            var hasUpgradeOccurred = false;

            foreach (var upgrader in GetUpgraders())
            {
                if (dataVersion < upgrader.UpgradeToVersion)
                {
                    upgrader.Execute(data, helperPresentationData);
                    
                    hasUpgradeOccurred = true;
                }
            }

            if (hasUpgradeOccurred)
            {
                // A later call compares the steps against this stamped version instead of the old
                // one.
                data.AppManagerInterfaceVersion =
                    ApplicationServerUtilities.AppManagerInterfaceVersionAsString;

                return AccessControlDataUpgradeResult.Upgraded;
            }

            return AccessControlDataUpgradeResult.None;
        }

        #region Private Static Methods

        private static Version GetInterfaceVersion(AccessControlData version)
        {
            if (string.IsNullOrEmpty(version.AppManagerInterfaceVersion))
            {
                return new Version(1, 0, 0, 0);
            }

            return Version.Parse(version.AppManagerInterfaceVersion);
        }

        /// <summary>
        /// Order matters: Upgrade runs the qualifying steps in this array order, so each step sees
        /// the changes made by the steps before it.
        /// </summary>
        private static IEnumerable<AccessControlDataUpgraderStep> GetUpgraders()
        {
            return new AccessControlDataUpgraderStep[]
            {
                new AccessControlDataUpgrader_1_30_To_1_31(),
                new AccessControlDataUpgrader_1_31_To_1_32()
            };
        }

        #endregion
    }

    /// <summary>
    /// Base for one upgrade step. UpgradeToVersion is the version the step brings data to, and
    /// Upgrade runs Execute only when the stored version is lower.
    /// </summary>
    public abstract class AccessControlDataUpgraderStep
    {
        #region Constructors

        protected AccessControlDataUpgraderStep(Version upgradeTo)
        {
            UpgradeToVersion = upgradeTo;
        }

        #endregion

        #region Public Properties

        public Version UpgradeToVersion { get; }

        #endregion

        #region Public Abstract Methods

        public abstract void Execute(
            AccessControlData data,
            PresentationData helperPresentationData);

        #endregion
    }

    public class AccessControlDataUpgrader_1_30_To_1_31 :
        AccessControlDataUpgraderStep
    {
        public AccessControlDataUpgrader_1_30_To_1_31() : base(
            new Version(
                major: 1,
                minor: 31,
                build: 0,
                revision: 0))
        {
        }

        /// <summary>
        /// Sets every protected object with the AppInstance scope to AppInstanceSparedByAppRWResult
        /// and leaves other scopes untouched. A null data object or a null object list makes this a
        /// no-op.
        /// </summary>
        public override void Execute(
            AccessControlData data,
            PresentationData helperPresentationData)
        {
            // Upgrade existing "AppInstance" scope.
            if (data?.AccessProtectedObjects != null)
            {
                foreach (var objectData in data.AccessProtectedObjects)
                {
                    if (objectData.ObjectScope ==
                        AccessProtectedObjectScope.AppInstance)
                    {
                        objectData.ObjectScope =
                            AccessProtectedObjectScope.AppInstanceSparedByAppRWResult;
                    }
                }
            }
        }
    }
}
