/*
 * Hosts the configuration WCF service on a local named pipe, so processes on the same machine can
 * reach it. Start creates and opens a ServiceHost with two endpoints, one for each configuration
 * contract. Dispose aborts the host. Both run under a lock on the instance.
 */
using System;
using System.ServiceModel;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.WcfServices;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement
{
    public sealed class WcfConfigurationListener : IDisposable
    {
        private ServiceHost m_ServiceHost;

        private const string m_PipeName = "Unified_E_Service_Configuration";

        internal void Start()
        {
            lock (this)
            {
                // A second Start on a running listener throws NotSupportedException; after Dispose
                // the field is null again, so Start builds a new host.
                if (m_ServiceHost != null)
                {
                    throw new NotSupportedException("WcfConfigurationListener already running");
                }

                var uri = new Uri("net.pipe://localhost/" + m_PipeName);

                m_ServiceHost = new ServiceHost(typeof (WcfConfigurationService), uri);

                var binding = new NetNamedPipeBinding();
                binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                binding.MaxReceivedMessageSize = int.MaxValue;
                binding.MaxBufferSize = int.MaxValue;
                m_ServiceHost.AddServiceEndpoint(typeof (ICommonConfigurationService), binding, typeof (ICommonConfigurationService).Name);

                binding = new NetNamedPipeBinding();
                binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                binding.MaxReceivedMessageSize = int.MaxValue;
                binding.MaxBufferSize = int.MaxValue;
                m_ServiceHost.AddServiceEndpoint(typeof(IApplicationConfigurationService), binding, typeof(IApplicationConfigurationService).Name);

                m_ServiceHost.Open();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Stop()
        {
            lock (this)
            {
                if (m_ServiceHost != null)
                {
                    try
                    {
                        // Abort tears the host down at once without waiting for open calls to
                        // finish; a failure is only traced, and the field is cleared either way.
                        m_ServiceHost.Abort();
                    }
                    catch (Exception e)
                    {
                        AppTracer.WriteLine(e);
                    }
                    m_ServiceHost = null;
                }
            }
        }
    }
}
