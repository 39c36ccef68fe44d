/*
 * Carries the batch of points stored by one external write to DataPointsExternallyModified
 * subscribers; the constructor refuses a null batch and keeps the sequence it was given.
 */
using System;
using System.Collections.Generic;

namespace BrideVik.EndpointAccessAdapter.WindowsApplication.Library
{
    public class DataPointExternallyModifiedEventArgs : EventArgs
    {
        public IEnumerable<ModifiedDataPoint> ModifiedDataPoints { get; }

        internal DataPointExternallyModifiedEventArgs(IEnumerable<ModifiedDataPoint> modifiedDataPoints)
        {
            if (modifiedDataPoints == null)
            {
                throw new ArgumentNullException(nameof(modifiedDataPoints));
            }
            ModifiedDataPoints = modifiedDataPoints;
        }
    }
}
