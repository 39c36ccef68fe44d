/*
 * Defines a sealed trigger that adds no behavior and only forwards its construction arguments to
 * its base class.
 */
namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
    using Actions;
    using Annotations;
    using Interfaces;

    internal sealed class DataPointConditionTrigger : DataPointConditionTriggerBase
    {
        /// <summary>
        /// Both arguments are marked NotNull and are passed unchanged to the base constructor.
        /// </summary>
        public DataPointConditionTrigger([NotNull] TriggerData triggerData, [NotNull] ITriggerContext triggerContext)
            : base(triggerData, triggerContext)
        {
        }
    }
}
