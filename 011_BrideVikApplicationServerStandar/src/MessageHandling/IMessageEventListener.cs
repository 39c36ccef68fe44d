/*
 * Raises an event for each message event and takes the ids of acknowledged messages so that their
 * acknowledge data points can be set.
 */
using System;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    public interface IMessageEventListener
    {
        event EventHandler<MessageEventOccurredEventArgs> MessageEventOccurred;

        void SetAcknowledgeDataPointsAsync(IEnumerable<long> acknowledgedMessageIds);
    }
}
