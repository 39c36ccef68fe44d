/*
 * Empty common base class shared by the trigger types.
 */
namespace BrideVik.ApplicationServer.Standard.Actions
{
    public abstract class TriggerBase
    {
        protected TriggerBase()
        {
        }
    }
}
