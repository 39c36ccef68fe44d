/*
 * Checks how AdapterBase answers GetService. It matches the requested interface by simple name, so
 * a host's own copy of a contract interface finds the same object. It hands out the support
 * object, itself for context support and a fresh access adapter on each call, and null for
 * interfaces it does not serve.
 */
using System;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using Xunit;
using AdapterContracts = BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.Tests.Adapters.Base
{
    // Same simple name as the contract interface: the host may hold its own copy of the contracts.
    internal interface IEndPointAccessSupport { }

    public class AdapterBaseTests
    {
        /// <summary>
        /// Minimal support: address identification, no parameter descriptions, and every parameter
        /// is accepted.
        /// </summary>
        private sealed class Support : AdapterContracts.IEndPointAccessSupport
        {
            public DataPointIdentificationType GetDataPointIdentificationType() => DataPointIdentificationType.Address;
            public System.Collections.Generic.IEnumerable<OnlineNamedParameterDescription> GetParameterDescriptions(IEndPointAdapterFeedbackContext context) => null;
            public bool IsParameterValid(IEndPointAdapterFeedbackContext context, OnlineNamedParameter parameter) => true;
        }

        private sealed class TestAdapter : AdapterBase
        {
            public int AdaptersCreated;
            protected override IEndPointAccessAdapter CreateEndPointAccessAdapter() { AdaptersCreated++; return null; }
            protected override AdapterContracts.IEndPointAccessSupport CreateEndPointAccessSupport() => new Support();
        }

        [Fact]
        public void GetServiceServesInterfacesByName()
        {
            var adapter = new TestAdapter();
            var support = adapter.GetService(typeof(AdapterContracts.IEndPointAccessSupport));
            Assert.IsType<Support>(support);
            // The local IEndPointAccessSupport shares only its simple name with the contract, yet
            // it gets back the very same support instance. This shows both the name match and that
            // the support object is kept rather than created per call.
            Assert.Same(support, adapter.GetService(typeof(IEndPointAccessSupport)));
            Assert.Same(adapter, adapter.GetService(typeof(IDataPointContextSupport)));
            Assert.Null(adapter.GetService(typeof(IDataPointSupport)));
            Assert.Null(adapter.GetService(typeof(IDisposable)));

            // Two requests for the access adapter call CreateEndPointAccessAdapter twice, so
            // unlike the support object nothing is cached here.
            adapter.GetService(typeof(IEndPointAccessAdapter));
            adapter.GetService(typeof(IEndPointAccessAdapter));
            Assert.Equal(2, adapter.AdaptersCreated);
            Assert.Equal(DataPointContextType.Global, adapter.GetDataPointContextType("a", null));
        }
    }
}
