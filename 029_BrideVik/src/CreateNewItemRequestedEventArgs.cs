/*
 * Event data whose NewObject a handler may set; it starts out null.
 */
using System;

namespace BrideVik;

public class CreateNewItemRequestedEventArgs : EventArgs
{
    public object? NewObject { get; set; }
}
