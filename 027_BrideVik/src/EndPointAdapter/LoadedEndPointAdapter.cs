/*
 * Wraps a loaded adapter, held only as object, together with its installed description and an
 * optional UI provider, and exposes the adapter's capabilities as typed properties. Each
 * capability comes from IServiceProvider.GetService, called on the adapter or on the
 * IEndPointAccessSupport service it returns. Every accessor traces exceptions and returns null
 * instead of throwing. For the data point address configuration panel factory and the data point
 * importer, the UI provider is asked first when an adapter GUID is known, and the adapter is the
 * fallback. Only the panel factory lookup is cached, so the other properties query the adapter on
 * each access.
 */
using System;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAdapter
{
    /// <summary>
    /// wrapper around ExternalEndPointAdapter and InProcessEndPointAdapter 
    /// so that higher level code can work with a similar interface for both
    /// </summary>
    public class LoadedEndPointAdapter
    {
        public EndPointAdapterAvailabilityType Availability { get; private set; }
        public InstalledAdapterDescription InstalledAdapterDescription { get; private set; }

        /// <summary>
        /// May be null, in which case every capability accessor returns null and HasAdapter is
        /// false.
        /// </summary>
        readonly object m_Adapter;
        /// <summary>
        /// May be null, in which case importers and panel factories are looked up only on the
        /// adapter.
        /// </summary>
        readonly IEndPointUiProvider m_OptionalEndPointUiProvider;

        /// <summary>
        /// Gets a value indicating whether this instance has an adapter implementation.
        /// </summary>
        public bool HasAdapter
        {
            get { return m_Adapter != null; }
        }
        
        public IEndPointAccessSupport EndPointAccessSupport
        {
            get
            {
                try
                {
                    return GetEndPointAccessSupport(m_Adapter);
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                    return null;
                }
            }
        }

        public IParametersUiSupport EndPointAccessParametersUiSupport
        {
            get
            {
                try
                {
                    // Queried on the IEndPointAccessSupport service rather than on the adapter
                    // itself. A null access support makes GetService return null.
                    return GetService<IParametersUiSupport>(GetEndPointAccessSupport(m_Adapter));
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                    return null;
                }
            }
        }

        public IDataPointSupport DataPointSupport
        {
            get
            {
                try
                {
                    if (m_Adapter == null)
                    {
                        return null;
                    }
                    return GetService<IDataPointSupport>(m_Adapter);
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Null until the first lookup. Afterwards it holds the result even when no factory was
        /// found, so a missing factory is not searched for again.
        /// </summary>
        ServiceReference<IDataPointAddressConfigurationPanelFactory> m_DataPointAddressConfigurationPanelFactory;
        public IDataPointAddressConfigurationPanelFactory DataPointAddressConfigurationPanelFactory
        {
            get
            {
                try
                {
                    if (m_Adapter == null)
                    {
                        return null;
                    }
                    // The lock makes concurrent first callers run the lookup once and then share
                    // the cached reference.
                    lock (this)
                    {
                        if (m_DataPointAddressConfigurationPanelFactory == null)
                        {
                            // try to get it from the ui provider first
                            var adaptetGuid = GetAdapterGuid();
                            if (m_OptionalEndPointUiProvider != null
                                && ! string.IsNullOrEmpty(adaptetGuid))
                            {
                                // A factory from the UI provider is cached and returned. A null
                                // answer falls through to the adapter lookup.
                                var optionalDataPointAddressConfigurationPanelFactory 
                                    = m_OptionalEndPointUiProvider.GetDataPointAddressConfigurationPanelFactoryOrNull(
                                    InstalledAdapterDescription.AdapterDescription.AdapterGuid);
                                if (optionalDataPointAddressConfigurationPanelFactory != null)
                                {
                                    m_DataPointAddressConfigurationPanelFactory 
                                        = new ServiceReference<IDataPointAddressConfigurationPanelFactory>(optionalDataPointAddressConfigurationPanelFactory);
                                    return m_DataPointAddressConfigurationPanelFactory.ServiceOrNull;
                                }
                            }

                            // try to get it from the adapter, if there is one
                            IDataPointAddressConfigurationPanelFactory factoryFromAdapter = null;
                            // The factory is looked up on the adapter's IDataPointSupport service.
                            // When that service is missing, a reference holding null is cached.
                            var endPointAccessSupport = GetService<IDataPointSupport>(m_Adapter);
                            if (endPointAccessSupport != null)
                            {
                                factoryFromAdapter = GetService<IDataPointAddressConfigurationPanelFactory>(
                                    endPointAccessSupport);
                            }
                            m_DataPointAddressConfigurationPanelFactory 
                                = new ServiceReference<IDataPointAddressConfigurationPanelFactory>(factoryFromAdapter);
                        }
                    }
                    return m_DataPointAddressConfigurationPanelFactory.ServiceOrNull;
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                    return null;
                }
            }
        }

        public IDataPointContextSupport DataPointContextSupport
        {
            get
            {
                try
                {
                    if (m_Adapter == null)
                    {
                        return null;
                    }
                    return GetService<IDataPointContextSupport>(m_Adapter);
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                    return null;
                }
            }
        }

        public IAddressSupport AddressSupport
        {
            get
            {
                try
                {
                    // Goes through the EndPointAccessSupport property, so its failures are already
                    // traced and show up here as null.
                    var endPointAccessSupport = EndPointAccessSupport;
                    if (endPointAccessSupport == null)
                    {
                        return null;
                    }
                    return GetService<IAddressSupport>(endPointAccessSupport);

                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                    return null;
                }
            }
        }

        public IDataPointImporter DataPointImporter
        {
            get
            {
                try
                {
                    if (m_Adapter == null)
                    {
                        return null;
                    }

                    // try to get it from the ui provider first
                    var adaptetGuid = GetAdapterGuid();
                    // The importer is not cached, so every access asks the UI provider again and
                    // then the adapter.
                    if (m_OptionalEndPointUiProvider != null
                        && ! string.IsNullOrEmpty(adaptetGuid))
                    {
                        var optionalDataPointImporter = m_OptionalEndPointUiProvider.GetDataPointImporterOrNull(adaptetGuid);
                        if (optionalDataPointImporter != null)
                        {
                            return optionalDataPointImporter;
                        }
                    }

                    // otherwise try to get it from the adapter
                    return GetService<IDataPointImporter>(m_Adapter);
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                    return null;
                }
            }
        }

        internal static IEndPointAccessSupport GetEndPointAccessSupport(object adapter)
        {
            // A null adapter gives null. Exceptions from the lookup are traced here, so the
            // calling properties only ever see a null result.
            if (adapter == null)
            {
                return null;
            }
            try
            {
                return GetService<IEndPointAccessSupport>(adapter);
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// Creates a new instance of an <see cref="IEndPointAccessAdapter"/>.
        /// </summary>
        /// <returns></returns>
        public IEndPointAccessAdapter CreateEndPointAccessAdapter()
        {
            if (m_Adapter == null)
            {
                return null;
            }
            try
            {
                // The instance comes from the adapter's GetService for IEndPointAccessAdapter.
                // Failures are traced and yield null.
                return GetService<IEndPointAccessAdapter>(m_Adapter);
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// Creates a new instance of the LoadedEndPointAdapter class.
        /// </summary>
        public LoadedEndPointAdapter(EndPointAdapterAvailabilityType availability, InstalledAdapterDescription installedAdapterDescription, object adapter, IEndPointUiProvider optionalEndPointUiProvider)
        {
            Availability = availability;
            m_Adapter = adapter;
            InstalledAdapterDescription = installedAdapterDescription;
            m_OptionalEndPointUiProvider = optionalEndPointUiProvider;
        }

        /// <summary>
        /// Checks if this adapter is different to the one passed in as parameter and the installed version is higher.
        /// </summary>
        /// <param name="adapterVersion"></param>
        /// <returns></returns>
        public bool IsInstalledAdapterNewer(Version adapterVersion)
        {
            if (InstalledAdapterDescription == null)
            {
                return false;
            }
            if (InstalledAdapterDescription.AdapterDescription == null)
            {
                return false;
            }
            // Example: with 2.1 installed and 2.0 passed in, this returns true. Equal versions
            // return false here and in IsInstalledAdapterOlder, and so does a missing installed
            // description.
            if(InstalledAdapterDescription.AdapterDescription.AdapterVersion > adapterVersion)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if this adapter is different to the one passed in as parameter and the installed version is lower.
        /// </summary>
        /// <param name="adapterVersion"></param>
        /// <returns></returns>
        public bool IsInstalledAdapterOlder(Version adapterVersion)
        {
            if (InstalledAdapterDescription == null)
            {
                return false;
            }
            if (InstalledAdapterDescription.AdapterDescription == null)
            {
                return false;
            }
            // Only a strictly lower installed version counts: with 1.9 installed and 2.0 passed
            // in, this returns true.
            if (InstalledAdapterDescription.AdapterDescription.AdapterVersion < adapterVersion)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the component is null, is not an IServiceProvider, or has no service
        /// of type T. A service object of another type makes the cast throw, and the calling
        /// accessors catch and trace that.
        /// </summary>
        static T GetService<T>(object component) where T : class
        {
            if (component == null)
            {
                return null;
            }
            var provider = component as IServiceProvider;
            if (provider == null)
            {
                return null;
            }
            return (T)provider.GetService(typeof(T));
        }

        /// <summary>
        /// Null when the installed description or its package data is missing. Callers treat null
        /// or empty as no GUID and then skip the UI provider.
        /// </summary>
        private string GetAdapterGuid()
        {
            return InstalledAdapterDescription?.AdapterDescription?.AdapterGuid;
        }
    }

    /// <summary>
    /// Small convenience type to represent a Nullable value with multiple values of different states.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class ServiceReference<T> where T : class
    {
        /// <summary>
        /// A reference holding null marks a finished lookup that found nothing. Having no reference
        /// at all means no lookup has run yet.
        /// </summary>
        public ServiceReference(T serviceOrNull)
        {
            ServiceOrNull = serviceOrNull;
        }

        public T ServiceOrNull { get; }
    }
}
