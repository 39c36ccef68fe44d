namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{	/// <summary>
	/// The class provides a common endpoint configuration.
	/// </summary>
	public sealed class CommonConfiguration
	{
		#region Public properties

		/// <summary>
		/// The operation mode, conventional or custom.
		/// </summary>
		public OperationMode OperationMode { get; }

		/// <summary>
		/// The used transfer protocol (HTTP or HTTPS)
		/// </summary>
		public ProtocolType Protocol { get; }

        /// <summary>
        /// The port number to use. Usually 80 for HTTP and 443 for HTTPS.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// The read timeout time span. Keep value low!
        /// </summary>
        public int TimeoutInMilliseconds { get; }

        #endregion
        #region Construction and destruction

        /// <summary>
        /// Values are stored unchanged. The port and timeout are not range-checked, so zero or
        /// negative values pass through.
        /// </summary>
        public CommonConfiguration(OperationMode operationMode, ProtocolType protocol, int port, int timeout)
        {   OperationMode = operationMode;
            Protocol = protocol;
            Port = port;
            TimeoutInMilliseconds = timeout;
        }

        #endregion
    }

}
