/*
 * Base for one endpoint-data upgrade step, run only when the stored interface version is below
 * UpgradeToVersion; Execute changes the data in place.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using BrideVik.ApplicationServer.Interfaces;
    using BrideVik.ApplicationServer.Standard.GlobalActions;

    public abstract class EndPointAccessDataUpgraderStep
    {
        protected EndPointAccessDataUpgraderStep(Version upgradeTo)
        {
            this.UpgradeToVersion = upgradeTo;
        }

        public Version UpgradeToVersion { get; }

        public abstract void Execute(EndPointAccessData data, IDataPointRecordingPersistenceSupport recordingPersistenceSupport);
    }
}
