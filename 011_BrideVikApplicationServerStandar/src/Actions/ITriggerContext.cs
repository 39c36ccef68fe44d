/*
 * The queue that both trigger types call to hand over their trigger data.
 */
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.Actions
{
    public interface ITriggerContext
    {
        void QueueExcecute(TriggerData triggerData);
    }
}
