/*
 * Configuration contract for one data point, whose extra information travels in an object-typed
 * member that is resolved through a known-type list.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System;
    using System.Runtime.Serialization;

	[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
    [KnownType(nameof(GetKnownTypes))]
	public class DataPointData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
		public string Address { get; set; }

		[DataMember]
		public DataPointDataType Type { get; set; }

		[Obsolete("Feature deactivated in 2023")]
		[DataMember]
		public bool IsControlPinRequired { get; set; }

		[DataMember]
        public NamedParameterData[] Parameters { get; set; }

		[Obsolete("Use AdditionalInfo now - 2023")]
		[DataMember]
		public bool IsExpression { get; set; }

		[Obsolete("Use AdditionalInfo now - 2023")]
		[DataMember]
		public DataPointRecordingData Recording { get; set; }

		[DataMember]
		public object AdditionalInfo { get; set; }

        public static Type[] GetKnownTypes()
        {
            return new[] { typeof(ScriptDataPointInfo), typeof(LocalDataPointInfo), typeof(DataPointRecordingData) };
        }
	}
}
