/*
 * Entry point of the OPC UA adapter. The static constructor registers the German and English text
 * files with the shared text service before any instance is used. The factory overrides create the
 * access adapter, passing on the mobile-platform flag, and the access-support object. Every data
 * point is reported as having a global context, whatever its address or parameters.
 */
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using System.Collections.Generic;

namespace BrideVik.EndPointAccessAdapter.OpcUa
{
    public class OpcUaAdapter : AdapterBase
    {
        static OpcUaAdapter()
        {
            // initialize text service languages
            TextService.Init(new LanguageFileInfo[] {
                new LanguageFileInfo("de", "_TextService.OpcUa-de-de.xml"),
                new LanguageFileInfo("en", "_TextService.OpcUa-en-us.xml"),
            });
        }

        public OpcUaAdapter()
            : this(false)
        {
        }

        /// <summary>
        /// The flag is kept only so that it can be passed to each OpcUaAccessAdapter this adapter
        /// creates.
        /// </summary>
        public OpcUaAdapter(bool isMobilePlatform)
        {
            m_IsMobilePlatform = isMobilePlatform;
        }

        protected override IEndPointAccessAdapter CreateEndPointAccessAdapter()
        {
            return new OpcUaAccessAdapter(m_IsMobilePlatform);
        }

        protected override IEndPointAccessSupport CreateEndPointAccessSupport()
        {
            return new OpcUaAccessSupport();
        }

        public override DataPointContextType GetDataPointContextType(string address, IEnumerable<OnlineNamedParameter> parameters)
        {
            return DataPointContextType.Global;
        }

        private readonly bool m_IsMobilePlatform;
    }
}
