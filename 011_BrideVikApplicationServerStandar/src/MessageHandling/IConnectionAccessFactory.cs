/*
 * Internal factory that creates ConnectionAccess instances for message handling.
 */
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    internal interface IConnectionAccessFactory
    {
        ConnectionAccess Create();
    }
}
