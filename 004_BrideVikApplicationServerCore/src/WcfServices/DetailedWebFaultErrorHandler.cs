using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace BrideVik.ApplicationServer.Core.WcfServices
{
    /// <summary>
    /// Answers a DetailedWebFaultException thrown by a device API operation with its HTTP status code
    /// and its error text as the body, on every channel of the host it is added to.
    /// </summary>
    public sealed class DetailedWebFaultErrorHandler : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return error is DetailedWebFaultException;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (error is DetailedWebFaultException webFault)
            {
                fault = Message.CreateMessage(version, null, (object)webFault.Detail);
                fault.Properties.Add(HttpResponseMessageProperty.Name, new HttpResponseMessageProperty { StatusCode = webFault.StatusCode });
            }
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
