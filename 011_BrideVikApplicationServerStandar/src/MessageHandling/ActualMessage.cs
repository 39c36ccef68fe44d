using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.Shared.Portable;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
	/// <summary>Message with some additional information.</summary>
	public sealed class ActualMessage : INotifyPropertyChanged
	{
		[NotifyPropertyChangedInvocator]
		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>This event will be raised when some value of this <see cref="ActualMessage"/> has changed.</summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Object to synchronize access on member variables.</summary>
		private static readonly object m_LockObject = new object();
		private volatile bool m_IsAcknowledged;
		private volatile bool m_IsCleared;
		private volatile string m_AcknowledgedBy;
		/// <summary>see <see cref="SessionId"/></summary>
		private static long m_NextSessionId = 0;

		/// <summary>
		/// Initializes a new instance of <see cref="BrideVik.ApplicationServer.Standard.MessageHandling.ActualMessage"/> class.
		/// </summary>
		/// <param name="data"><see cref="MessageData"/></param>
		/// <param name="occurredOnUtc"><see cref="OccurredOnUtc"/></param>
		/// <param name="applicationContext"><see cref="Context"/></param>
		/// <param name="rawMessageTextParameters"><see cref="RawMessageTextParameters"/></param>
		/// <param name="dedicatedUserOrNull"><see cref="DedicatedUserOrNull"/></param>
		public ActualMessage(
			MessageData data, DateTime occurredOnUtc,
			string applicationContext, IEnumerable<string> rawMessageTextParameters,
			string dedicatedUserOrNull)
		{
			MessageData = data ?? throw new ArgumentNullException(nameof(data));
			// Set directly without an event. True matches what UpdateIsPending gives for a message
			// that is not cleared.
			IsPending = true;
			OccurredOnUtc = occurredOnUtc;
			SessionId = GetNextSessionId();
			Context = applicationContext;
			RawMessageTextParameters = rawMessageTextParameters;
			DedicatedUserOrNull = dedicatedUserOrNull;
			// The message is classified once, from its message id, and the result never changes.
			IsDiagnosisError = DiagnosisUtilities.IsDiagnosisErrorByErrorId(data.MessageId);
		}

		/// <summary>
		/// Gets a unique identifier of this <see cref="ActualMessage"/> object
		/// for this application launch.
		/// </summary>
		public long SessionId { get; }

		/// <summary>Gets date and time when occurred in UTC.</summary>
		public DateTime OccurredOnUtc { get; }

		/// <summary>Gets some fundamental data of the message.</summary>
		public MessageData MessageData { get; }

		/// <summary>Gets if this message has to be acknowledged by the user.</summary>
		public bool IsAcknowledgeRequired => IsAcknowledgeRequiredByUser(MessageData.AcknowledgeType);

		/// <summary>Gets the unique identifier of the messages in messages.txt due to the currently configured language.</summary>
		public long MessageId => MessageData.MessageId;

		/// <summary>
		/// Gets User name or empty string when not acknowledged or user name cannot be determined.
		/// </summary>
		public string AcknowledgedBy => m_AcknowledgedBy;

		/// <summary>Gets a value indicating whether this message is acknowledged.</summary>
		public bool IsAcknowledged => m_IsAcknowledged;

		/// <summary>
		/// Gets additional context information - depending of the application type
		/// this may be the HMI panel index or the PT screen name, or...
		/// </summary>
		public string Context { get; }

		/// <summary>
		/// Gets or sets the raw message text parameters that should be given with <see cref="MessageData.MessageTextParameters"/>
		/// to get the message with value. This is a collection of strings (i.e. expressions) of the
		/// same size as the <see cref="Interfaces.MessageData.MessageTextParameters"/>.
		///
		/// Due to the technique of e.g. the runtime application, the message text that matches message id can contain
		/// variables/expressions e.g. like "Data {1} has {2}." where 1 and 2 stand for indices into the collection of
		/// raw parameters (in a technological notation). And the raw parameters can be Jint expressions like
		/// "item.StringValue + ' count: ' + item.Count". Note item is NEVER null, item.StringValue matches the value of
		/// the current item: i.e. message index given with message text and item.Count is the number how often this message
		/// has occurred. Typical this is displayed in messages view tables and/or message log files.
		/// In contrast, using without messages.txt file (i.e. with message id) the message text will be simply be given by
		/// raw message text basically the same way like was done with PT Messages View Web.
		/// </summary>
		public IEnumerable<string> RawMessageTextParameters { get; set; }

		/// <summary>
		/// True when message has been determined as a diagnosis error, else false.
		/// When such a message is cleared, it is also set acknowledged in order to
		/// immediately remove it from the table display, too.
		/// </summary>
		public bool IsDiagnosisError { get; }

		/// <summary>Gets the user this message is dedicated to, or null.</summary>
		public string DedicatedUserOrNull { get; }

		/// <summary>
		/// Gets a value indicating whether this message still has to be acknowledged.
		/// </summary>
		public bool IsAcknowledgePending()
		{
			lock (this)
			{
				return IsAcknowledgeRequired && !m_IsAcknowledged;
			}
		}

		/// <summary>
		/// Set message as acknowledged, independently of other conditions.
		/// </summary>
		public void SetAcknowledged(string acknowledgedBy)
		{
			lock (this)
			{
				m_IsAcknowledged = true;
				m_AcknowledgedBy = acknowledgedBy;
				// Events are raised while lock(this) is held, so handlers run on the caller's
				// thread inside the lock.
				OnPropertyChanged(nameof(IsAcknowledged));
				OnPropertyChanged(nameof(AcknowledgedBy));
				UpdateIsPending();
			}
		}

		/// <summary>
		/// Method to set the acknowledging user without changing the remaining variables.
		/// </summary>
		public void RegisterAcknowledgedBy(string acknowledgedBy)
		{
			lock (this)
			{
				// Unlike SetAcknowledged, this raises no PropertyChanged and leaves IsAcknowledged
				// and IsPending untouched.
				m_AcknowledgedBy = acknowledgedBy;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the condition of the message is cleared, e.g. when
		/// this is part of an alarm, a value indicating whether the alarm is cleared.
		/// </summary>
		public bool IsCleared
		{
			get => m_IsCleared;
			set
			{
				lock (this)
				{
					// Assigning the same value does nothing, so there are no repeated
					// notifications and no repeated automatic acknowledgment.
					if (m_IsCleared != value)
					{
						m_IsCleared = value;
						OnPropertyChanged(nameof(IsCleared));
						UpdateIsPending();
						if (value && IsDiagnosisError)
						{
							// Passing the current AcknowledgedBy keeps the stored user unchanged.
							// SetAcknowledged runs UpdateIsPending again, so a cleared diagnosis
							// error that needs acknowledging stops being pending here. Taking
							// lock(this) again is allowed because Monitor locks are re-entrant on
							// the same thread.
							SetAcknowledged(AcknowledgedBy);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this message is pending.
		/// </summary>
		public bool IsPending { get; private set; }

		/// <summary>
		/// Get message information for each "column" of the UI message table.
		/// </summary>
		public string[] GetTableRowData()
		{
			lock (this)
			{
				// The column order is fixed: session id, time, message id, parameters, state,
				// acknowledged, user, context. AcknowledgedBy is null until a user name is set,
				// and Context may be null.
				return new List<string>
				{
					SessionId.ToString(CultureInfo.InvariantCulture),
					OccurredOnUtc.ToString(CultureInfo.InvariantCulture),
					MessageData.MessageId.ToString(CultureInfo.InvariantCulture),
					MessageDataPointsUtilities.BuildMessageTextParameters(RawMessageTextParameters),
					GetMessageStateType().ToString(),
					IsAcknowledged.ToString(CultureInfo.InvariantCulture),
					AcknowledgedBy,
					Context
				}.ToArray();
			}
		}

		/// <summary>
		/// Returns getMessageState value of javascript API.
		/// </summary>
		public MessageStateType GetMessageStateType()
		{
			// Acknowledgment does not affect this state; only the cleared flag does. The flag is
			// read without the lock.
			if (m_IsCleared)
			{
				return MessageStateType.Cleared;
			}
			return MessageStateType.Active;
		}

		private void UpdateIsPending()
		{
			var pending = true;
			if (m_IsCleared)
			{
				// A raised message is always pending. A cleared one stays pending only while a
				// required acknowledgment is missing. For example, cleared with
				// AcknowledgeableUser and not acknowledged gives true, and once acknowledged it
				// gives false. Cleared with any other acknowledge type gives false.
				pending = IsAcknowledgeRequired ? !m_IsAcknowledged : false;
			}
			if (pending != IsPending)
			{
				IsPending = pending;
				OnPropertyChanged(nameof(IsPending));
			}
		}

		private static bool IsAcknowledgeRequiredByUser(MessageAcknowledgeType acknowledgeType)
		{
			// Only these two types need a user. For any other type, IsAcknowledgePending is always
			// false and a cleared message stops being pending.
			return acknowledgeType == MessageAcknowledgeType.AcknowledgeableUser
				|| acknowledgeType == MessageAcknowledgeType.AcknowledgeableUserWithComment;
		}

		private static long GetNextSessionId()
		{
			lock (m_LockObject)
			{
				// Ids start at 1 and are shared by all instances through the static lock. They are
				// unique only within one process run.
				m_NextSessionId++;
				return m_NextSessionId;
			}
		}
	}
}
