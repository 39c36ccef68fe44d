/*
 * Works out a message's acknowledgement state from its class acknowledge type, its acknowledged
 * flag and its message state, and tests whether a log event value is set.
 */
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.Shared.Portable
{
	public static class MessageUtilities
	{
		public static AcknowledgeStateType GetAcknowledgeState(MessageAcknowledgeType messageClassAcknowledgeType, bool isAcknowledged, MessageStateType messageStateType)
		{
			// Only SingleAck and MultiAck classes take part in acknowledgement, and every other
			// type maps to None.
			if (messageClassAcknowledgeType == MessageAcknowledgeType.SingleAck || messageClassAcknowledgeType == MessageAcknowledgeType.MultiAck)
			{
				if (isAcknowledged)
				{
					return AcknowledgeStateType.Acknowledged;
				}
				else if (messageStateType == MessageStateType.Active && 
						 messageClassAcknowledgeType == MessageAcknowledgeType.SingleAck)
				{
					// This is reached only when the message is not yet acknowledged. An active
					// SingleAck message can be acknowledged, but a MultiAck message, or any
					// message that is not active, cannot.
					return AcknowledgeStateType.CanAcknowledge;
				}
				else
				{
					return AcknowledgeStateType.CannotAcknowledge;
				}
			}
			else
			{
				return AcknowledgeStateType.None;
			}
		}

		public static bool HasMessageLogs(MessageLogEvents events)
		{
			// This compares with None only, so any other value returns true.
			return events != MessageLogEvents.None;
		}
	}
}
