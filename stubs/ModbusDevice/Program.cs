// Runs the stand-in Modbus TCP device on 127.0.0.1 until Enter is pressed: ModbusDevice.exe [port] (default 1502).
using System;

namespace ModbusDevice
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (var device = new ModbusTcpDevice(args.Length > 0 ? int.Parse(args[0]) : 1502))
            {
                Console.WriteLine("Modbus TCP device stand-in listening on 127.0.0.1:" + device.Port + ". Press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
