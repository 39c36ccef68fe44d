using System;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    /// <summary>
    /// This class upgrades the default <see cref="SystemErrorMessageDisplayConfigurationData" /> for <see cref="MessagesDisplayConfigurationData" />
    /// </summary>
    public class PresentationDataUpgrader1_34_To_1_35 : PresentationDataUpgraderStep
    {
        private PresentationData m_PresentationData;

        public PresentationDataUpgrader1_34_To_1_35() :
            base(new Version(1, 35, 0, 0))
        {
        }

        public override void Execute(PresentationData data)
        {
            // The data is kept in a field so the helper methods can reach it. Each instance
            // therefore holds the last data passed to Execute.
            m_PresentationData = data;

            AddSystemErrorMessageDisplayConfigurationData();
        }

        /// <summary>
        /// Creates <see cref="MessagesDisplayConfigurationData"/> if it is missing.
        /// Adds <see cref="SystemErrorMessageDisplayConfigurationData"/> to <see cref="MessagesDisplayConfigurationData"/>
        /// </summary>
        private void AddSystemErrorMessageDisplayConfigurationData()
        {
            // Create the actual data if it is missing, even if no settings are upgraded.
            if (m_PresentationData.MessagesDisplayConfiguration == null)
            {
                // Empty arrays rather than nulls keep later code from needing null checks on these
                // lists.
                m_PresentationData.MessagesDisplayConfiguration = new MessagesDisplayConfigurationData
                {
                    MessageClasses = new MessageClassDisplayDescription[0],
                    MessageGroups = new MessageGroupDisplayDescription[0],
                    Messages = new MessageDisplayDescription[0]
                };
            }

            // Now the actual upgrade can be done.
            // In this version the system messages are not by default shown in a dialog.
            m_PresentationData.MessagesDisplayConfiguration.SystemErrorMessageConfiguration = new SystemErrorMessageDisplayConfigurationData()
            {
                ShowDialogOnErrors = false,
                ShowAgainAfterMinutes = 1
            };
        }
    }
}
