/*
 * Serves an adapter's services by requested interface. Each request for an end point access
 * adapter gets a new instance from the subclass, support objects are created on first request and
 * then reused, and the adapter itself answers for data point context. Unknown types yield null.
 */
using System;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Base
{
    public abstract class AdapterBase
        : MarshalByRefObject
        , IServiceProvider
        , IDataPointContextSupport
    {
        #region Fields

        private IEndPointAccessSupport m_EndPointAccessSupport;
        private IDataPointSupport m_DataPointSupport;

        #endregion

        #region Methods

        /// <summary>
        /// Returns an object that implements the specified type of the service.
        /// </summary>
        /// <param name="serviceType">The service type.</param>
        /// <returns>An instance of <see cref="IEndPointAccessSupport"/> or null if not supported by the client.</returns>
        public virtual object GetService(Type serviceType)
        {
            // Matching is by interface name only, so a type from another namespace or assembly
            // with the same name also matches.
            if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IEndPointAccessAdapter)))
            {
                return CreateEndPointAccessAdapter();
            }
            if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IEndPointAccessSupport)))
            {
                // Created on first request and cached; the same instance is returned for all later
                // requests.
                if (m_EndPointAccessSupport == null)
                {
                    m_EndPointAccessSupport = CreateEndPointAccessSupport();
                }
                return m_EndPointAccessSupport;
            }
            if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IDataPointSupport)))
            {
                // With the default factory returning null, nothing is cached, so the factory runs
                // again on each request and the service stays unsupported.
                if (m_DataPointSupport == null)
                {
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

        protected abstract IEndPointAccessAdapter CreateEndPointAccessAdapter();

        protected abstract IEndPointAccessSupport CreateEndPointAccessSupport();

        protected virtual IDataPointSupport CreateDataPointSupport()
        {
            return null;
        }

        public virtual DataPointContextType GetDataPointContextType(string address, System.Collections.Generic.IEnumerable<OnlineNamedParameter> parameters)
        {
            // Returns Global for any address and parameters unless a subclass overrides it.
            return DataPointContextType.Global;
        }

        #endregion
    }
}
