using System;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[Serializable]
	public class DataPointDescription {
		public string Name { get; set; }
		public string Group { get; set; }
		public string Comment { get; set; }

		public string Address { get; set; }
		/// <remarks>Mandatory since version 1.7.0</remarks>
		public DataPointAccessType AccessType { get; set; }
		/// <remarks>Mandatory since version 1.7.0</remarks>
		public DataPointValueType? ValueType { get; set; }

		/// <summary>
		/// Parameterless constructor for serialization and object initializers; it leaves
		/// AccessType as StatusValue and ValueType as null.
		/// </summary>
		public DataPointDescription() {
		}

		/// <param name="accessType">Mandatory since version 1.7.0</param>
		/// <param name="valueType">Mandatory since version 1.7.0</param>
		public DataPointDescription(
			string name,
			string group,
			string comment,
			string address,
			DataPointAccessType accessType,
			DataPointValueType? valueType
		) {
			Name = name;
			Group = group;
			Comment = comment;
			Address = address;
			AccessType = accessType;
			ValueType = valueType;
		}
	}
}
