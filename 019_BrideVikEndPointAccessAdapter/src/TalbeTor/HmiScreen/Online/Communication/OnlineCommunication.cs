/*
 * Declares the contracts for online value access. Drivers connect, disconnect, raise an event when
 * the connection state changes, and read or write batches of values. Description interfaces give
 * default parameters, whether addressing is symbolic, and the supported data types. Each value
 * carries a description, an integer Value, an object ExtendedValue and a quality.
 */
using System;
using System.Collections.Generic;

namespace TalbeTor.HmiScreen.Online.Communication
{
    public enum AddressingMode
    {
        Symbolic,
        Register,
    }

    public interface IMultiDriverInstancesSupport
    {
        void Initialize(string param);
    }

    public interface IOnlineAccess
    {
        OnlineOperationResult GetValues(IEnumerable<IOnlineValue> values);
        OnlineOperationResult SetValues(IEnumerable<IOnlineValue> values);
    }

    public interface IOnlineAccessDescription
    {
        IDictionary<string, string> DefaultParameters { get; }
        bool IsSymbolicAddressing { get; }
        IEnumerable<string> SupportedDataTypes { get; }
    }

    public interface IOnlineAccessDriver : IOnlineAccess
    {
        bool IsConnected { get; }
        OnlineOperationResult Connect();
        OnlineOperationResult Disconnect();
        event EventHandler IsConnectedChanged;
    }

    public interface IOnlineAccessTimeoutSupport
    {
        int TimeoutInMilliseconds { get; }
    }

    public interface IOnlineValue
    {
        OnlineValueDescription Description { get; }
        int Value { get; set; }
        object ExtendedValue { get; set; }
        OnlineValueQuality Quality { get; set; }
    }
}
