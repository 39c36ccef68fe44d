/*
 * Lets the adapter base read and write OPC UA nodes. CreateOnlineAccess builds an
 * OpcUaOnlineAccess driver from the end point address and parameters. CreateOnlineValue turns a
 * data point into an online value keyed by its trimmed address and carrying its parameters, and
 * CreateOnlineValues attaches the text to write. Read values are turned back into invariant text
 * by the driver's element formatter. GetService hands out one OpcUaDataTableAccess per connection,
 * which BeforeConnect drops; both work under a lock on the adapter itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.Online.OpcUa.Standard;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.EndPointAccessAdapter.OpcUa
{
    /// <summary>
    /// Reads and writes OPC UA variables through OpcUaOnlineAccess. The data point address is the
    /// node address in the configured addressing mode; values are passed on as invariant text and
    /// converted by the driver into the node's data type.
    /// </summary>
    public class OpcUaAccessAdapter : AccessAdapterBase, IServiceProvider
    {
        /// <summary>
        /// These names must equal the ones in OpcUaAccessSupport.GetParameterDescriptions.
        /// </summary>
        public const string NodeAddressingModeParameter = "NodeAddressingMode";
        public const string TimeoutParameter = "Timeout";
        public const string SecurityModeParameter = "SecurityMode";
        public const string UseDomainChecksParameter = "UseDomainChecks";
        public const string AutoAcceptUntrustedCertificatesParameter = "AutoAcceptUntrustedCertificates";
        public const string ClientCertificateNameParameter = "ClientCertificateName";
        public const string UserNameParameter = "UserName";
        public const string PasswordParameter = "Password";

        private readonly bool m_IsMobilePlatform;
        /// <summary>
        /// Created lazily by GetService and reset by BeforeConnect, and only ever touched under
        /// lock(this).
        /// </summary>
        private OpcUaDataTableAccess m_DataTableAccess;

        public OpcUaAccessAdapter(bool isMobilePlatform)
        {
            m_IsMobilePlatform = isMobilePlatform;
        }

        public bool IsMobilePlatform => m_IsMobilePlatform;

        protected override IOnlineAccessDriver CreateOnlineAccess()
        {
            // The second argument of each GetParameter call is the value used when that parameter
            // is not set. Those values are DisplayName addressing, no security mode, no domain
            // checks, automatic acceptance of untrusted certificates, empty certificate name and
            // credentials, and a timeout of 5000.
            var config = new OpcUaCommunicationConfig(
                Address,
                GetParameter(NodeAddressingModeParameter, NodeAddressingMode.DisplayName),
                GetParameter(SecurityModeParameter, SecurityMode.None),
                GetParameter(UseDomainChecksParameter, false),
                GetParameter(AutoAcceptUntrustedCertificatesParameter, true),
                GetParameter(ClientCertificateNameParameter, ""),
                GetParameter(UserNameParameter, ""),
                GetParameter(PasswordParameter, ""),
                GetParameter(TimeoutParameter, 5000));
            return new OpcUaOnlineAccess(config);
        }

        /// <summary>
        /// The data point parameters (e.g. TablePreferred from the data table access) travel with
        /// the value to the driver.
        /// </summary>
        protected override OnlineValue CreateOnlineValue(EndPointDataPoint dataPoint)
        {
            // A null data point or an empty address gives null, which makes CreateOnlineValues
            // fail the whole batch.
            if (string.IsNullOrEmpty(dataPoint?.DataPointAddress))
            {
                return null;
            }

            var customParameters = new Dictionary<string, string>();
            // Missing parameters count as none. Entries with a null or empty name are skipped, and
            // a repeated name keeps its last value.
            foreach (var parameter in dataPoint.Parameters ?? new NamedValueParameter[0])
            {
                if (!string.IsNullOrEmpty(parameter?.Name))
                {
                    customParameters[parameter.Name] = parameter.Value;
                }
            }

            // Surrounding whitespace is removed, so " Speed " and "Speed" address the same node.
            return new OnlineValue(new OnlineValueDescription(new AddressId(dataPoint.DataPointAddress.Trim()), customParameters));
        }

        protected override List<OnlineValue> CreateOnlineValues(IEnumerable<NamedDataPointValue> dataPoints)
        {
            var result = new List<OnlineValue>();
            foreach (var dataPointValue in dataPoints)
            {
                var onlineValue = CreateOnlineValue(dataPointValue.DataPoint);
                // One data point without a value or a usable address makes the method return null
                // for the whole batch instead of a partial list.
                if (onlineValue == null || dataPointValue.Value == null)
                {
                    return null;
                }

                // The text is passed on untrimmed, unlike the address.
                onlineValue.ExtendedValue = dataPointValue.Value;
                result.Add(onlineValue);
            }

            return result;
        }

        /// <summary>
        /// Booleans are given as "1"/"0" and arrays element by element, joined by ';'.
        /// </summary>
        protected override string GetValueAsInvariantString(IOnlineValue onlineValue)
        {
            // Any array, even a one-element one, is joined with ';'. A bool array {true, false}
            // becomes "1;0", and an empty array becomes "".
            if (onlineValue.ExtendedValue is Array array)
            {
                return string.Join(";", array.Cast<object>().Select(OpcUaOnlineAccess.GetArrayElementAsInvariantString));
            }

            return OpcUaOnlineAccess.GetArrayElementAsInvariantString(onlineValue.ExtendedValue);
        }

        /// <summary>
        /// The data table access is created once per connection.
        /// </summary>
        public object GetService(Type serviceType)
        {
            // Only IDataTableEndPointAccess is offered; any other type yields null.
            if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IDataTableEndPointAccess)))
            {
                // The lock stops concurrent callers from creating two instances and keeps this
                // from interleaving with the reset in BeforeConnect.
                lock (this)
                {
                    if (m_DataTableAccess == null)
                    {
                        m_DataTableAccess = new OpcUaDataTableAccess(this);
                    }

                    return m_DataTableAccess;
                }
            }

            return null;
        }

        protected override void BeforeConnect()
        {
            lock (this)
            {
                // Cleared before the base connect runs, so the data table access built for the
                // previous connection is not reused; the next GetService call creates a fresh one.
                m_DataTableAccess = null;
            }

            base.BeforeConnect();
        }
    }
}
