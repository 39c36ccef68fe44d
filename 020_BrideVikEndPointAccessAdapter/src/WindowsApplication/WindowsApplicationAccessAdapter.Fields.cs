using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndpointAccessAdapter.WindowsApplication.Library.Internal;

namespace BrideVik.EndpointAccessAdapter.WindowsApplication
{
    /// <summary>
    /// Parameter names, defaults and state of the adapter.
    /// </summary>
    public partial class WindowsApplicationAccessAdapter
    {
        /// <summary>
        /// Name of the parameter holding the channel name the application's library listens on.
        /// </summary>
        public const string ChannelName = "ChannelName";
        public const string ChannelNameDefaultValue = "WindowsApplication";
        public const string TimeoutMillisecondsParameterName = "TimeoutMilliseconds";
        public const int TimeoutMillisecondsParameterNameDefaultValue = 5000;
        public const string DataPointContextTypeParameterName = "DataPointContextType";

        private readonly NetTcpChannelFactory m_ApplicationChannelFactory;
        private IWindowsApplicationEndPointAccess m_OnlineAccessClient;
        private string m_ChannelName;
        private int m_TimeoutMilliseconds = TimeoutMillisecondsParameterNameDefaultValue;
        private string m_Address;
        private DataPointContextType m_DataPointContextType;
        private bool m_Initialized;
        private volatile bool m_IsConnected;
    }
}
