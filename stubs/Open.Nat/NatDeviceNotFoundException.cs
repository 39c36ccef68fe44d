// Stand-in for Open.NAT's NatDeviceNotFoundException: no router answered the discovery in time.
using System;

namespace Open.Nat
{
    public class NatDeviceNotFoundException : Exception
    {
        public NatDeviceNotFoundException() : base("No NAT device was found.") { }
    }
}
