/*
 * Entry point that hands out the SQL adapter's services by interface type. An access adapter is
 * created new on every request. The access support and data point support objects are created on
 * the first request and then reused by this instance. For context support the adapter returns
 * itself, and any other type gets null.
 */
using System;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces.DataPointAddressConverter;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    public sealed class SqlAdapter : IServiceProvider, IDataPointContextSupport
    {
        private const string en_name = "_TextService.Sql-en-us.xml";
        private const string de_name = "_TextService.Sql-de-de.xml";

        private IEndPointAccessSupport m_EndPointAccessSupport;
        private IDataPointSupport m_DataPointSupport;

        /// <summary>
        /// Runs once, before the type is first used, so the German and English text files are
        /// registered with TextService before any service is handed out.
        /// </summary>
        static SqlAdapter()
        {
            // Load Localized Texts
            var deFile = new LanguageFileInfo("de", de_name);
            var enFile = new LanguageFileInfo("en", en_name);
            TextService.Init(new LanguageFileInfo[] { deFile, enFile });
        }

        #region IServiceProvider Members

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IEndPointAccessAdapter))
            {
                return CreateEndPointAccessAdapter();
            }
            else if (serviceType == typeof(IEndPointAccessSupport))
            {
                if (m_EndPointAccessSupport == null)
                {
                    m_EndPointAccessSupport = CreateEndPointAccessSupport();
                }
                return m_EndPointAccessSupport;
            }
            else if (serviceType == typeof(IDataPointSupport))
            {
                if (m_DataPointSupport == null)
                {
                    m_DataPointSupport = CreateDataPointSupport();
                }
                return m_DataPointSupport;
            }
            else if (serviceType == typeof(IDataPointContextSupport))
            {
                return this;
            }
            else
            {
                return null;
            }
        }

        #endregion IServiceProvider Members

        #region Overrides of IDataPointContextSupport

        /// <inheritdoc />
        public DataPointContextType GetDataPointContextType(string address,
            System.Collections.Generic.IEnumerable<OnlineNamedParameter> parameters)
        {
            // Every address is reported as Global, whatever the address or parameters.
            return DataPointContextType.Global;
        }

        #endregion

        #region Create Meathods for Interface Implementations

        private IEndPointAccessAdapter CreateEndPointAccessAdapter()
        {
            // Callers get a separate SqlAccessAdapter for each request.
            return new SqlAccessAdapter();
        }

        private IEndPointAccessSupport CreateEndPointAccessSupport()
        {
            return new SqlAccessSupport();
        }

        private IDataPointSupport CreateDataPointSupport()
        {
            return new DataPointSupport();
        }

        #endregion
    }
}
