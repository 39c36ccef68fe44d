/*
 * A data table as an array of rows, serializable for service results.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class EndPointDataTable {
		[DataMember]
		public EndPointDataTableRow[] Rows { get; set; }
	}
}
