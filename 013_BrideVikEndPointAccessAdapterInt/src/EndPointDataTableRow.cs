/*
 * One data table row as an array of item strings.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class EndPointDataTableRow {
		[DataMember]
		public string[] Items { get; set; }
	}
}
