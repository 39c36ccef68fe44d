/*
 * Tracks the delivery of one push notification: its id, message payload and send stage, plus a
 * table of UDP recipients recording whether each one confirmed receipt. SetUdpNotificationUsers
 * builds the table, and ConfirmReceived and UserRemoved update it. Each stage change stamps the
 * local time, which IsFallbackSendReady and HasDroppedNotifications compare against. All access to
 * the table and the stage locks on the instance itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.MessageHandling;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess {
	[DebuggerDisplay("{ToString()}")]
	public class PushNotification {

		/// <summary>
		/// Keyed by user name and null until SetUdpNotificationUsers runs; readers treat null as
		/// having no recipients.
		/// </summary>
		private Dictionary<string, UdpNotificationUser> m_UdpNotificationUsers;

		public long Id { get; private set; }

		public MessageData MessageData { get; private set; }

		public PushNotificationStageType PushNotificationStageType { get; private set; }

		public DateTime LastStageModification { get; private set; }

		public string DedicatedOperatorDevice { get; private set; }

		public MessageLogEventType? LogEventType { get; private set; }

		public DateTime TimeStampUtc { get; private set; }

        public IEnumerable<string> RawMessageTextParameters { get; private set; }

        public PushNotification(long id, MessageData messageData, string dedicatedDevice, MessageLogEventType? messageLogEventType, DateTime timeStampUtc, IEnumerable<string> rawMessageTextParameters) {
            if (messageData == null)
                throw new ArgumentNullException("messageData");

            Id = id;
            DedicatedOperatorDevice = dedicatedDevice;
            // LastStageModification keeps its default value until the first
            // ChangePushNotificationStageType call.
            PushNotificationStageType = PushNotificationStageType.NotSend;
            MessageData = messageData;
            LogEventType = messageLogEventType;
            TimeStampUtc = timeStampUtc;
            this.RawMessageTextParameters = rawMessageTextParameters;
        }

        public void UserRemoved(string removedUser) {

			lock (this) {
				if (m_UdpNotificationUsers != null)
					m_UdpNotificationUsers.Remove(removedUser);
			}
		}

		public void SetUdpNotificationUsers(IEnumerable<string> users) {
			
			lock (this) {
				// Replaces any earlier table, so confirmations already recorded are discarded.
				m_UdpNotificationUsers = new Dictionary<string, UdpNotificationUser>();

				if (users.AnyAllowNull()) {

					foreach (var user in users) {

						// With no dedicated device every user is added; otherwise only the user
						// equal to it. A repeated name in users makes Add throw.
						if (String.IsNullOrEmpty(DedicatedOperatorDevice) || user == DedicatedOperatorDevice) {
							m_UdpNotificationUsers.Add(user, new UdpNotificationUser(user));
						}
					}
				}
			}
		}

		public void ConfirmReceived(string userName) {

			lock (this) {
				if (m_UdpNotificationUsers != null) {
					if (m_UdpNotificationUsers.ContainsKey(userName))
						m_UdpNotificationUsers[userName].IsReceiveConfirmed = true;
				}
			}
		}

		/// <summary>
		/// Yields true only for a listed user who has not confirmed; a null table or an unknown
		/// user both give false.
		/// </summary>
		internal bool IsReceiveUnconfirmed(string userName) {

			lock (this) {
				if (m_UdpNotificationUsers != null) {
					if (m_UdpNotificationUsers.ContainsKey(userName))
						return m_UdpNotificationUsers[userName].IsReceiveConfirmed == false;
				} else {
					return false;
				}
			}

			return false;
		}

		public IEnumerable<UdpNotificationUser> GetReceiveUnconfirmedUsers() {

			lock (this) {

				if (m_UdpNotificationUsers.AnyAllowNull()) {
					// Copied into a list inside the lock, so callers iterate a snapshot rather
					// than the live table.
					return m_UdpNotificationUsers.Values.Where(a => a.IsReceiveConfirmed == false).Select(a => a).ToList();
				} else {
					return new List<UdpNotificationUser>();
				}
			}
		}

		public void ChangePushNotificationStageType(PushNotificationStageType newStageType) {

			lock (this) {
				PushNotificationStageType = newStageType;
				// Local time, which matches the DateTime.Now comparisons in the two checks below.
				LastStageModification = DateTime.Now;
			}
		}

		public bool IsFallbackSendReady() {
			lock (this) {
				// True only in the Send stage once more than 20 seconds have passed; a stage
				// changed at 12:00:00 qualifies only after 12:00:20.
				if (PushNotificationStageType == PushNotificationStageType.Send && DateTime.Now - LastStageModification > new TimeSpan(0, 0, 0, 20))
					return true;
			}

			return false;
		}

        public bool HasDroppedNotifications()
        {

            lock (this)
            {

                if (!m_UdpNotificationUsers.AnyAllowNull())
                    return false;

                // Any stage other than NotSend counts, so later stages also report drops when a
                // user is still unconfirmed more than 5 seconds after the last stage change.
                if (PushNotificationStageType != PushNotificationStageType.NotSend)
                {
                    if (m_UdpNotificationUsers.Values.Any(a => a.IsReceiveConfirmed == false)
                        && DateTime.Now - LastStageModification > new TimeSpan(0, 0, 0, 5))
                        return true;
                }
            }

            return false;
        }

        public override string ToString() {
			// TimeStampUtc is converted to local time for display.
			return "PushNotification" + String.Format("{0}: {1} ({2}); DedicatedUser={3}; ", TimeStampUtc.ToLocalTime(), MessageData.TextDescription.TextId, LogEventType, DedicatedOperatorDevice);
		}
	}
}
