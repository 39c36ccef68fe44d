/*
 * Visibility and enabled flags for one parameter's UI, returned by
 * IParametersUiSupport.GetParameterState.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	[DataContract]
	public class ParameterUiState {
		[DataMember]
		public bool IsVisible { get; set; }
		[DataMember]
		public bool IsEnabled { get; set; }
	}
}
