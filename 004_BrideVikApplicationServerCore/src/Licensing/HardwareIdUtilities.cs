using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BrideVik.Licensing
{
    /// <summary>
    /// Id of this machine for a hardware-bound licence (used by the service's LoginManager and the admin program):
    /// a hash of the machine's own id (Windows: the MachineGuid of the cryptography key; elsewhere /etc/machine-id),
    /// shown as 16 hex digits in groups of four. Null when the machine id can't be read.
    /// </summary>
    public static class HardwareIdUtilities
    {
        public static string GetHardwareId()
        {
            try
            {
                string machineId = null;
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    using (var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64)
                                                                .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    {
                        machineId = key?.GetValue("MachineGuid") as string;
                    }
                }
                else if (System.IO.File.Exists("/etc/machine-id"))
                {
                    machineId = System.IO.File.ReadAllText("/etc/machine-id").Trim();
                }

                if (string.IsNullOrEmpty(machineId))
                {
                    return null;
                }

                using (var sha256 = SHA256.Create())
                {
                    var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(machineId.ToUpperInvariant()));
                    var hex = string.Concat(hash.Take(8).Select(a => a.ToString("X2")));
                    return string.Join("-", Enumerable.Range(0, 4).Select(i => hex.Substring(i * 4, 4)));
                }
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                return null;
            }
        }
    }
}
