/*
 * Bit flags over a long, one bit per diagnosis error category, so several categories can be
 * combined, e.g. EndPoint plus Trigger gives 18.
 */
using System;

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    [Flags]
    public enum DiagnosisErrorTypes : long
    {
        None = 0,
        UnknownError = 1,
        EndPoint = 2,
        OperatorDevice = 4,
        MessageSystem = 8,
        Trigger = 16,
        DataPointConnection = 32,
        Script = 64,
        DataPointRecording = 128,
        RecipeManagement = 256,
    }
}
