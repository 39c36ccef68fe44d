/*
 * Converts each view's initialization data points into a display-action trigger that runs when
 * that view is shown and sets each listed data point to its constant value. Execute stores the
 * presentation data in a field and then calls UpgradeTriggers. UpgradeTriggers walks the views and
 * asks CreateTrigger for one trigger per view that has at least one initialization entry. It then
 * writes the collected triggers into a new DisplayActions object. The InitializationDataPoints
 * arrays themselves are left in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    /// <summary>
    /// This class replaces view property "InitializationDataPoints" by adding actions that handle
    /// setting data points when view get initialized.
    /// </summary>
    public class PresentationDataUpgrader1_33_To_1_34 : PresentationDataUpgraderStep
    {
        private PresentationData m_PresentationData;

        public PresentationDataUpgrader1_33_To_1_34() :
            base(new Version(1, 34, 0, 0))
        {
        }

        public override void Execute(PresentationData data)
        {
            m_PresentationData = data;

            UpgradeTriggers();
        }

        /// <summary>
        /// Creates view trigger actions from view initialization data points.
        /// </summary>
        private void UpgradeTriggers()
        {
            var views = m_PresentationData.Views;
            if (views == null)
            {
                // A null view list is treated as empty, so DisplayActions is still replaced, with
                // an object holding zero triggers.
                views = new ViewDescription[0];
            }

            var triggers = new List<TriggerData>();
            foreach (var viewDescription in views)
            {
                var initializationValues = viewDescription.InitializationDataPoints;
                // The null-conditional comparison is false both for a null array and for a
                // zero-length one, so neither kind of view gets a trigger.
                if (initializationValues?.Length > 0)
                {
                    var trigger = CreateTrigger(viewDescription);
                    triggers.Add(trigger);
                }
            }

            // Any DisplayActions already present is overwritten, not merged with the new triggers.
            m_PresentationData.DisplayActions = new DisplayActionsData
            {
                Triggers = triggers.ToArray()
            };
        }

        /// <summary>
        /// Create <see cref="TriggerData"/> from <see cref="ViewDescription"/> initialization.
        /// </summary>
        /// <param name="view">View from where the trigger is created.</param>
        /// <returns>Created trigger.</returns>
        private TriggerData CreateTrigger(ViewDescription view)
        {
            TriggerData trigger = new TriggerData
            {
                TriggerType = TriggerType.ViewEvent,
                ViewEventType = TriggerViewEventType.OnShow,
                ViewId = view.ViewId
            };

            var actions = new List<TriggerActionData>();
            foreach (var dataPointSettings in view.InitializationDataPoints)
            {
                var dataPoint = dataPointSettings.DataPoint;
                var value = dataPointSettings.Value;
                // Entries with a null or empty data point name are skipped; if every entry is
                // skipped, the trigger is still returned with an empty Actions array.
                if (!string.IsNullOrEmpty(dataPoint))
                {
                    var action = new TriggerActionData
                    {
                        ActionType = TriggerActionType.SetDataPoint,
                        SetDataPointConfigurationMode = ConfigurationMode.Constant,
                        SourceConstantValue = value,
                        DestinationDataPoint = dataPoint
                    };

                    actions.Add(action);
                }
            }

            trigger.Actions = actions.ToArray();

            return trigger;
        }
    }
}
