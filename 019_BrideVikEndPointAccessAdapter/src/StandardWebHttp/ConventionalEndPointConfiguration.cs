/*
 * Immutable settings that choose collective or per-address reads, choose POST or PUT for writes,
 * and supply the read and liveness paths.
 */
namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
	public sealed class ConventionalEndPointConfiguration
	{
		/// <summary>
		/// CollectiveRead makes the client reject all writes.
		/// </summary>
		public ConventionalAccessType AccessType { get; }

		public WriteRequestMethodType WriteRequestMethodType { get; }

		public string ReadPathExtension { get; }

		public string IsAlivePathExtension { get; }

		public ConventionalEndPointConfiguration(ConventionalAccessType accessType, WriteRequestMethodType writeRequestMethodType, string readPathExtension, string isAlivePathExtension)
		{
			AccessType = accessType;
			WriteRequestMethodType = writeRequestMethodType;
			ReadPathExtension = readPathExtension;
			IsAlivePathExtension = isAlivePathExtension;
		}
	}
}
