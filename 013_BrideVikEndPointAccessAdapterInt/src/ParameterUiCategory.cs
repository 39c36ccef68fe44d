/*
 * Named category with an id and display name, plus a string array of the parameters it groups,
 * returned by IParametersUiSupport.GetCategories.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class ParameterUiCategory {
		[DataMember]
		public string Id { get; set; }
		[DataMember]
		public string DisplayName { get; set; }
		[DataMember]
		public string[] Parameters { get; set; }
	}
}
