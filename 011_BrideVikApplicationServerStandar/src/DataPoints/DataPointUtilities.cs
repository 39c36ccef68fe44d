/*
 * Turns a full data point name into a display name. When the name starts with one of two fixed
 * prefixes, every occurrence of that prefix text becomes "Script" or "DatapointRecording". Null or
 * empty input gives null, and any other name is returned unchanged.
 */
using System;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{


    public static class DataPointUtilities
    {
        public static string GetFriendlyName(string fullDataPointName)
        {
            if (string.IsNullOrEmpty(fullDataPointName))
                return null;

            if (fullDataPointName.StartsWith("1FE34A12-051D-497E-9246-0974E4A415C2"))
                return fullDataPointName.Replace("1FE34A12-051D-497E-9246-0974E4A415C2", "Script");

            if (fullDataPointName.StartsWith("6921763A-709F-445D-A22F-1FBCC782EA8B"))
                return fullDataPointName.Replace("6921763A-709F-445D-A22F-1FBCC782EA8B", "DatapointRecording");

            return fullDataPointName;
        }
    }
}
