/*
 * Provides typed helpers over diagnosis objects: an error status check, set and get methods that
 * take an enum-like property id and convert it to int, and timing trackers built on top of them.
 * The error check looks only at the ids from GetCurrentErrorPropertyIds, which lists the current
 * connection state for endpoints and nothing for any other type, so other object types never
 * report an error. The min, max and last helpers each read the stored value through Get and write
 * through Set only when the new sample passes their comparison.
 */
using System;
using System.Linq;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public static class DiagnosisObjectExtensions
    {
        public static bool HasErrorStatus([NotNull] this IDiagnosisObject diagnosisObject)
        {
            if (diagnosisObject == null)
            {
                throw new ArgumentNullException(nameof(diagnosisObject));
            }

            var hasError = false;
            var objectId = diagnosisObject.Id;
            foreach (var errorPropertyId in GetCurrentErrorPropertyIds(objectId.ObjectType))
            {
                var isError = false;
                var currentValue = diagnosisObject.GetPropertyValueOrNull(errorPropertyId);
                // A missing value counts as no error, a connection state counts only when it
                // equals ConnectionError, a bool counts as its own value, and any other stored
                // type counts as no error.
                if (currentValue == null)
                {
                    isError = false;
                }
                else if (currentValue is DiagnosisEndPointConnectionState connectionState)
                {
                    isError = connectionState == DiagnosisEndPointConnectionState.ConnectionError;
                }
                else if (currentValue is bool currentErrorValue)
                {
                    isError = currentErrorValue;
                }

                if (isError)
                {
                    hasError = true;
                    // Stops at the first erroring property, since one is enough for the object to
                    // report an error.
                    break;
                }
            }

            return hasError;
        }

        public static void Set<T>(this IDiagnosisObject diagnosisObject, T propertyId, DateTime timeStamp, object value) where T: struct
        {
            // Convert.ChangeType turns the id, for example an enum member, into its int value,
            // which becomes the property key.
            var id = (int)Convert.ChangeType(propertyId, typeof(int));
            diagnosisObject.SetPropertyValue(id, timeStamp, value);
        }

        public static TV Get<TE, TV>(this IDiagnosisObject diagnosisObject, TE propertyId, TV defaultValue) where TE: struct where TV: struct
        {
            var id = (int)Convert.ChangeType(propertyId, typeof(int));
            // Unboxing to TV? requires the stored value to be a boxed TV or null; for example, an
            // int stored under an id read back as long throws InvalidCastException.
            var value = (TV?)diagnosisObject.GetPropertyValueOrNull(id);
            if (value == null)
            {
                return defaultValue;
            }

            return value.Value;
        }

        public static void SetMinMaxTimeProperties<T>(this IDiagnosisObject diagnosisObject, T minPropertyId, T maxPropertyId, DateTime timeStamp, long currentTime) where T: struct
        {
            // A missing minimum defaults to long.MaxValue, so the first sample always sets it:
            // samples 40 and then 55 give min 40 and max 40, then max 55.
            var min = diagnosisObject.Get(minPropertyId, long.MaxValue);
            if (currentTime < min)
            {
                diagnosisObject.Set(minPropertyId, timeStamp, currentTime);
            }

            // A missing maximum defaults to 0, so while no maximum is stored, a sample of 0 or
            // below does not create one.
            var max = diagnosisObject.Get(maxPropertyId, 0L);
            if (currentTime > max)
            {
                diagnosisObject.Set(maxPropertyId, timeStamp, currentTime);
            }
        }

        public static void SetLastAndMaxTimeProperties<T>(this IDiagnosisObject diagnosisObject, T lastPropertyId, T maxPropertyId, DateTime timeStamp, long currentTime) where T: struct
        {
            // Last is overwritten on every call, while max is raised only when the new sample is
            // larger.
            diagnosisObject.Set(lastPropertyId, timeStamp, currentTime);

            var max = diagnosisObject.Get(maxPropertyId, 0L);
            if (currentTime > max)
            {
                diagnosisObject.Set(maxPropertyId, timeStamp, currentTime);
            }
        }

        private static int[] GetCurrentErrorPropertyIds(DiagnosisObjectType objectType)
        {
            if (objectType == DiagnosisObjectType.EndPoint)
            {
                return new[] { (int)EndPointPropertyIdType.CurrentConnectionState };
            }

            return Array.Empty<int>();
        }
    }
}
