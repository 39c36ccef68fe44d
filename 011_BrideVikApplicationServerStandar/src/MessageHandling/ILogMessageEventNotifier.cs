/*
 * Raises an event whenever a log message event occurs.
 */
using System;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    public interface ILogMessageEventNotifier
    {
        event EventHandler<LogMessageEventOccurredEventArgs> LogMessageEventOccurred;

    }
}
