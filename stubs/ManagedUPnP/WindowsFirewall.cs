// Stand-in for ManagedUPnP.WindowsFirewall: reads and sets whether the Windows firewall lets the UPnP
// framework's ports through (HNetCfg.FwMgr, service NET_FW_SERVICE_UPNP). Without the Windows firewall
// (for example under Mono on Linux) both directions throw PlatformNotSupportedException.
using System;

namespace ManagedUPnP
{
    public static class WindowsFirewall
    {
        private const int NetFwServiceUpnp = 2;

        public enum Status
        {
            None,
            Partial,
            Available
        }

        public static Status UPnPPortsOpen
        {
            get
            {
                var service = GetUpnpService();
                var ports = service.GloballyOpenPorts;
                int count = ports.Count, enabled = 0;
                foreach (dynamic port in ports)
                {
                    if (port.Enabled)
                        enabled++;
                }
                if (!service.Enabled || enabled == 0)
                    return Status.None;
                return enabled == count ? Status.Available : Status.Partial;
            }
            set
            {
                var service = GetUpnpService();
                service.Enabled = value != Status.None;
            }
        }

        private static dynamic GetUpnpService()
        {
            var type = Environment.OSVersion.Platform == PlatformID.Win32NT ? Type.GetTypeFromProgID("HNetCfg.FwMgr", false) : null;
            if (type == null)
                throw new PlatformNotSupportedException("The Windows firewall is not available.");
            dynamic manager = Activator.CreateInstance(type);
            return manager.LocalPolicy.CurrentProfile.Services.Item(NetFwServiceUpnp);
        }
    }
}
