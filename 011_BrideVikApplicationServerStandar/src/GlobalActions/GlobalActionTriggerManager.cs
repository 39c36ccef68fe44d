/*
 * Runs configured trigger actions. Data-point condition triggers and periodical triggers are built
 * from the trigger data at construction, startup application triggers are queued right away, and
 * shutdown ones are queued when the object is disposed. Triggers call back through QueueExcecute,
 * which adds the trigger data to a blocking queue unless it is already waiting there, and one
 * long-running loop takes each item and runs its actions in order. A one-second timer reads all
 * condition data points in one batch and hands each value to its trigger. Dispose stops the timer,
 * queues the shutdown triggers, then closes the queue, and FinishTask completes once the loop has
 * emptied it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Actions;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
    internal sealed class GlobalActionTriggerManager: ITriggerContext, IDisposable
    {
        /// <summary>
        /// Polling period for condition data points; the timer's first tick fires without delay.
        /// </summary>
        private const int m_DataPointConditionIntervalInMilliseconds = 1000;
        /// <summary>
        /// Typed as object because it holds both condition triggers and periodical triggers; the
        /// timer picks out the condition ones by type, and Dispose disposes any that implement
        /// IDisposable.
        /// </summary>
        private readonly List<object> m_AllTriggers;
        private readonly ISimpleDataPointValueAccess m_DataPointValueAccess;
        private readonly List<TriggerData> m_ShutdownTriggers;
        private readonly BlockingCollection<TriggerData> m_PendingTriggerActions;
        private readonly Timer m_Timer;
        private readonly IDiagnosisAccess m_DiagnosisAccess;
        /// <summary>
        /// Set by Dispose before the queue is closed; QueueExcecute reads it under the queue lock,
        /// and the timer callback reads it without a lock.
        /// </summary>
        private volatile bool m_IsDisposing;
        private readonly TaskCompletionSource<bool> m_FinishedCompletionSource;
        /// <summary>
        /// Makes a timer tick return at once while an earlier callback is still running, since a
        /// System.Threading.Timer can call its callback again on another thread before the previous
        /// call returns.
        /// </summary>
        private bool m_IsWithinTimerCallback;

        public Task FinishTask => m_FinishedCompletionSource.Task;

        public GlobalActionTriggerManager([NotNull] IEnumerable<TriggerData> triggerDatas,
            [NotNull] ISimpleDataPointValueAccess dataPointValueAccess, IDiagnosisAccess diagnosisAccess)
        {
            if (triggerDatas == null)
            {
                throw new ArgumentNullException("triggerDatas");
            }

            m_DataPointValueAccess = dataPointValueAccess ?? throw new ArgumentNullException("dataPointValueAccess");
            // Diagnosis access is optional; when it is null, no feature flag is set here and the
            // error calls receive null.
            m_DiagnosisAccess = diagnosisAccess;

            m_PendingTriggerActions = new BlockingCollection<TriggerData>();
            m_AllTriggers = new List<object>();
            foreach (var triggerData in triggerDatas)
            {
                // Only condition and periodical triggers whose IsConfigured check passes are kept;
                // application triggers are handled below, and other trigger types are ignored.
                if (triggerData.TriggerType == TriggerType.DataPoint)
                {
                    if (DataPointConditionTriggerBase.IsConfigured(triggerData))
                    {
                        m_AllTriggers.Add(new DataPointConditionTrigger(triggerData, this));
                    }
                }
                else if (triggerData.TriggerType == TriggerType.Periodical)
                {
                    if (PeriodicalTrigger.IsConfigured(triggerData))
                    {
                        m_AllTriggers.Add(new PeriodicalTrigger(triggerData, this));
                    }
                }
            }

            // The TriggerActions flag needs at least one kept condition or periodical trigger;
            // application triggers alone do not set it.
            if (diagnosisAccess != null && m_AllTriggers.Count > 0)
            {
                diagnosisAccess.SetFeatureConfigured(ConfiguredFeatureTypes.TriggerActions);
            }

            m_FinishedCompletionSource = new TaskCompletionSource<bool>();

            // The loop is started before the startup triggers are queued and is not awaited, so
            // the constructor returns while the loop keeps running.
            ExecuteLoopAsync();

            // Startup triggers are queued once during construction; equal entries collapse in
            // QueueExcecute if the earlier one is still waiting.
            triggerDatas.Where(a => a.TriggerType == TriggerType.Application && a.ApplicationEventType == TriggerApplicationEventType.Startup).ToList().ForEach(a => ((ITriggerContext)this).QueueExcecute(a));
            // Shutdown triggers are kept aside until Dispose queues them.
            m_ShutdownTriggers = triggerDatas.Where(a => a.TriggerType == TriggerType.Application && a.ApplicationEventType == TriggerApplicationEventType.Shutdown).ToList();

            // A due time of zero makes the first condition read happen right away, followed by one
            // every interval.
            m_Timer = new Timer(DataPointConditionTimerCallback, null, new TimeSpan(0), new TimeSpan(0, 0, 0, 0, m_DataPointConditionIntervalInMilliseconds));
        }

        public void Dispose()
        {
            // The timer goes first so no new condition reads start, although a callback already
            // running can still finish.
            m_Timer.Dispose();

            // Shutdown triggers must be queued before m_IsDisposing is set, because after that
            // QueueExcecute drops every request.
            m_ShutdownTriggers.ForEach(a => ((ITriggerContext)this).QueueExcecute(a));

            m_IsDisposing = true;

            // CompleteAdding runs under the same lock as QueueExcecute, so no Add can follow it;
            // an Add after CompleteAdding would throw InvalidOperationException.
            lock (m_PendingTriggerActions)
            {
                m_PendingTriggerActions.CompleteAdding();
            }

            // Triggers are disposed only after the queue is closed, so any that fire now are
            // dropped by the disposing check.
            foreach (var trigger in m_AllTriggers)
            {
                var disposable = trigger as IDisposable;
                disposable?.Dispose();
            }
        }

        void ITriggerContext.QueueExcecute(TriggerData triggerData)
        {
            lock (m_PendingTriggerActions)
            {
                if (m_IsDisposing)
                {
                    return;
                }

                // ToArray takes a snapshot of the waiting items, and Contains uses TriggerData's
                // equality; an item the loop has already taken is no longer in the queue, so the
                // same trigger can be queued again while it runs.
                var isQueued = m_PendingTriggerActions.ToArray().Contains(triggerData);
                if (isQueued)
                {
                    return;
                }

                m_PendingTriggerActions.Add(triggerData);
            }
        }

        private async Task<EndPointOperationResult> ExecuteAsync(IEnumerable<TriggerActionData> actions)
        {
            // Actions run one after another: a failed result returns at once and skips the
            // remaining actions, while an exception is only logged and recorded before the next
            // action runs.
            foreach (var action in actions)
            {
                try
                {
                    var actionType = action.ActionType;
                    switch (actionType)
                    {
                        case TriggerActionType.SetDataPoint:
                            var setResult = await ExecuteSetDataPointAsync(action, CancellationToken.None);
                            if (setResult.ResultType != SetControlValuesResult.Success)
                            {
                                return ToEndPointOperationResult(setResult);
                            }
                            break;
                        case TriggerActionType.Script:
                            var scriptResult = await ExecuteScriptAsync(action, CancellationToken.None);
                            if (scriptResult.ResultType != SetControlValuesResult.Success)
                            {
                                return ToEndPointOperationResult(scriptResult);
                            }
                            break;
                        default:
                            // An unknown action type throws, and the catch below logs and records
                            // it like any other failure.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e, "ExecuteAsync");

                    TriggerDiagnosisHelper.SetError(m_DiagnosisAccess, "Error while executing trigger: " + e.Message);
                }
            }

            // Success is also returned when actions threw, because those errors were already
            // reported in the catch.
            return EndPointOperationResultHelper.CreateSucceededResult();
        }

        private async Task<SetValuesResult> ExecuteScriptAsync(TriggerActionData action, CancellationToken cancellation)
        {
            if (string.IsNullOrEmpty(action.ScriptDataPoint))
            {
                return SetControlValuesResultHelper.CreateErrorResult("Script datapoint not set", SetControlValuesResult.InvalidRequest);
            }

            // A script action writes the fixed value "0" to its script data point, and the result
            // of that write becomes the action's result.
            var setResult = await m_DataPointValueAccess.SetDataPointValuesDirectlyAsync(new []{ action.ScriptDataPoint }, new[] {"0"}, cancellation);
            return setResult;
        }

        private async Task<SetValuesResult> ExecuteSetDataPointAsync(TriggerActionData action, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(action.DestinationDataPoint))
            {
                return SetControlValuesResultHelper.CreateErrorResult("Destination datapoint not set", SetControlValuesResult.InvalidRequest);
            }

            switch (action.SetDataPointConfigurationMode)
            {
                case ConfigurationMode.Constant:
                    // Constant mode writes SourceConstantValue to the destination without reading
                    // any other data point.
                    var result = await m_DataPointValueAccess.SetDataPointValuesDirectlyAsync(new [] { action.DestinationDataPoint }, new [] { action.SourceConstantValue }, cancellationToken);
                    return result;
                case ConfigurationMode.DataPoint:
                    if (string.IsNullOrEmpty(action.SourceDataPoint))
                    {
                        return SetControlValuesResultHelper.CreateErrorResult("Source datapoint not set", SetControlValuesResult.InvalidRequest);
                    }

                    var values = await m_DataPointValueAccess.GetDataPointValuesDirectlyAsync(new [] { action.SourceDataPoint }, cancellationToken);
                    // The source read must return at least one value whose access state is
                    // Succeeded; otherwise the action ends with an InvalidRequest error result.
                    if (!values.AnyAllowNull() || values[0].AccessState != AccessState.Succeeded)
                    {
                        return SetControlValuesResultHelper.CreateErrorResult("Destination datapoint not set", SetControlValuesResult.InvalidRequest);
                    }

                    var sourceValue = values[0].Value;

                    var setResult = await m_DataPointValueAccess.SetDataPointValuesDirectlyAsync(new [] { action.DestinationDataPoint }, new [] { sourceValue }, cancellationToken);
                    return setResult;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private async Task ExecuteLoopAsync()
        {
            // StartNew with an async lambda returns a nested task, and awaiting it only waits
            // until the lambda first yields, so completion of the loop is signalled through
            // FinishTask instead.
            await Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        // GetConsumingEnumerable blocks until an item arrives and ends only once
                        // adding is complete and the queue is empty, so shutdown triggers queued
                        // before CompleteAdding still run.
                        foreach (var triggerData in m_PendingTriggerActions.GetConsumingEnumerable())
                        {
                            try
                            {
                                var result = await ExecuteAsync(triggerData.Actions);
                                if (!result.IsSucceeded)
                                {
                                    TriggerDiagnosisHelper.SetError(m_DiagnosisAccess, "Error while executing trigger: " + result.ErrorMessage);
                                }
                            }
                            catch (Exception e)
                            {
                                AppTracer.WriteLine(e, "ExecuteLoopAsync");

                                TriggerDiagnosisHelper.SetError(m_DiagnosisAccess, "Error while executing trigger: " + e.Message);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AppTracer.WriteLine(e, "ExecuteLoopAsync");

                        TriggerDiagnosisHelper.SetError(m_DiagnosisAccess, "Error while executing trigger: " + e.Message);
                    }

                    // After the queue is drained, the loop disposes the queue and then completes
                    // FinishTask with true.
                    m_PendingTriggerActions.Dispose();
                    m_FinishedCompletionSource.SetResult(true);
                },
                CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void DataPointConditionTimerCallback(object state)
        {
            // Ticks arriving after Dispose has begun do nothing.
            if (m_IsDisposing)
            {
                return;
            }

            if (m_IsWithinTimerCallback)
            {
                return;
            }

            m_IsWithinTimerCallback = true;
            try
            {
                // Re-selected on every tick; the list order fixes which value belongs to which
                // trigger.
                var dataPointConditionTriggers = m_AllTriggers.OfType<DataPointConditionTrigger>().ToList();
                if (dataPointConditionTriggers.Count == 0)
                {
                    return;
                }

                var dataPoints = dataPointConditionTriggers.Select(a => a.ConditionDataPoint).ToArray();
                // One batch read for all conditions; values[i] is handed to the trigger at the
                // same index as dataPoints[i].
                var values = m_DataPointValueAccess.ReadValues(dataPoints);

                // Records a diagnosis error when the read values are not valid for these data
                // points.
                TriggerDiagnosisHelper.SetErrorIfInvalid(m_DiagnosisAccess, dataPoints, values);

                // A null result leaves every trigger's condition value unchanged for this tick.
                if (values != null)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        dataPointConditionTriggers[i].SetNewConditionValue(values[i]);
                    }
                }
            }
            finally
            {
                m_IsWithinTimerCallback = false;
            }
        }

        private static EndPointOperationResult ToEndPointOperationResult(SetValuesResult result)
        {
            // A success maps to a succeeded result, and anything else carries the set result's
            // error message; ExecuteAsync only calls this for failed results.
            if (result.ResultType == SetControlValuesResult.Success)
            {
                return new EndPointOperationResult { IsSucceeded = true };
            }
            return new EndPointOperationResult { IsSucceeded = false, ErrorMessage = result.ErrorMessage };
        }
    }
}
