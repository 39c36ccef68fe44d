/*
 * Supplies the directory for data point recordings, annotated as never null.
 */
using System;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
    public interface IDataPointRecordingPersistenceSupport
    {        
        [PublicAPI, NotNull]
        String RecordingsDirectory { get; }
    }
}
