using System;
using System.ServiceModel;
using BrideVik.EndpointAccessAdapter.WindowsApplication.Library.Internal;

namespace BrideVik.EndpointAccessAdapter.WindowsApplication
{
    /// <summary>
    /// Finds the application's service among the ports its library may take
    /// (InternalConstants.LocalHttpStartPort and the 99 after it) and opens a net.tcp channel to
    /// it. A port counts when its service answers with the wanted channel name.
    /// </summary>
    internal sealed class NetTcpChannelFactory
    {
        private const int PortCount = 100;

        /// <summary>
        /// Returns null when no application serves the channel.
        /// </summary>
        public T CreateChannel<T>(string channelName, int timeoutMilliseconds) where T : class
        {
            if (channelName == null)
            {
                throw new ArgumentNullException(nameof(channelName));
            }

            var timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds > 0 ? timeoutMilliseconds : 5000);
            var binding = new NetTcpBinding(SecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                OpenTimeout = timeout,
                CloseTimeout = timeout,
                SendTimeout = timeout,
                ReceiveTimeout = timeout
            };

            for (int port = InternalConstants.LocalHttpStartPort; port < InternalConstants.LocalHttpStartPort + PortCount; port++)
            {
                var address = new EndpointAddress(InternalConstants.GetTcpUri(port) + "/" + channelName + "/" + typeof(T).Name);
                var channel = new ChannelFactory<T>(binding, address).CreateChannel();
                try
                {
                    var version = channel as IWindowsApplicationAdapterInterfaceVersion;
                    if (version == null || version.GetChannelName() == channelName)
                    {
                        return channel;
                    }
                }
                catch (Exception)
                {
                    // nothing or another application listens here
                }

                CloseChannel(channel);
            }

            return null;
        }

        /// <summary>
        /// Closes a channel; a faulted one is aborted. Null is ignored.
        /// </summary>
        public void CloseChannel(object channel)
        {
            var communicationObject = channel as ICommunicationObject;
            if (communicationObject == null)
            {
                return;
            }

            try
            {
                if (communicationObject.State == CommunicationState.Faulted)
                {
                    communicationObject.Abort();
                }
                else
                {
                    communicationObject.Close();
                }
            }
            catch (Exception)
            {
                communicationObject.Abort();
            }
        }
    }
}
