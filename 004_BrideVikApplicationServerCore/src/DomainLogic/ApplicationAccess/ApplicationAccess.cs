/*
 * Merges a configured end point address and named parameters with optional runtime overrides. It
 * uses the result to create and initialize an access adapter for an end point package that the
 * adapter service has loaded. The static utilities decide precedence: a set custom address
 * replaces the configured one, and a custom parameter replaces only a configured parameter of the
 * same name. ManagedEndPointAccess keeps the overrides under a parameter lock and lazily caches
 * the parameter descriptions, the identification type and the context type, querying the adapter
 * service whenever a value is missing. Updating the overrides, or a change to the service's
 * available adapters, requests an asynchronous reset. That reset clears the two cached type values
 * so the next read queries them again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndPointAdapter;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    /// <summary>
    /// Utility methods for end point access
    /// </summary>
    public static class EndPointAccessUtilities
    {
        /// <summary>
        /// Gets an address override
        /// </summary>
        /// <param name="address"></param>
        /// <param name="customAddress"></param>
        internal static string GetAddress(string address, StringEndPointParameterWrapper customAddress)
        {
            // A missing wrapper, or one whose IsSet is false, falls back to the configured
            // address, whatever Value the wrapper holds.
            if (customAddress != null && customAddress.IsSet)
            {
                return customAddress.Value;
            }

            return address;
        }

        /// <summary>
        /// Merges all named parameters into one collection
        /// </summary>
        /// <param name="originalParameters"></param>
        /// <param name="customParameters"></param>
        internal static IEnumerable<NamedParameterData> GetNamedParameters(
            IEnumerable<NamedParameterData> originalParameters, IEnumerable<NamedParameterData> customParameters)
        {
            List<NamedParameterData> parameters;
            // If AnyAllowNull rejects the configured sequence, the merge starts from a new empty
            // list. Otherwise ToList copies it, so the removals below never touch the caller's
            // sequence.
            if (originalParameters.AnyAllowNull())
            {
                parameters = originalParameters.ToList();
            }
            else
            {
                parameters = new List<NamedParameterData>();
            }

            if (customParameters.AnyAllowNull())
            {
                // Only names that are already configured get replaced, so a custom parameter with
                // an unknown name is dropped. The replacement is appended at the end, which
                // changes the order: configured [A, B, C] with custom [A'] gives [B, C, A'].
                foreach (var alternativeParameter in customParameters)
                {
                    // Each custom entry replaces only the first configured entry with its name. If
                    // a name is configured twice, one custom entry leaves the second occurrence in
                    // place.
                    var origParameter = parameters.FirstOrDefault(a => a.Name == alternativeParameter.Name);
                    if (origParameter != null)
                    {
                        parameters.Remove(origParameter);
                        parameters.Add(alternativeParameter);
                    }
                }
            }

            return parameters;
        }
    }

    /// <summary>
    /// Wraps an open end point access and disposes it on instance disposal
    /// </summary>
    public sealed class ManagedEndPointAccess : ManagedEndPointAccessBase, IManagedEndPointAccess
    {
        #region Private Fields

        private readonly EndPointAdapter.EndPointAdapterService m_EndPointAdapterService;
        private StringEndPointParameterWrapper m_CustomAddress;
        private IEnumerable<NamedParameterData> m_CustomParameters;
        /// <summary>
        /// Guards the custom address, the custom parameters and the description cache. The two type
        /// caches are guarded by locking on the instance instead.
        /// </summary>
        private readonly object m_ParametersLock = new object();
        /// <summary>
        /// Null both before the first load and while the adapter package is not installed.
        /// </summary>
        private List<OnlineNamedParameterDescription> m_OnlineNamedParameterDescriptions;
        /// <summary>
        /// Null until the first property read, and again after ResetOverride.
        /// </summary>
        private DataPointIdentificationType? m_DataPointIdentificationType;
        private DataPointContextType? m_DataPointContextType;
        /// <summary>
        /// When non-null, this adapter is handed out instead of one built from the service.
        /// </summary>
        private readonly IEndPointAccessAdapter m_InternalEndPointAccessAdapter;

        #endregion

        /// <summary>
        /// Gets the online provided named parameter descriptions
        /// </summary>
        public List<OnlineNamedParameterDescription> OnlineNamedParameterDescriptions
        {
            get
            {
                lock (m_ParametersLock)
                {
                    // While the package is not installed, the cache is dropped on every read, so a
                    // later install is picked up. A null load result is retried on the next read,
                    // while an empty or filled list stays cached.
                    if (!IsAdapterInstalled())
                    {
                        m_OnlineNamedParameterDescriptions = null;
                    }
                    else if (m_OnlineNamedParameterDescriptions == null)
                    {
                        m_OnlineNamedParameterDescriptions = GetOnlineNamedParameterDescriptions();
                    }

                    return m_OnlineNamedParameterDescriptions;
                }
            }
        }

        /// <summary>
        /// Gets the custom address if defined
        /// </summary>
        public StringEndPointParameterWrapper CustomAddress
        {
            get
            {
                lock (m_ParametersLock)
                {
                    return m_CustomAddress;
                }
            }
        }

        /// <summary>
        /// Gets the custom parameters if defined
        /// </summary>
        public IEnumerable<NamedParameterData> CustomParameters
        {
            get
            {
                lock (m_ParametersLock)
                {
                    // Returns the same sequence reference passed to UpdateCustomParameters, so the
                    // lock covers only reading the field, not enumerating the sequence.
                    return m_CustomParameters;
                }

            }
        }





        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="endPointAdapterData"></param>
        /// <param name="endPointAdapterService"></param>
        /// <param name="endPointPersistencePath"></param>
        /// <param name="uniqueAdapterIndex"></param>
        /// <param name="diagnosisAccess"></param>
        /// <param name="internalEndPointAccessAdapter">Creator is responsible for initializing it</param>
        internal ManagedEndPointAccess(EndPointAdapterData endPointAdapterData, EndPointAdapter.EndPointAdapterService endPointAdapterService, string endPointPersistencePath, int uniqueAdapterIndex,
                                       IDiagnosisAccess diagnosisAccess, IEndPointAccessAdapter internalEndPointAccessAdapter = null)
            : base(endPointAdapterData, new EndPointDataStorage(endPointPersistencePath, endPointAdapterData.Name, uniqueAdapterIndex), diagnosisAccess, false)
        {
            if (endPointAdapterData == null) throw new ArgumentNullException("endPointAdapterData");
            if (endPointAdapterService == null) throw new ArgumentNullException("endPointAdapterService");
            if (endPointPersistencePath == null) throw new ArgumentNullException("endPointPersistencePath");

            m_EndPointAdapterService = endPointAdapterService;
            m_InternalEndPointAccessAdapter = internalEndPointAccessAdapter;

            // Removed again in Dispose, so the service stops calling this instance once it is
            // disposed.
            m_EndPointAdapterService.PropertyChanged += EndPointAdapterServiceOnPropertyChanged;
        }

        /// <summary>
        /// Disposes this client
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);

            // The handler also checks IsDisposed, which covers events raised while disposal is in
            // progress.
            m_EndPointAdapterService.PropertyChanged -= EndPointAdapterServiceOnPropertyChanged;
        }

        /// <summary>
        /// Creats end point access adapter
        /// </summary>
        public IEndPointAccessAdapter CreatEndPointAccessAdapterForTest()
        {
            // Builds a bare adapter: no address or parameters are applied and the injected adapter
            // is ignored. The result is null when the package is not installed or creation throws.
            return CreateEndpointAccessAdapter(m_EndPointAdapterService, EndPointAdapterData);
        }

        /// <summary>
        /// Gets the data point identification type
        /// </summary>
        public override DataPointIdentificationType DataPointIdentificationType
        {
            get
            {
                // The lazy value is cached until ResetOverride clears it, so the identification
                // type is refreshed when the adapter changes.
                lock (this)
                {
                    var identificationType = m_DataPointIdentificationType;
                    if (identificationType == null)
                    {
                        identificationType = GetDataPointIdentificationType();
                        m_DataPointIdentificationType = identificationType;
                    }

                    // A local copy is returned, so a concurrent reset cannot clear it mid-read.
                    return identificationType.Value;
                }
            }
        }

        /// <summary>
        /// Gets the frequency mode of the end point
        /// </summary>
        public override DataPointContextType DataPointContextType
        {
            get
            {
                lock (this)
                {
                    // The first read queries the adapter with the address and merged parameters
                    // current at that moment. The value then stays until ResetOverride clears it.
                    if (m_DataPointContextType == null)
                    {
                        m_DataPointContextType = GetDataPointContextType();
                    }
                }

                return m_DataPointContextType.Value;
            }
        }

        /// <summary>
        /// Implement in deriving classes and create an end point access adapter
        /// </summary>
        protected override IEndPointAccessAdapter CreateAndInitializEndPointAccessAdapter()
        {
            // The injected adapter is returned unchanged on every call, so custom address and
            // parameter updates are never applied to it.
            if (m_InternalEndPointAccessAdapter != null)
            {
                return m_InternalEndPointAccessAdapter;
            }

            // Address and parameters are read at the moment of creation, so later overrides reach
            // only adapters created after the update.
            return CreateAndInitializEndPointAccessAdapter(m_EndPointAdapterService, EndPointAdapterData, GetAddress(), GetOnlineNamedParameters());
        }

        /// <summary>
        /// Implement in deriving classes and reset it
        /// </summary>
        protected override void ResetOverride()
        {
            base.ResetOverride();
            // Clearing both caches makes the next property read ask the adapter again, e.g. after
            // a newly installed package.
            m_DataPointContextType = null;
            m_DataPointIdentificationType = null;
        }

        /// <summary>
        /// Updates the address and parameters
        /// </summary>
        /// <param name="address"></param>
        /// <param name="parameters"></param>
        public void UpdateCustomParameters(StringEndPointParameterWrapper address, IEnumerable<NamedParameterData> parameters)
        {
            // Rejects updates once disposed, before any state is changed or a reset is requested.
            if (IsDisposed) throw new ObjectDisposedException(ToString());

            lock (m_ParametersLock)
            {
                // Both values are replaced inside one lock, so a reader holding the lock never
                // sees a new address paired with old parameters.
                m_CustomAddress = address;
                m_CustomParameters = parameters;
            }

            ResetAsync();
        }

        /// <summary>
        /// Gets the current address
        /// </summary>
        internal string GetAddress()
        {
            lock (m_ParametersLock)
            {
                // C# locks are reentrant for the owning thread, so the CustomAddress getter taking
                // the same lock again does not block.
                return EndPointAccessUtilities.GetAddress(EndPointAdapterData?.Address, CustomAddress);
            }
        }

        /// <summary>
        /// Gets the final names parameters
        /// </summary>
        private IEnumerable<NamedParameterData> GetNamedParameters()
        {
            lock (m_ParametersLock)
            {
                // ToArray takes a snapshot of the custom sequence while the lock is held, so a
                // lazily evaluated sequence is enumerated once here. A null custom sequence stays
                // null.
                return EndPointAccessUtilities.GetNamedParameters(EndPointAdapterData?.Parameters, CustomParameters?.ToArray());
            }
        }

        /// <summary>
        /// Gets a value indicating whether the end point adapter is installed
        /// </summary>
        internal bool IsAdapterInstalled()
        {
            return m_EndPointAdapterService.IsAdapterInstalled(EndPointAdapterData.PackageDescription);
        }

        /// <summary>
        /// Gets the open named parameters
        /// </summary>
        internal IEnumerable<OnlineNamedParameter> GetOnlineNamedParameters()
        {
            // Takes the instance lock first; GetNamedParameters then takes the parameter lock
            // inside it. The DataPointContextType getter nests the locks in this same order.
            lock (this)
            {
                var nameParametersValues = GetNamedParameters();
                if (nameParametersValues.AnyAllowNull())
                {
                    // Each merged entry is copied into a new OnlineNamedParameter carrying only
                    // its name and value. The array fixes the result, so later override changes do
                    // not alter it.
                    return nameParametersValues.Select(a => new OnlineNamedParameter {Name = a.Name, Value = a.Value}).ToArray();
                }

                // Callers receive null rather than an empty sequence when nothing is configured
                // and no override matched.
                return null;
            }
        }

        /// <summary>
        /// Returns null when the package is not loaded, not installed, or has no access support.
        /// Returns an empty list when the support reports no descriptions.
        /// </summary>
        private List<OnlineNamedParameterDescription> GetOnlineNamedParameterDescriptions()
        {
            var endpointAdapter = m_EndPointAdapterService.GetLoadedEndPointAdapter(EndPointAdapterData.PackageDescription, null);
            if (endpointAdapter != null)
            {
                if (endpointAdapter.Availability == EndPointAdapter.EndPointAdapterAvailabilityType.Installed)
                {
                    if (endpointAdapter.EndPointAccessSupport != null)
                    {
                        // A new feedback context is created for each query, and nothing reads it
                        // after the call.
                        var feedbackContext = new EndPointAdapter.EndPointAdapterFeedbackContext();

                        var descriptions = endpointAdapter.EndPointAccessSupport.GetParameterDescriptions(feedbackContext);
                        if (!descriptions.AnyAllowNull())
                        {
                            return new List<OnlineNamedParameterDescription>();
                        }

                        return descriptions.ToList();
                    }
                }
            }

            return null;
        }

        private void EndPointAdapterServiceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of AvailableAdapters triggers a reset. Events arriving after disposal
            // are ignored.
            if (e.PropertyName != "AvailableAdapters") return;
            if (IsDisposed) return;

            ResetAsync();
        }

        /// <summary>
        /// Asks the installed package's access support for the identification type. Falls back to
        /// Name when the package is not loaded, not installed, or lacks access support.
        /// </summary>
        private DataPointIdentificationType GetDataPointIdentificationType()
        {
            var endpointAdapter = m_EndPointAdapterService.GetLoadedEndPointAdapter(EndPointAdapterData.PackageDescription, null);
            if (endpointAdapter != null)
            {
                if (endpointAdapter.Availability == EndPointAdapter.EndPointAdapterAvailabilityType.Installed)
                {
                    if (endpointAdapter.EndPointAccessSupport != null)
                    {
                        return endpointAdapter.EndPointAccessSupport.GetDataPointIdentificationType();
                    }
                }
            }

            // Undefined is also cached by the property, so an adapter that was unavailable at
            // first access keeps reporting Undefined until the next reset.
            return DataPointIdentificationType.Name;
        }

        /// <summary>
        /// Passes the current address and the decrypted merged parameters to the package's context
        /// support. Falls back to Global when the package is not loaded, not installed, or lacks
        /// context support.
        /// </summary>
        private DataPointContextType GetDataPointContextType()
        {
            var endpointAdapter = m_EndPointAdapterService.GetLoadedEndPointAdapter(EndPointAdapterData.PackageDescription, null);
            if (endpointAdapter != null)
            {
                if (endpointAdapter.Availability == EndPointAdapter.EndPointAdapterAvailabilityType.Installed)
                {
                    if (endpointAdapter.DataPointContextSupport != null)
                    {
                        return endpointAdapter.DataPointContextSupport.GetDataPointContextType(GetAddress(), GetOnlineNamedParameters().Decrypt());
                    }
                }
            }

            return DataPointContextType.Global;
        }

        /// <summary>
        /// Creates the endpoint access adapter
        /// </summary>
        /// <param name="endPointAdapterService"></param>
        /// <param name="endPointAdapterData"></param>
        /// <returns></returns>
        private static IEndPointAccessAdapter CreateEndpointAccessAdapter(EndPointAdapter.EndPointAdapterService endPointAdapterService, EndPointAdapterData endPointAdapterData)
        {
            // Any exception from the lookup or the creation is swallowed and yields null, the same
            // result as a missing or uninstalled package.
            try
            {
                var endpointAdapter = endPointAdapterService.GetLoadedEndPointAdapter(endPointAdapterData.PackageDescription, null);
                if (endpointAdapter != null)
                {
                    if (endpointAdapter.Availability == EndPointAdapter.EndPointAdapterAvailabilityType.Installed)
                    {
                        return endpointAdapter.CreateEndPointAccessAdapter();
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Creates the endpoint access adapter and initializes it with parameters
        /// </summary>
        /// <param name="endPointAdapterService"></param>
        /// <param name="endPointAdapterData"></param>
        /// <param name="address"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static IEndPointAccessAdapter CreateAndInitializEndPointAccessAdapter(EndPointAdapter.EndPointAdapterService endPointAdapterService, EndPointAdapterData endPointAdapterData, string address, IEnumerable<OnlineNamedParameter> parameters)
        {
            var endPointAccessAdapter = CreateEndpointAccessAdapter(endPointAdapterService, endPointAdapterData);
            if (endPointAccessAdapter != null)
            {
                // Initialize receives the decrypted parameter values. When creation yielded null,
                // no initialization runs and null is passed back to the caller.
                endPointAccessAdapter.Initialize(address, parameters.Decrypt());
            }

            return endPointAccessAdapter;
        }
    }
}
