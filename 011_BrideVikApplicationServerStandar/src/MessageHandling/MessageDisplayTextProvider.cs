/*
 * Turns a LogMessageJob into per-column display strings for message tables and archives.
 * GetFormattedColumnValue dispatches on the column type. It looks up message, class and group
 * display descriptions from the presentation data and localizes their text IDs through
 * PresentationDataAccess or the text service. The descriptions are cached per ID in three
 * dictionaries, each guarded by its own lock. The language can be switched at any time through
 * SetLanguageId, which swaps the access object used for later text lookups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrideVik.App;
using BrideVik.App.PresentationDataServices;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.Shared.Portable;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    /// <summary>
    /// Provides formatted and flattened message data to be used e.g. for archive entries.
    /// </summary>
    internal sealed class MessageDisplayTextProvider
    {
        #region Constructors

        /// <summary>
        /// presentationData and textService are required. Both are kept for the provider's
        /// lifetime, and presentationData is reused whenever the language changes.
        /// </summary>
        public MessageDisplayTextProvider(string languageId, [NotNull] PresentationData presentationData, [NotNull] ITextService textService)
        {
            if (presentationData == null) throw new ArgumentNullException("presentationData");
            if (textService == null) throw new ArgumentNullException("textService");

            m_PresentationData = presentationData;
            m_PresentationDataAccess = new PresentationDataAccess(presentationData, languageId, "en-en");
            m_TextService = textService;
            m_MessageDisplayDescriptions = new Dictionary<long, MessageDisplayDescription>();
            m_ClassDisplayDescriptions = new Dictionary<long, MessageClassDisplayDescription>();
            m_GroupDisplayDescriptions = new Dictionary<long, MessageGroupDisplayDescription>();
        }

        #endregion

        #region Public

        public string GetColumnHeaderText(MessageTableColumnType columnType)
        {
            // The header text ID is the enum name appended to a fixed prefix, so the Priority
            // column looks up "ApplicationServerStandard.MessageTableColumnType.Priority".
            return GetSystemText("ApplicationServerStandard.MessageTableColumnType." + columnType);
        }

        public string GetFormattedColumnValue(LogMessageJob job, MessageTableColumnType columnType, CultureInfo cultureInfo)
        {
            switch (columnType)
            {
                case MessageTableColumnType.TimeStamp:
                    // Time stamps are held in UTC and shown in the server's local time zone, using
                    // the culture's default date and time pattern.
                    return job.TimeStampUtc.ToLocalTime().ToString(cultureInfo);
                case MessageTableColumnType.Message:
                    return GetMessageText(job.MessageData, cultureInfo, job.RawMessageTextParameters);
                case MessageTableColumnType.MessageNumber:
                    return GetMessageNumber(job.MessageData).ToString(cultureInfo);
                case MessageTableColumnType.Priority:
                    // A message without a class, or whose class has no description, shows priority
                    // 0.
                    int priority = GetClassDescription(job.MessageData)?.Priority ?? 0;
                    return priority.ToString(cultureInfo);
                case MessageTableColumnType.MessageState:
                    return GetSystemText("ApplicationServerStandard.MessageStateType." + job.MessageStateType);
                case MessageTableColumnType.MessageClass:
                    return GetClassText(job.MessageData);
                case MessageTableColumnType.MessageGroup:
                    return GetGroupText(job.MessageData);
                case MessageTableColumnType.AcknowledgeState:
                    // The displayed acknowledge state is derived from the message's acknowledge
                    // type together with the job's acknowledged flag and state. It is then
                    // localized like the other enum columns.
                    var acknowledgeState = Shared.Portable.MessageUtilities.GetAcknowledgeState(job.MessageData.AcknowledgeType, job.IsAcknowledged, job.MessageStateType);
                    return GetSystemText("ApplicationServerStandard.AcknowledgeStateType." + acknowledgeState);
                case MessageTableColumnType.AcknowledgedBy:
                    // The acknowledged-by and context columns are passed through unlocalized and
                    // may be null.
                    return job.AcknowledgedBy;
                case MessageTableColumnType.Context:
                    return job.Context;
                default:
                    // Any column type not listed here throws instead of producing an empty cell.
                    throw new ArgumentOutOfRangeException(nameof(columnType), columnType, null);
            }
        }

        public void SetLanguageId(string languageId)
        {
            // Only the access object is replaced and the cached descriptions are kept. Texts
            // resolved from their text IDs afterwards use the new language.
            m_PresentationDataAccess = new PresentationDataAccess(m_PresentationData, languageId, "en-en");
        }
        #endregion

        #region Implementation

        public string GetSystemText(string textId)
        {
            // A null or empty ID yields null without querying the text service.
            if (string.IsNullOrEmpty(textId))
                return null;
            return m_TextService.GetUiStringByLanguage(m_PresentationDataAccess.LanguageId, textId);
        }

        /// <summary>
        /// <para>Gets formatted message text from <paramref name="message"/> and <paramref name="cultureInfo"/>, and additionally <paramref name="rawParameters"/>, if any.</para>
        /// </summary>
        string GetMessageText([NotNull] MessageData message, [NotNull] CultureInfo cultureInfo, IEnumerable<string> rawParameters = null)
        {
            if (message == null) throw new ArgumentNullException("message");
            if (cultureInfo == null) throw new ArgumentNullException("cultureInfo");

            var messageDisplayDescription = GetMessageDisplayDescription(message);
            string baseMessageText = messageDisplayDescription?.MessageTextId;
            var parameterFormats = messageDisplayDescription?.MessageParameterFormats;

            // A message with no description, or a description without a text ID, produces null
            // text.
            if (string.IsNullOrEmpty(baseMessageText))
                return null;

            // Without parameter formats, the localized text is returned as it is, even if raw
            // parameters were logged.
            if (!SharedUtilities.AnyAllowNull(parameterFormats))
                return m_PresentationDataAccess.GetText(baseMessageText, true);

            // Raw parameters are formatted per position by
            // MessageTextUtilities.GetFormattedMessageText, which decides how missing or
            // mismatched parameters are handled.
            return MessageTextUtilities.GetFormattedMessageText(m_PresentationDataAccess.GetText(baseMessageText, true), rawParameters?.ToArray(), parameterFormats?.ToArray(), cultureInfo);
        }

        string GetGroupText(MessageData message)
        {
            if (message.MessageGroupId == null)
                return null;

            string groupTextId;

            // The lock makes the check-then-add atomic. Two threads missing the same ID therefore
            // can't both call Add, which would throw on the duplicate key.
            lock (m_GroupDisplayDescriptions)
            {
                MessageGroupDisplayDescription messageGroupDisplayDescription;
                if (!m_GroupDisplayDescriptions.TryGetValue(message.MessageGroupId.Value, out messageGroupDisplayDescription))
                {
                    // A group that isn't found is cached as null too, so an unknown ID is searched
                    // in the configuration only once.
                    messageGroupDisplayDescription = m_PresentationDataAccess.GetMessagesDisplayConfiguration().MessageGroups?.FirstOrDefault(a => a.GroupId == message.MessageGroupId.Value);
                    m_GroupDisplayDescriptions.Add(message.MessageGroupId.Value, messageGroupDisplayDescription);
                }

                groupTextId = messageGroupDisplayDescription?.TextId;
            }

            // The text ID is read under the lock but localized after it, so the text lookup
            // doesn't hold the cache lock.
            if (!string.IsNullOrEmpty(groupTextId))
                return m_PresentationDataAccess.GetText(groupTextId, true);

            return null;
        }

        string GetClassText(MessageData message)
        {
            if (message.MessageClassId == null)
                return null;

            string classTextId = GetClassDescription(message)?.TextId;
            if (!string.IsNullOrEmpty(classTextId))
                return m_PresentationDataAccess.GetText(classTextId, true);
            return null;
        }

        long GetMessageNumber(MessageData messageData)
        {
            // An unknown message gets number 0.
            return GetMessageDisplayDescription(messageData)?.Number ?? 0;
        }

        MessageClassDisplayDescription GetClassDescription(MessageData message)
        {
            if (message.MessageClassId == null)
                return null;

            MessageClassDisplayDescription classDescription;

            lock (m_ClassDisplayDescriptions)
            {
                if (!m_ClassDisplayDescriptions.TryGetValue(message.MessageClassId.Value, out classDescription))
                {
                    // As with groups, a class that isn't found is stored as null. The
                    // configuration is searched at most once per class ID.
                    classDescription = m_PresentationDataAccess.GetMessagesDisplayConfiguration().MessageClasses?.FirstOrDefault(a => a.ClassId == message.MessageClassId.Value);
                    m_ClassDisplayDescriptions.Add(message.MessageClassId.Value, classDescription);
                }
            }
            return classDescription;
        }

        MessageDisplayDescription GetMessageDisplayDescription(MessageData message)
        {
            MessageDisplayDescription messageDisplayDescription;

            lock (m_MessageDisplayDescriptions)
            {
                if (!m_MessageDisplayDescriptions.TryGetValue(message.MessageId, out messageDisplayDescription))
                {
                    // Descriptions are keyed by MessageId. A lookup that finds nothing is stored
                    // as null and is never refreshed for the life of this provider.
                    messageDisplayDescription = m_PresentationDataAccess.GetMessagesDisplayConfiguration().Messages?.FirstOrDefault(a => a.MessageId == message.MessageId);
                    m_MessageDisplayDescriptions.Add(message.MessageId, messageDisplayDescription);
                }
            }
            return messageDisplayDescription;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Volatile, so a replacement made by SetLanguageId is seen by threads that are formatting
        /// concurrently, without taking a lock.
        /// </summary>
        volatile PresentationDataAccess m_PresentationDataAccess;

        readonly PresentationData m_PresentationData;
        readonly ITextService m_TextService;

        /// <summary>
        /// These caches of display descriptions by message, class and group ID only ever have
        /// entries added.
        /// </summary>
        readonly Dictionary<long, MessageDisplayDescription> m_MessageDisplayDescriptions;
        readonly Dictionary<long, MessageClassDisplayDescription> m_ClassDisplayDescriptions;
        readonly Dictionary<long, MessageGroupDisplayDescription> m_GroupDisplayDescriptions;

        #endregion
    }
}
