/*
 * Exposes operator devices as a read-only observable collection and raises an event whose
 * arguments carry the changed property name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace BrideVik.ApplicationServer.Standard.OperatorDevices
{
    public interface IOperatorDeviceAccess
    {
        ReadOnlyObservableCollection<IOperatorDevice> OperatorDevices { get;  }

        event EventHandler<PropertyChangedEventArgs> OperatorDeviceChanged;
    }
}
