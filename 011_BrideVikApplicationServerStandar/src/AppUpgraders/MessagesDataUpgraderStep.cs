/*
 * Base for one message-data upgrade step, run only when the stored version is below
 * UpgradeToVersion; Execute changes the data in place.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using BrideVik.ApplicationServer.Interfaces;

    public abstract class MessagesDataUpgraderStep
    {
        protected MessagesDataUpgraderStep(Version upgradeTo)
        {
            this.UpgradeToVersion = upgradeTo;
        }

        public Version UpgradeToVersion { get; }

        public abstract void Execute(MessagesData data);
    }
}
