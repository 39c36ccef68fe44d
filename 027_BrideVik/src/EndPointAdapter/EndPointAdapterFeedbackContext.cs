using System.Collections.Generic;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAdapter
{
    /// <summary>
    /// Default implementation of <see cref="IEndPointAdapterFeedbackContext"/>.
    /// </summary>
    public class EndPointAdapterFeedbackContext : IEndPointAdapterFeedbackContext
    {
        /// <summary>
        /// Contains all messages.
        /// </summary>
        private readonly List<string> m_Messages;

        /// <summary>
        /// Gets the messages.
        /// </summary>
        /// <value>
        /// The messages.
        /// </value>
        public IEnumerable<string> Messages
        {
            // Returns the live list, so callers can see messages added later.
            get { return m_Messages; }
        }
        /// <summary>
        /// Gets a message line containing all given <see cref="IEndPointAdapterFeedbackContext.Messages"/>.
        /// </summary>
        /// <value>
        /// The message line.
        /// </value>
        public string Message
        {
            get
            {
                // Null rather than an empty string when nothing was added, so callers can test for
                // any message at all; two messages "a" and "b" give "a; b".
                if (m_Messages.Count == 0)
                {
                    return null;
                }

                return string.Join("; ", m_Messages);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EndPointAdapterFeedbackContext"/> class.
        /// </summary>
        public EndPointAdapterFeedbackContext()
        {
            m_Messages = new List<string>();
        }

        /// <summary>
        /// Adds the message.
        /// </summary>
        /// <param name="message">The message.</param>
        public virtual void AddMessage(string message)
        {
            // Null and duplicate messages are kept as given.
            m_Messages.Add(message);
        }
        /// <summary>
        /// Gets the language id.
        /// </summary>
        /// <value>
        /// The language id.
        /// </value>
        public virtual string LanguageId
        {
            get
            {
                // Falls back to "en" when no UI text service or language is available, such as
                // outside the UI.
                if(TextService.UiInstance == null || TextService.UiInstance.CurrentLanguage == null)
                {
                    return "en";
                }

                return TextService.UiInstance.CurrentLanguage.Id;
            }
        }
    }
}
