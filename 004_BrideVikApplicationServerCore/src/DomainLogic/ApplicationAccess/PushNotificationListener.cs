/*
 * Connects a log message notifier to one dispatcher: each event it raises is passed to
 * AddNotification, and an exception from the dispatcher is traced instead of being thrown back
 * into the notifier. With a null notifier the listener subscribes to nothing, and Dispose
 * unsubscribes only what it subscribed.
 */
using System;
using BrideVik.ApplicationServer.Standard.MessageHandling;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    /// <summary>
    /// Hands every logged message event of an application to its push notification dispatcher.
    /// </summary>
    public sealed class PushNotificationListener : IDisposable
    {
        private readonly PushNotificationDispatcher m_Dispatcher;
        private readonly ILogMessageEventNotifier m_LogMessageEventNotifier;

        public PushNotificationListener(PushNotificationDispatcher dispatcher, ILogMessageEventNotifier logMessageEventNotifier)
        {
            m_Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            m_LogMessageEventNotifier = logMessageEventNotifier;
            // A null notifier is allowed; the listener then stays idle and Dispose skips the
            // unsubscribe.
            if (m_LogMessageEventNotifier != null)
                m_LogMessageEventNotifier.LogMessageEventOccurred += LogMessageEventNotifier_LogMessageEventOccurred;
        }

        public void Dispose()
        {
            if (m_LogMessageEventNotifier != null)
                m_LogMessageEventNotifier.LogMessageEventOccurred -= LogMessageEventNotifier_LogMessageEventOccurred;
        }

        private void LogMessageEventNotifier_LogMessageEventOccurred(object sender, LogMessageEventOccurredEventArgs e)
        {
            // Catching here keeps a dispatcher failure from reaching the code that raised the log
            // event.
            try
            {
                m_Dispatcher.AddNotification(e);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
        }
    }
}
