/*
 * Watches configured message trigger data points on a background thread and raises
 * MessageEventOccurred with Raised or Cleared each time a trigger's state is updated. Start builds
 * one trigger per message whose data point is known, then starts Run, which calls UpdateTriggers
 * about once per second; TryUpdateHighPriorityTriggersNowAsync can force an extra pass. Each pass
 * reads the due trigger points in one batch, lets each trigger evaluate itself, reads the message
 * text parameters and context value, raises the events and writes acknowledge bits for ContextPlus
 * messages. Operator device list and role changes are only queued by event handlers and applied at
 * the end of each pass. Dispose cancels the token and sets the finished event to end the loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.OperatorDevices;
using BrideVik.ApplicationServer.Standard.ScriptDataPoints;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
	public sealed class MessageEventListener : IMessageEventListener, IDisposable
	{
		/// <summary>
		/// Raised while UpdateTriggers holds lock(this), either on the Run thread or on the thread
		/// pool thread of a forced update.
		/// </summary>
		public event EventHandler<MessageEventOccurredEventArgs> MessageEventOccurred;

		/// <summary>
		/// Created in Start under lock(this) and also used as its own lock when triggers are
		/// filtered, added or removed.
		/// </summary>
		private List<MessageEventTrigger> m_MessageEventTriggers;

		/// <summary>
		/// Queues filled by the device event handlers and emptied by ManageMessageEventTriggers;
		/// both lists are guarded by m_AddRemoveOperatorDeviceLock.
		/// </summary>
		private List<IOperatorDevice> m_AddedOperatorDevices;
		private List<IOperatorDevice> m_RemovedOperatorDevices;

		private readonly object m_AddRemoveOperatorDeviceLock = new object();

		private MessagesData m_MessagesData;
		private IReadOnlyDictionary<string, DataPointInfo> m_DataPointInfos;
		private ReadOnlyObservableCollection<IOperatorDevice> m_OperatorDevices;
		private IOperatorDeviceAccess m_OperatorDeviceAccess;
		private Thread m_Thread;
		private readonly CancellationTokenSource m_FinishCancellationTokenSource;
		private readonly CancellationToken m_FinishCancellationToken;
		private readonly IDiagnosisAccess m_DiagnosisAccess;
		private ScriptDataPointContext m_ScriptDataPointContext;
		/// <summary>
		/// Set by Dispose to wake Run from its wait; Run disposes it and sets it to null once its
		/// loop ends.
		/// </summary>
		private ManualResetEvent m_FinishedEvent;
		private readonly PushNotificationContext m_PushNotificationContext;
		/// <summary>
		/// Stays null unless the message state data point is configured; its value is copied to
		/// each active trigger's CurrentMessageContext.
		/// </summary>
		private SimpleValueOnlineDataPoint m_ContextDataPoint;
		/// <summary>
		/// The forced update that is running now, shared so that concurrent callers get the same
		/// task instead of starting a second one.
		/// </summary>
		private Task m_CurrentUpdateTask;

		public MessageEventListener(IDiagnosisAccess diagnosisAccess, PushNotificationContext pushNotificationContext = null)
		{
			m_FinishCancellationTokenSource = new CancellationTokenSource();
			m_FinishCancellationToken = m_FinishCancellationTokenSource.Token;
			m_FinishedEvent = new ManualResetEvent(false);
			m_DiagnosisAccess = diagnosisAccess;
			m_PushNotificationContext = pushNotificationContext;
		}

		/// <summary>
		/// Cancels first so Run and UpdateTriggers stop at their next check, then sets the event so
		/// Run leaves its wait at once instead of after the delay.
		/// </summary>
		public void Dispose()
		{
			try
			{
				m_FinishCancellationTokenSource.Cancel();
				m_FinishCancellationTokenSource.Dispose();
			}
			catch (TaskCanceledException)
			{
				// Ignore
			}

			try
			{
				// Null-conditional because Run may already have disposed the event and set the
				// field to null.
				m_FinishedEvent?.Set();
			}
			catch (Exception exception)
			{
				AppTracer.WriteLine(exception);
			}

			// The handlers were attached in Start, so they are detached only when Start has
			// created the thread.
			if (m_Thread != null)
			{
				m_OperatorDeviceAccess.OperatorDeviceChanged -= OperatorDeviceChanged;
				((INotifyCollectionChanged)m_OperatorDevices).CollectionChanged -= OperatorDevices_CollectionChanged;
				AppTracer.WriteLine("Disposing MessageEventListener");
			}
		}

		/// <summary>
		/// Throws ArgumentNullException for a null context, device access or info dictionary. A
		/// null messagesData is accepted: no triggers and no context data point are created, but
		/// the thread still runs.
		/// </summary>
		internal void Start(
			[NotNull] ScriptDataPointContext scriptDataPointContext,
			MessagesData messagesData,
			IOperatorDeviceAccess operatorDeviceAccess,
			IReadOnlyDictionary<string, DataPointInfo> dataPointInfos)
		{
			if (scriptDataPointContext == null)
			{
				throw new ArgumentNullException(nameof(scriptDataPointContext));
			}
			if (operatorDeviceAccess == null)
			{
				throw new ArgumentNullException(nameof(operatorDeviceAccess));
			}

			m_ScriptDataPointContext = scriptDataPointContext;
			m_MessagesData = messagesData;
			m_DataPointInfos = dataPointInfos ?? throw new ArgumentNullException(nameof(dataPointInfos));

			// UpdateTriggers reads this list under lock(this), so it is assigned under the same
			// lock.
			lock (this)
			{
				m_MessageEventTriggers = new List<MessageEventTrigger>();
			}
			m_AddedOperatorDevices = new List<IOperatorDevice>();
			m_RemovedOperatorDevices = new List<IOperatorDevice>();

			m_OperatorDevices = operatorDeviceAccess.OperatorDevices;
			((INotifyCollectionChanged)m_OperatorDevices).CollectionChanged += OperatorDevices_CollectionChanged;

			m_OperatorDeviceAccess = operatorDeviceAccess;
			m_OperatorDeviceAccess.OperatorDeviceChanged += OperatorDeviceChanged;

			// The context data point is created only when a name is configured and found in
			// m_DataPointInfos.
			if (!string.IsNullOrEmpty(messagesData?.MessageStateDataPoint) &&
				m_DataPointInfos.TryGetValue(messagesData.MessageStateDataPoint, out var contextDataPointInfo))
			{
				m_ContextDataPoint = SimpleValueOnlineDataPoint.Create(
					contextDataPointInfo,
					DataPointAccessContext.GlobalContext,
					m_DataPointInfos,
					m_ScriptDataPointContext);
			}

			// Initial triggers are built without a dedicated operator device.
			AddMessageEventTriggers();

			m_Thread = new Thread(Run);
			m_Thread.Start();
		}

		/// <summary>
		/// Evaluates every high priority trigger now, whether or not it is due. A second call made
		/// while one is running returns the running task itself, while the first caller gets a
		/// continuation that clears m_CurrentUpdateTask so that a later call starts a new pass.
		/// </summary>
		public Task TryUpdateHighPriorityTriggersNowAsync()
		{
			lock (this)
			{
				if (m_CurrentUpdateTask != null)
				{
					return m_CurrentUpdateTask;
				}

				m_CurrentUpdateTask = Task.Run(() => UpdateTriggers(true));
			}

			// The continuation runs whether the update completed or faulted.
			return m_CurrentUpdateTask.ContinueWith(
				t =>
				{
					lock (this)
					{
						m_CurrentUpdateTask = null;
					}
				});
		}

		/// <summary>
		/// A role change queues the device for removal and re-adding, and
		/// ManageMessageEventTriggers handles removals before additions.
		/// </summary>
		private void OperatorDeviceChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (propertyChangedEventArgs.PropertyName == nameof(IOperatorDevice.GatewayUserRoleName))
			{
				// When the roles have changed, regenerate the message event triggers of the device.
				lock (m_AddRemoveOperatorDeviceLock)
				{
					m_RemovedOperatorDevices.Add((IOperatorDevice)sender);
					m_AddedOperatorDevices.Add((IOperatorDevice)sender);
				}
			}
		}

		/// <summary>
		/// The whole evaluation runs under lock(this), so the Run loop and a forced update never
		/// evaluate at the same time. ManageMessageEventTriggers runs after the lock is released.
		/// </summary>
		private void UpdateTriggers(bool forceHighPriorityTriggers = false)
		{
			// Read once so that picking the due triggers and UpdateIsActive use the same time.
			var currentTickCount = SharedUtilities.GetTickCount64();
			lock (this)
			{
				var dueTriggers = new List<MessageEventTrigger>();
				if (m_MessageEventTriggers != null)
				{
					lock (m_MessageEventTriggers)
					{
						// A trigger is taken when its evaluation is due, or when the pass is
						// forced and it is a high priority trigger. The result is copied to a list
						// so the trigger list lock is released before the slow read.
						dueTriggers = m_MessageEventTriggers.Where(a => (forceHighPriorityTriggers && a.IsHighPriorityTrigger) || a.IsEvaluationDue(currentTickCount)).ToList();
					}
				}

				if (dueTriggers.Count != 0)
				{
					var dueDataPoints = dueTriggers.Select(a => a.OnlineDataPoint).ToList();
					var diagnosisStopWatch = new DiagnosisStopWatch();
					// One batched read of all due trigger points with a 15000 ms timeout, done
					// before any trigger evaluates its state.
					SimpleValueDataPointsReader.GetValues(dueDataPoints, 15000, "MessageEventListener:UpdateTriggers");
					SetReadTriggerDiagnosis(m_DiagnosisAccess, dueDataPoints, diagnosisStopWatch.GetElapsedTimeInMilliseconds());

					// The read can take up to the timeout, so a Dispose during it ends the pass
					// here and no events are raised.
					if (m_FinishCancellationToken.IsCancellationRequested)
					{
						return;
					}

					// Only triggers whose UpdateIsActive returned true produce events in this
					// pass.
					var updateDoneTriggers = new List<MessageEventTrigger>();
					try
					{
						// An exception ends the loop: triggers collected before it still raise
						// events, the rest wait for a later pass.
						foreach (var dueTrigger in dueTriggers)
						{
							if (dueTrigger.UpdateIsActive(currentTickCount))
							{
								updateDoneTriggers.Add(dueTrigger);
							}
						}
					}
					catch (Exception exception)
					{
						AppTracer.WriteLine(exception);
					}

					var activeTriggers = updateDoneTriggers.Where(a => a.IsActive).ToList();
					// Parameters are read whenever any trigger was updated; with only cleared
					// triggers the list is empty and just the context point, if any, is read.
					if (updateDoneTriggers.Count > 0)
					{
						UpdateMessageParameters(activeTriggers);
					}

					var onActiveTriggersWhichMustBeAcknowledged = new List<MessageEventTrigger>();
					foreach (var updateDoneTrigger in updateDoneTriggers)
					{
						if (updateDoneTrigger.IsActive)
						{
							MessageEventOccurred?.Invoke(
								this,
								CreateMessageEventOccurredEventArgs(updateDoneTrigger, MessageEventType.Raised));

							// ContextPlus messages are acknowledged automatically when raised.
							if (IsAutoAcknowlegedMessage(updateDoneTrigger.MessageData))
							{
								onActiveTriggersWhichMustBeAcknowledged.Add(updateDoneTrigger);
							}
						}
						else
						{
							MessageEventOccurred?.Invoke(
								this,
								CreateMessageEventOccurredEventArgs(updateDoneTrigger, MessageEventType.Cleared));
						}
					}

					if (onActiveTriggersWhichMustBeAcknowledged.Count > 0)
					{
						// Not awaited, so the pass goes on while the acknowledge write runs.
						SetAcknowledgeDataPointsAsync(onActiveTriggersWhichMustBeAcknowledged.Select(a => a.MessageData.MessageId));
					}
				}
			}

			// Device changes queued since the last pass are applied after each evaluation.
			ManageMessageEventTriggers();
		}

		public static bool IsAutoAcknowlegedMessage(MessageData messageData)
		{
			return messageData.AcknowledgeType == MessageAcknowledgeType.ContextPlus;
		}

		/// <summary>
		/// Groups the messages by acknowledge data point and ORs each message's bit into one value
		/// per point. For example, bits 0 and 3 on the same point give 1 | 8 = 9, written as "9".
		/// Unknown messages, messages without an acknowledge point and points missing from
		/// m_DataPointInfos are skipped; a failing write is only traced.
		/// </summary>
		public async void SetAcknowledgeDataPointsAsync(IEnumerable<long> acknowledgedMessageIds)
		{
			// Returns at once for null or empty input.
			if (!SharedUtilities.AnyAllowNull(acknowledgedMessageIds))
			{
				return;
			}

			var dataPointToOrAckValue = new Dictionary<string, ulong>();
			foreach (var messageId in acknowledgedMessageIds)
			{
				var messageData = m_MessagesData?.Messages.FirstOrDefault(a => a.MessageId == messageId);
				if (messageData == null)
				{
					continue;
				}

				if (string.IsNullOrEmpty(messageData.AcknowledgeDataPoint))
				{
					continue;
				}

				var acknowledgeDataPointName = messageData.AcknowledgeDataPoint;
				var acknowledgeBit = messageData.AcknowledgeBit;
				// The first message for a point starts its value at zero.
				if (!dataPointToOrAckValue.TryGetValue(acknowledgeDataPointName, out var acknowledgeValue))
				{
					acknowledgeValue = 0;
					dataPointToOrAckValue.Add(acknowledgeDataPointName, acknowledgeValue);
				}

				// 2 to the power of the bit is the bit mask; bit 3 gives 8.
				dataPointToOrAckValue[acknowledgeDataPointName] |= (ulong)Math.Pow(2, acknowledgeBit);
			}

			if (!dataPointToOrAckValue.Any())
			{
				return;
			}

			var dataPointSetInfos = new List<DataPointSetInfo>();
			foreach (var dataPointToOrAck in dataPointToOrAckValue)
			{
				if (m_DataPointInfos.TryGetValue(dataPointToOrAck.Key, out var dataPointInfo))
				{
					var dataPointSetInfo = new DataPointSetInfo(
						dataPointInfo,
						dataPointToOrAck.Value.ToString(CultureInfo.InvariantCulture));
					dataPointSetInfos.Add(dataPointSetInfo);
				}
			}

			try
			{
				var endPointOperationResult = await SimpleValueDataPointWriter.SetValuesAsync(
					dataPointSetInfos,
					DataPointAccessContext.GlobalContext,
					m_ScriptDataPointContext,
					m_DiagnosisAccess,
					CancellationToken.None);
			}
			catch (Exception exception)
			{
				AppTracer.WriteLine(exception);
			}
		}

		/// <summary>
		/// Stores the elapsed read time as last, minimum and maximum, and when any trigger point
		/// failed also stores the error text and registers an active error.
		/// </summary>
		private static void SetReadTriggerDiagnosis(
			IDiagnosisAccess diagnosisAccess,
			IEnumerable<SimpleValueOnlineDataPoint> triggerDataPoints,
			long elapsedTimeInMilliseconds)
		{
			if (diagnosisAccess == null)
			{
				return;
			}

			var messageSystemObject = diagnosisAccess.GetRootObject(DiagnosisObjectType.MessageSystem, null);
			var failedDataPointsText = GetFailedDataPointsTextOrNull(triggerDataPoints);
			var hasFailedDataPoints = !string.IsNullOrEmpty(failedDataPointsText);
			// One timestamp is shared by all properties written in this call.
			var now = DateTime.Now;
			// Held while several properties of the shared diagnosis object are written.
			lock (messageSystemObject)
			{
				if (hasFailedDataPoints)
				{
					messageSystemObject.SetPropertyValue(
						(int)MessageSystemPropertyIdType.ReadTriggerDataPointsLastErrorText,
						now,
						failedDataPointsText);
					diagnosisAccess.ErrorLogItemManager.RegisterActiveError(
						DiagnosisObjectType.MessageSystem,
						null,
						(int)MessageSystemPropertyIdType.ReadTriggerDataPointsLastErrorText,
						failedDataPointsText);
				}

				messageSystemObject.SetMinMaxTimeProperties(
					MessageSystemPropertyIdType.ReadTriggerDataPointsMinTime,
					MessageSystemPropertyIdType.ReadTriggerDataPointsMaxTime,
					now,
					elapsedTimeInMilliseconds);
				messageSystemObject.SetPropertyValue(
					(int)MessageSystemPropertyIdType.ReadTriggerDataPointsLastTime,
					now,
					elapsedTimeInMilliseconds);
			}
		}

		/// <summary>
		/// Same as SetReadTriggerDiagnosis, but for the message parameter read, with its own
		/// property ids.
		/// </summary>
		private static void SetMessageDataPointsDiagnosis(
			IDiagnosisAccess diagnosisAccess,
			IEnumerable<SimpleValueOnlineDataPoint> triggerDataPoints,
			long elapsedTimeInMilliseconds)
		{
			if (diagnosisAccess == null)
			{
				return;
			}

			var messageSystemObject = diagnosisAccess.GetRootObject(DiagnosisObjectType.MessageSystem, null);
			var failedDataPointsText = GetFailedDataPointsTextOrNull(triggerDataPoints);
			var hasFailedDataPoints = !string.IsNullOrEmpty(failedDataPointsText);
			var now = DateTime.Now;
			lock (messageSystemObject)
			{
				if (hasFailedDataPoints)
				{
					messageSystemObject.SetPropertyValue(
						(int)MessageSystemPropertyIdType.ReadMessageDataPointsLastErrorText,
						now,
						failedDataPointsText);
					diagnosisAccess.ErrorLogItemManager.RegisterActiveError(
						DiagnosisObjectType.MessageSystem,
						null,
						(int)MessageSystemPropertyIdType.ReadMessageDataPointsLastErrorText,
						failedDataPointsText);
				}

				messageSystemObject.SetMinMaxTimeProperties(
					MessageSystemPropertyIdType.ReadMessageDataPointsMinTime,
					MessageSystemPropertyIdType.ReadMessageDataPointsMaxTime,
					now,
					elapsedTimeInMilliseconds);
				messageSystemObject.SetPropertyValue(
					(int)MessageSystemPropertyIdType.ReadMessageDataPointsLastTime,
					now,
					elapsedTimeInMilliseconds);
			}
		}

		private static string GetFailedDataPointsTextOrNull(IEnumerable<SimpleValueOnlineDataPoint> triggerDataPoints)
		{
			// Any AccessState other than Succeeded counts as a failed read. Null entries are skipped,
			// and null is returned when nothing failed so that no error is registered.
			var failedDataPoints = triggerDataPoints
				.Where(a => a != null)
				.Where(a => a.GetDataPointValueOverride().AccessState != AccessState.Succeeded)
				.Select(a => DataPointUtilities.GetFriendlyName(a.UniqueDataPointName))
				.ToArray();

			return failedDataPoints.Length == 0 ? null : "Errors while reading " + string.Join(", ", failedDataPoints);
		}

		private static MessageEventOccurredEventArgs CreateMessageEventOccurredEventArgs(
			MessageEventTrigger trigger,
			MessageEventType messageEventType)
		{
			return new MessageEventOccurredEventArgs(
				trigger.MessageData,
				trigger.DedicatedOperatorDevice,
				messageEventType,
				trigger.CurrentMessageContext,
				trigger.CurrentMessageTextParameters);
		}

		/// <summary>
		/// Reads the context point and every parameter point of the given triggers in one batch
		/// with a 15000 ms timeout, records diagnosis, then copies the context value into each
		/// trigger. Without a context point CurrentMessageContext is left as it was; a null value
		/// is stored as null.
		/// </summary>
		private void UpdateMessageParameters(List<MessageEventTrigger> triggers)
		{
			var toReadFromDevice = new List<SimpleValueOnlineDataPoint>();
			if (m_ContextDataPoint != null)
			{
				toReadFromDevice.Add(m_ContextDataPoint);
			}

			foreach (var trigger in triggers)
			{
				toReadFromDevice.AddRange(trigger.MessageTextParameterOnlineDataPoints);
			}

			var diagnosisStopWatch = new DiagnosisStopWatch();
			SimpleValueDataPointsReader.GetValues(toReadFromDevice, 15000, null);
			SetMessageDataPointsDiagnosis(m_DiagnosisAccess, toReadFromDevice, diagnosisStopWatch.GetElapsedTimeInMilliseconds());
			if (m_ContextDataPoint != null)
			{
				foreach (var trigger in triggers)
				{
					trigger.CurrentMessageContext = m_ContextDataPoint.GetDataPointValue()?.Value;
				}
			}
		}

		/// <summary>
		/// Takes copies of the queues and clears them under the short lock, then changes triggers
		/// outside it so the device event handlers are not blocked meanwhile.
		/// </summary>
		private void ManageMessageEventTriggers()
		{
			List<IOperatorDevice> added = null;
			List<IOperatorDevice> removed = null;
			lock (m_AddRemoveOperatorDeviceLock)
			{
				if (m_AddedOperatorDevices.Count > 0)
				{
					added = m_AddedOperatorDevices.ToList();
					m_AddedOperatorDevices.Clear();
				}

				if (m_RemovedOperatorDevices.Count > 0)
				{
					removed = m_RemovedOperatorDevices.ToList();
					m_RemovedOperatorDevices.Clear();
				}
			}

			// Removals run first, so a device queued on both sides by a role change ends up with
			// rebuilt triggers.
			if (SharedUtilities.AnyAllowNull(removed))
			{
				foreach (var device in removed)
				{
					RemoveMessageEventTriggers(device.GatewayOperatorDeviceName);
				}
			}

			if (SharedUtilities.AnyAllowNull(added))
			{
				foreach (var device in added)
				{
					AddMessageEventTriggers(device.GatewayOperatorDeviceName);
				}
			}
		}

		/// <summary>
		/// Matches triggers by DedicatedOperatorDevice; iterates over a copy so items can be
		/// removed from the live list.
		/// </summary>
		private void RemoveMessageEventTriggers(string removedDevice)
		{
			lock (m_MessageEventTriggers)
			{
				foreach (var trigger in m_MessageEventTriggers.ToArray())
				{
					if (trigger.DedicatedOperatorDevice == removedDevice)
					{
						m_MessageEventTriggers.Remove(trigger);
					}
				}
			}
		}

		/// <summary>
		/// Only when addedDevice is null or empty is a trigger added for each message with a known
		/// data point, and then without a dedicated device.
		/// </summary>
		private void AddMessageEventTriggers(string addedDevice = null)
		{
			if (SharedUtilities.AnyAllowNull(m_MessagesData?.Messages))
			{
				foreach (var messageData in m_MessagesData.Messages)
				{
					if (!string.IsNullOrEmpty(messageData.DataPoint))
					{
						// Messages whose data point name is not in m_DataPointInfos get no
						// trigger.
						m_DataPointInfos.TryGetValue(messageData.DataPoint, out var dataPointInfo);
						if (dataPointInfo != null)
						{
							if (string.IsNullOrEmpty(addedDevice))
							{
								AddMessageEventTrigger(dataPointInfo, messageData, null);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the operator devices whose user role may get a push notification for the
		/// message; empty when there is no push context or no device list.
		/// </summary>
		private IEnumerable<IOperatorDevice> GetGrantedOperatorDevicesForMessage(string messageDataId)
		{
			if (m_PushNotificationContext != null)
			{
				if (m_OperatorDeviceAccess?.OperatorDevices != null)
				{
					return m_OperatorDeviceAccess.OperatorDevices.Where(a => m_PushNotificationContext.IsPushNotificationAllowed(messageDataId, a.GatewayUserRoleName)).ToArray();
				}
			}

			return new List<IOperatorDevice>();
		}

		/// <summary>
		/// The trigger point and its text parameter points are created with an access context that
		/// carries the dedicated operator device.
		/// </summary>
		private void AddMessageEventTrigger(DataPointInfo dataPointInfo, MessageData messageData, string dedicatedOperatorDevice)
		{
			if (dataPointInfo == null)
			{
				return;
			}

			var onlineDataPoint = SimpleValueOnlineDataPoint.Create(
				dataPointInfo,
				new DataPointAccessContext(null, dedicatedOperatorDevice, null),
				m_DataPointInfos,
				m_ScriptDataPointContext);
			var messageEventTrigger = new MessageEventTrigger(
				messageData,
				onlineDataPoint,
				dedicatedOperatorDevice,
				CreateMessageTextParameterDataPoints(messageData, dedicatedOperatorDevice));

			lock (m_MessageEventTriggers)
			{
				m_MessageEventTriggers.Add(messageEventTrigger);
			}
		}

		/// <summary>
		/// Only Add and Remove actions are queued; Replace, Move and Reset are ignored.
		/// </summary>
		private void OperatorDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				lock (m_AddRemoveOperatorDeviceLock)
				{
					foreach (var newDevice in e.NewItems)
					{
						m_AddedOperatorDevices.Add((IOperatorDevice)newDevice);
					}
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				lock (m_AddRemoveOperatorDeviceLock)
				{
					foreach (var oldDevice in e.OldItems)
					{
						m_RemovedOperatorDevices.Add((IOperatorDevice)oldDevice);
					}
				}
			}
		}

		/// <summary>
		/// Aims for one pass per 1000 ms: a pass of 300 ms leads to a 700 ms wait, one of 1200 ms
		/// to no wait. WaitOne returns true when Dispose sets the event, which ends the loop.
		/// </summary>
		private void Run()
		{
			var waitTimeInMilliseconds = 1000;
			int tryDelayInMilliseconds;

			// Always do initial update
			do
			{
				var startTickCount = SharedUtilities.GetTickCount64();
				UpdateTriggers();
				// The elapsed time is cast to int before it is subtracted from the period.
				var diffInMilliseconds = waitTimeInMilliseconds - (int)(SharedUtilities.GetTickCount64() - startTickCount);
				tryDelayInMilliseconds = Math.Max(0, diffInMilliseconds);
				// Checked after each pass so a Dispose during a long read ends the thread without
				// another wait.
				if (m_FinishCancellationToken.IsCancellationRequested)
				{
					return;
				}
			}
			while (!m_FinishedEvent.WaitOne(tryDelayInMilliseconds));

			// Once the loop ends, Run disposes the event and clears the field, so Dispose's null
			// check then skips it.
			lock (this)
			{
				m_FinishedEvent.Dispose();
				m_FinishedEvent = null;
			}
		}

		/// <summary>
		/// Creates one point per text parameter whose data point is known, keeping parameter order;
		/// creation errors are traced and that parameter is skipped. Returns an empty array when
		/// there are no parameters.
		/// </summary>
		private IEnumerable<SimpleValueOnlineDataPoint> CreateMessageTextParameterDataPoints(MessageData messageData, string dedicatedUser)
		{
			if (!SharedUtilities.AnyAllowNull(messageData.TextDescription.TextParameters))
			{
				return Array.Empty<SimpleValueOnlineDataPoint>();
			}

			var simpleValueOnlineDataPoints = new List<SimpleValueOnlineDataPoint>();
			foreach (var parameter in messageData.TextDescription.TextParameters)
			{
				SimpleValueOnlineDataPoint simpleValueOnlineDataPoint = null;
				try
				{
					if (!string.IsNullOrEmpty(parameter.DataPoint) &&
						m_DataPointInfos.TryGetValue(parameter.DataPoint, out var dataPointInfo))
					{
						simpleValueOnlineDataPoint = SimpleValueOnlineDataPoint.Create(
							dataPointInfo,
							new DataPointAccessContext(null, dedicatedUser, null),
							m_DataPointInfos,
							m_ScriptDataPointContext);
					}
				}
				catch (Exception exception)
				{
					AppTracer.WriteLine(exception);
				}

				if (simpleValueOnlineDataPoint != null)
				{
					simpleValueOnlineDataPoints.Add(simpleValueOnlineDataPoint);
				}
			}

			return simpleValueOnlineDataPoints;
		}
	}
}
