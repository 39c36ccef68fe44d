/*
 * Creates the Beckhoff driver from the configured address and three optional named parameters.
 * Through GetService it offers a DataTableAccess that wraps this adapter and is built on first
 * request. BeforeConnect drops that wrapper, so modification ids restart after each connect.
 */
using System;

using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using TalbeTor.HmiScreen.Online.BeckhoffAccess;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.EndPointAccessAdapter.Beckhoff
{
    public class BeckhoffAccessAdapter : SymbolicAccessAdapterBase, IServiceProvider
    {
        public const string IpPortParameterName = @"IpPort";
        public const string TimeoutMillisecondsParameterName = @"TimeoutMilliseconds";
        public const string RootSymbolNameParameterName = @"RootSymbolName";

        protected override IOnlineAccessDriver CreateOnlineAccess()
        {
            // The fallbacks 851 and 5000 match the defaults that BeckhoffAccessSupport shows for
            // these parameters.
            int ipPort = GetParameter(IpPortParameterName, 851);
            string rootSymbolName = GetParameter<string>(RootSymbolNameParameterName, null);
            int timeout = GetParameter(TimeoutMillisecondsParameterName, 5000);
            var driverConfig = new BeckhoffControllerConfig(Address, ipPort, rootSymbolName, 1500, timeout);
            IOnlineAccessDriver driver = new BeckhoffAccess(driverConfig, false);
            return driver;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IDataTableEndPointAccess))
            {
                // The lock makes concurrent callers share one wrapper, and with it one set of
                // value caches.
                lock (this)
                {
                    if (m_BitListAccessAdapter == null)
                    {
                        m_BitListAccessAdapter = new DataTableAccess(this);
                    }
                }

                return m_BitListAccessAdapter;
            }

            // Any service other than IDataTableEndPointAccess yields null.
            return null;
        }

        protected override void BeforeConnect()
        {
            lock (this)
            {
                // Dropping the wrapper discards its caches. The next table read starts each
                // address at id "1", and clients holding older ids receive full tables again.
                m_BitListAccessAdapter = null;
            }

            base.BeforeConnect();
        }

        private DataTableAccess m_BitListAccessAdapter;
    }
}
