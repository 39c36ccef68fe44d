using System;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    /// <summary>
    /// Lets the server's own functions (global actions, recordings, recipes) read and write data
    /// points through the value cache, in the global context and without registering the points for
    /// polling.
    /// </summary>
    public sealed class SpecificSimpleValueTagServiceAccess : ISimpleDataPointValueAccess
    {
        private readonly SimpleValueDataPointCache m_SimpleValueDataPointCache;

        public SpecificSimpleValueTagServiceAccess([NotNull] SimpleValueDataPointCache simpleValueDataPointCache)
        {
            m_SimpleValueDataPointCache = simpleValueDataPointCache ?? throw new ArgumentNullException(nameof(simpleValueDataPointCache));
        }

        public StatusValue[] ReadValues(string[] dataPoints)
        {
            return m_SimpleValueDataPointCache.ReadValues(dataPoints, DataPointAccessContext.GlobalContext, true, null);
        }

        public SetValuesResult WriteValues(string[] dataPointNames, string[] newValues)
        {
            return m_SimpleValueDataPointCache.WriteValues(dataPointNames, newValues, DataPointAccessContext.GlobalContext);
        }
    }
}
