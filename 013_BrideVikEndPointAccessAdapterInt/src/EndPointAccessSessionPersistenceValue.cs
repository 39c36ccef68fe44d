/*
 * One saved session entry, a user, name and value triple, used as the array element of
 * IEndPointAccessSessionPersistence Save and Load.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class EndPointAccessSessionPersistenceValue {
		[DataMember]
		public string User { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public string Value { get; set; }
	}
}
