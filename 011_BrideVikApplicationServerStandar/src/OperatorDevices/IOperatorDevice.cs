/*
 * An operator device identified by its gateway device name and user role name.
 */
using System;

namespace BrideVik.ApplicationServer.Standard.OperatorDevices
{
    public interface IOperatorDevice
    {
        String GatewayOperatorDeviceName { get; }

        String GatewayUserRoleName { get; }
    }
}
