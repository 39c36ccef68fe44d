using BrideVik.EndPointAdapter;

namespace BrideVik.Tests.AdapterHost
{
    /// <summary>
    /// The adapter feedback context, fixed to English so that message checks do not depend on a UI language.
    /// </summary>
    internal sealed class EnglishFeedback : EndPointAdapterFeedbackContext
    {
        public override string LanguageId => "en";
    }
}
