/*
 * Wraps one configured data point together with its end point and that end point's access object,
 * and turns it into the request objects the end point adapter expects. The unique name is built
 * once in the constructor from the end point name, a dot and the data point name; for example
 * "Boiler" and "Temp" give "Boiler.Temp". CreateEndPointDataPoint builds a plain point once and
 * then reuses it. CreateEndPointDataTableDataPoint builds a fresh table point on each call,
 * merging configured and per-request parameters. Both pick the address by the end point's
 * identification type.
 */
using System;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class DataPointInfo
    {
        public EndPointAdapterData EndPointAdapterData { get; }
        public DataPointData DataPointData { get; }
        public string DataPointName => DataPointData.Name;
        /// <summary>
        /// Only the ReadWrite type allows writing; any other type counts as read-only.
        /// </summary>
        public bool IsWriteAllowed => DataPointData.Type == DataPointDataType.ReadWrite;
        public string UniqueDataPointName { get; }
        public IManagedEndPointAccess ManagedEndPointAccess { get; }
        /// <summary>
        /// True only when the additional info is a ScriptDataPointInfo; null additional info gives
        /// false.
        /// </summary>
        public bool IsScript => DataPointData.AdditionalInfo is ScriptDataPointInfo;
        public bool IsSystemDataPoint { get; }

        /// <summary>
        /// All three references are required. isSystemDataPoint is stored as given; the value
        /// caches read it to keep such points out of their watch list.
        /// </summary>
        public DataPointInfo(EndPointAdapterData endPointData, DataPointData dataPointData, IManagedEndPointAccess managedEndPointAccess, bool isSystemDataPoint)
        {
            if (endPointData == null)
                throw new ArgumentNullException(nameof(endPointData));

            if (dataPointData == null)
                throw new ArgumentNullException(nameof(dataPointData));

            if (managedEndPointAccess == null)
                throw new ArgumentNullException(nameof(managedEndPointAccess));

            EndPointAdapterData = endPointData;
            DataPointData = dataPointData;
            ManagedEndPointAccess = managedEndPointAccess;

            // Computed once here, after the properties are assigned. A null name concatenates as
            // empty, so a null end point name with "Temp" gives ".Temp".
            UniqueDataPointName = EndPointAdapterData.Name + "." + dataPointData.Name;
            IsSystemDataPoint = isSystemDataPoint;
        }

        private string GetAppliedDataPointAddress()
        {
            string datapointAddress;
            // With name-based identification, the data point name stands in when no address is
            // configured. With any other identification type the address is used as is, even when
            // it is null or empty.
            if (ManagedEndPointAccess.DataPointIdentificationType == DataPointIdentificationType.Name)
            {
                if (string.IsNullOrEmpty(DataPointData.Address))
                    datapointAddress = DataPointData.Name;
                else
                    datapointAddress = DataPointData.Address;
            }
            else
            {
                datapointAddress = DataPointData.Address;
            }

            return datapointAddress;
        }

        /// <summary>
        /// Filled lazily by CreateEndPointDataPoint and never reset, so every later caller gets the
        /// same instance.
        /// </summary>
        private EndPointDataPoint m_CachedEndPointDataPoint;

        /// <summary>
        /// Returns the cached instance after the first call, so the identification type and
        /// parameters are read only on that first call.
        /// </summary>
        public EndPointDataPoint CreateEndPointDataPoint()
        {
            if (m_CachedEndPointDataPoint == null)
                m_CachedEndPointDataPoint = CreateEndPointDataPoint(ManagedEndPointAccess.DataPointIdentificationType, DataPointData);

            return m_CachedEndPointDataPoint;
        }

        /// <summary>
        /// Not cached, because the last modification id and the request parameters differ per call.
        /// Configured parameters come first and request parameters are appended, so a name present
        /// in both appears twice; configured [A] plus request [B] gives [A, B]. When both sources
        /// are null, Parameters stays null rather than empty.
        /// </summary>
        public EndPointDataTableDataPoint CreateEndPointDataTableDataPoint(string lastModificationId, System.Collections.Generic.IEnumerable<DataPointParameter> requestParameters)
        {
            System.Collections.Generic.List<NamedValueParameter> overallParameters = null;

            if (DataPointData.Parameters != null)
            {
                overallParameters = DataPointData.Parameters.Select(a => new NamedValueParameter { Name = a.Name, Value = a.Value }).ToList();
            }

            if (requestParameters != null)
            {
                if (overallParameters == null)
                    overallParameters = new System.Collections.Generic.List<NamedValueParameter>();

                foreach (var a in requestParameters)
                {
                    overallParameters.Add(new NamedValueParameter { Name = a.Name, Value = a.Value });
                }
            }

            return new EndPointDataTableDataPoint
            {
                DataPointAddress = GetAppliedDataPointAddress(),
                LastModificationId = lastModificationId,
                Parameters = overallParameters?.ToArray()
            };
        }

        /// <summary>
        /// Uses the same address rule as GetAppliedDataPointAddress, but takes the identification
        /// type as an argument. Parameters are copied into new NamedValueParameter objects, and
        /// stay null when none are configured.
        /// </summary>
        private static EndPointDataPoint CreateEndPointDataPoint(EndPointAccessAdapter.Interfaces.DataPointIdentificationType dataPointIdentificationType, DataPointData dataPointData)
        {
            if (dataPointData == null)
                throw new ArgumentNullException(nameof(dataPointData));

            NamedValueParameter[] convertedParameters = null;

            if (dataPointData.Parameters != null)
            {
                convertedParameters = dataPointData.Parameters.Select(a => new NamedValueParameter { Name = a.Name, Value = a.Value }).ToArray();
            }

            string datapointAddress;
            if (dataPointIdentificationType == DataPointIdentificationType.Name)
            {
                if (string.IsNullOrEmpty(dataPointData.Address))
                    datapointAddress = dataPointData.Name;
                else
                    datapointAddress = dataPointData.Address;
            }
            else
            {
                datapointAddress = dataPointData.Address;
            }

            return new EndPointDataPoint
            {
                DataPointAddress = datapointAddress,
                Parameters = convertedParameters
            };
        }

        public override string ToString()
        {
            return "DataPointInfo: " + UniqueDataPointName;
        }
    }
}
