/*
 * Read value with its access state, and an error info that is omitted from the output when null.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [DataContract]
    [DebuggerDisplay("{ToString()}")]
    public class StatusValue
	{
		[DataMember]
		public AccessState AccessState { get; set; }

		[DataMember]
		public string Value { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public DataPointReadErrorInfo ErrorInfo { get; set; }

		/// <summary>
		/// Example: Value 42 gives "StatusValue: Value=42; AccessState=" followed by the enum
		/// member's name.
		/// </summary>
		public override string ToString()
		{
			return nameof(StatusValue) + $": Value={this.Value}; AccessState={this.AccessState}";
		}
	}
}
