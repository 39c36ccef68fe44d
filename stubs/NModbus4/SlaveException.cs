// Stands in for NModbus4's Modbus.SlaveException: the device answered with a Modbus exception response.
using System;

namespace Modbus
{
    public class SlaveException : Exception
    {
        public SlaveException(byte functionCode, byte slaveExceptionCode)
            : base("Modbus device answered function " + functionCode + " with exception code " + slaveExceptionCode + ".")
        {
            FunctionCode = functionCode;
            SlaveExceptionCode = slaveExceptionCode;
        }

        public byte FunctionCode { get; }

        public byte SlaveExceptionCode { get; }
    }
}
