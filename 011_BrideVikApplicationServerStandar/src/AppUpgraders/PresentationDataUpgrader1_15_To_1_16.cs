/*
 * Sets InitialMaxRowRount to 25 on every message list panel of every view, skipping null view or
 * panel collections. The value is written unconditionally, so any value already present is
 * overwritten.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using BrideVik.ApplicationServer.Interfaces;

    public class PresentationDataUpgrader1_15_To_1_16 : PresentationDataUpgraderStep
    {
        public PresentationDataUpgrader1_15_To_1_16() : base(new Version(1, 16, 0, 0))
        {
        }

        public override void Execute(PresentationData data)
        {
            if (data.Views != null)
            {
                // iterate through all views
                foreach (var view in data.Views)
                {
                    // view message list elements
                    if (view.MessageListPanels != null)
                    {
                        foreach (var panel in view.MessageListPanels)
                        {
                            // configure initial max row count setting
                            panel.InitialMaxRowRount = 25; // default
                        }
                    }
                }
            }
        }
    }
}
