/*
 * Acts as a service provider that hands out the adapter's parts by interface. A request for
 * IEndPointAccessAdapter creates a new adapter on every call. Endpoint access support and data
 * point support are created on first request and then cached. Context support is answered by the
 * object itself, and any other type gives null. Interfaces are matched by simple type name through
 * AdapterUtilities.
 */
using System;
using BrideVik.EndPointAccessAdapter.Interfaces;
using System.Collections.Generic;

namespace BrideVik.EndPointAccessAdapter.Base
{
    /// <summary>
    /// Provides access to adapter via GetService method of IServiceProvider interface
    /// </summary>
    public abstract class AdapterBase : MarshalByRefObject, IServiceProvider, IDataPointContextSupport
    {
        /// <summary>
        /// Both fields start null and are filled on first request; they are never reset.
        /// </summary>
        private IEndPointAccessSupport m_EndPointAccessSupport;
        private IDataPointSupport m_DataPointSupport;

        protected abstract IEndPointAccessAdapter CreateEndPointAccessAdapter();
        protected abstract IEndPointAccessSupport CreateEndPointAccessSupport();

        public virtual object GetService(Type serviceType)
        {
            if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IEndPointAccessAdapter)))
            {
                // Not cached, so each caller gets its own adapter with its own connection state.
                return CreateEndPointAccessAdapter();
            }

            if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IEndPointAccessSupport)))
            {
                if (m_EndPointAccessSupport == null)
                {
                    m_EndPointAccessSupport = CreateEndPointAccessSupport();
                }
                return m_EndPointAccessSupport;
            }

            if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IDataPointSupport)))
            {
                if (m_DataPointSupport == null)
                {
                    // The default factory returns null, so nothing is cached and the factory runs
                    // again on each request.
                    m_DataPointSupport = CreateDataPointSupport();
                }
                return m_DataPointSupport;
            }

            if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IDataPointContextSupport)))
            {
                return this;
            }

            return null;
        }

        protected virtual IDataPointSupport CreateDataPointSupport()
        {
            return null;
        }

        public virtual DataPointContextType GetDataPointContextType(
            string address, IEnumerable<OnlineNamedParameter> parameters
            )
        {
            // Every address and parameter set is classified as View unless a subclass overrides
            // this.
            return DataPointContextType.View;
        }
    }
}
