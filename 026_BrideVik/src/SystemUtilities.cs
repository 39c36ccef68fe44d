/*
 * Helpers around the Windows environment: an administrator check cached after its first answer, a
 * file-system permission grant, readable descriptions of the operating system, the running runtime
 * and the installed framework entries from the registry, and reversible text protection through
 * the Windows data-protection API with machine scope. The description methods feed
 * CommonStatesReporter, while the others stand alone. The cached administrator flag is the only
 * state kept.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace BrideVik
{
   public static class SystemUtilities
   {
      public static bool IsAdministrator()
      {
         // The answer is computed once and cached. A null identity returns false without caching,
         // so the next call tries again.
         if (!m_IsAdministrator.HasValue)
         {
            Boolean hasElevatedPrivileges = false;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
               if (identity == null)
               {
                  AppTracer.WriteLine(@"Identity is null");
                  return false;
               }

               WindowsPrincipal principal = new WindowsPrincipal(identity);
               // IsInRole reflects the process token, so under UAC a member of Administrators
               // running without elevation gets false.
               hasElevatedPrivileges = principal.IsInRole(WindowsBuiltInRole.Administrator);

               m_IsAdministrator = hasElevatedPrivileges;
            }
         }

         return m_IsAdministrator.Value;
      }
      private static bool? m_IsAdministrator;

      /// <summary>
      /// Returns true only when the ACL was written. Empty paths, paths that are neither a file nor
      /// a folder, and any exception, which is logged, give false.
      /// </summary>
      public static bool GrantAccessToEveryone(string fullPath)
      {
         // see https://stackoverflow.com/questions/7417492/windows-7-user-has-delete-permission-on-c-windows-and-its-subfolders-but-no-wr

         if(String.IsNullOrEmpty(fullPath))
         {
            return false;
         }

         try
         {
            // set directory security
            if (Directory.Exists(fullPath))
            {
               DirectoryInfo directoryInfo = new DirectoryInfo(fullPath);
               DirectorySecurity security = directoryInfo.GetAccessControl();
               // WorldSid is the well-known Everyone group. The inheritance flags extend the rule
               // to files and subfolders, and AddAccessRule merges it into the existing ACL rather
               // than replacing it.
               security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                  FileSystemRights.FullControl,
                  InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                  PropagationFlags.None,
                  AccessControlType.Allow));
               directoryInfo.SetAccessControl(security);
            }
            else if (File.Exists(fullPath))
            {
               FileInfo fileInfo = new FileInfo(fullPath);
               FileSecurity security = fileInfo.GetAccessControl();
               // Files take no inheritance flags, so this overload grants access to the file
               // alone.
               security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                  FileSystemRights.FullControl,
                  AccessControlType.Allow));
               fileInfo.SetAccessControl(security);
            }
            else
            {
               return false;
            }
         }
         catch (Exception e)
         {
            AppTracer.WriteLine("EXCEPTION: " + fullPath);
            AppTracer.WriteLine(e);

            return false;
         }

         return true;
      }

      public static String GetOperatingSystemInfo()
      {
         OperatingSystem os = Environment.OSVersion;
         Version version = os.Version;
         String operatingSystem = "";
         // Other platforms, and Win32Windows minor versions not listed, leave the string empty, so
         // no prefix or suffix is added and the result is empty.
         switch (os.Platform)
         {
            case PlatformID.Win32Windows:
               switch (version.Minor)
               {
                  case 0:
                     operatingSystem = "95";
                     break;
                  case 10:
                     if (version.Revision.ToString() == "2222A")
                        operatingSystem = "98SE";
                     else
                        operatingSystem = "98";
                     break;
                  case 90:
                     operatingSystem = "Me";
                     break;
               }
               break;
            case PlatformID.Win32NT:
               // Examples: NT 6.1 on a 64-bit system with no service pack gives "Windows 7
               // 64-bit"; 6.3 gives "Windows Higher than 8"; major 10 falls to the default and
               // gives "Windows Unknown (10.0.x.y)" with the same bitness suffix.
               switch (version.Major)
               {
                  case 3:
                     operatingSystem = "NT 3.51";
                     break;
                  case 4:
                     operatingSystem = "NT 4.0";
                     break;
                  case 5:
                     if (version.Minor == 0)
                        operatingSystem = "2000";
                     else
                        operatingSystem = "XP";
                     break;
                  case 6:
                     if (version.Minor == 0)
                        operatingSystem = "Vista";
                     else if (version.Minor == 1)
                        operatingSystem = "7";
                     else if (version.Minor == 2)
                        operatingSystem = "8";
                     else
                        operatingSystem = "Higher than 8";
                     break;
                  default:
                     operatingSystem = "Unknown (" + version.ToString() + ")";
                     break;
               }
               break;
         }
         if (operatingSystem != "")
         {
            operatingSystem = "Windows " + operatingSystem;
            // A non-empty service pack string such as "Service Pack 1" goes between the name and
            // the bitness.
            if (os.ServicePack != "")
               operatingSystem += " " + os.ServicePack;
            operatingSystem += " " + GetOperatingSystemArchitecture().ToString(CultureInfo.InvariantCulture) + "-bit";
         }

         return operatingSystem;
      }
      public static Int32 GetOperatingSystemArchitecture()
      {
         // This is the operating system's bitness, which can differ from the process bitness that
         // GetRunningDotNetApplicationInfo reports.
         return Environment.Is64BitOperatingSystem ? 64 : 32;
      }

      public static String GetInstalledDotNetFrameworkInfo()
      {
         StringBuilder str = new StringBuilder();
         
         // The 32-bit registry view is read whatever the bitness of the process.
         using (Microsoft.Win32.RegistryKey ndpKey =
            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
         {
            foreach (var versionKeyName in ndpKey.GetSubKeyNames())
            {
               // Only subkeys whose names start with v are treated as versions; all others are
               // skipped.
               if (versionKeyName.StartsWith("v"))
               {
                  Microsoft.Win32.RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                  string name = (string)versionKey.GetValue("Version", "");
                  string sp = versionKey.GetValue("SP", "").ToString();
                  string install = versionKey.GetValue("Install", "").ToString();
                  
                  if (install == "") //no install info, must be later.
                  {
                     str.AppendLine($"{versionKeyName}  {name}");
                  }
                  else
                  {
                     // With install info present, a line appears only for an installed entry
                     // (Install is 1) that also has a service pack. Example: v3.5 with Version V,
                     // SP 1 and Install 1 prints "v3.5  V  SP1".
                     if (sp != "" && install == "1")
                     {
                        str.AppendLine($"{versionKeyName}  {name}  SP{sp}");
                     }
                  }
                  
                  // An empty Version at this level means the details sit in subkeys, which are
                  // listed indented under their own names.
                  if (name == "")
                  {
                     foreach (string subKeyName in versionKey.GetSubKeyNames())
                     {
                        Microsoft.Win32.RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                        name = (string)subKey.GetValue("Version", "");
                        if (name != "")
                           sp = subKey.GetValue("SP", "").ToString();
                        install = subKey.GetValue("Install", "").ToString();

                        // A subkey without install info is printed under the version key's name,
                        // without indentation.
                        if (install == "") //no install info, must be later.
                        {
                           str.AppendLine($"{versionKeyName}  {name}");
                        }
                        else
                        {
                           if (sp != "" && install == "1")
                           {
                              str.AppendLine($"  {subKeyName}  {name}  SP{sp}");
                           }
                           else if (install == "1")
                           {
                              str.AppendLine($"  {subKeyName}  {name}");
                           }
                        }
                     }
                  }
               }
            }
         }

         return str.ToString();
      }

      public static String GetRunningDotNetApplicationInfo()
      {
         // Example output for a 64-bit process: "Using .NET <runtime version> as 64-bit process",
         // with the version taken from Environment.Version.
         return "Using .NET " + Environment.Version.ToString() + " as " + (Environment.Is64BitProcess ? 64 : 32).ToString(CultureInfo.InvariantCulture) + "-bit process";
      }

      /// <summary>
      /// Reverses GetProtectedText by decoding the Base64, unprotecting with machine scope and
      /// reading the bytes as UTF-16. Null or empty input returns null; other failures are logged
      /// and rethrown unless returnNullOnErrors is set.
      /// </summary>
      public static String GetUnprotectedText(String cypheredText, Boolean returnNullOnErrors = false)
      {
         try
         {
            if (String.IsNullOrEmpty(cypheredText))
            {
               return null;
            }
            // LocalMachine scope means only the machine that protected the data can unprotect it,
            // for any user on that machine.
            Byte[] decrypted = ProtectedData.Unprotect(Convert.FromBase64String(cypheredText), null, DataProtectionScope.LocalMachine);
            return Encoding.Unicode.GetString(decrypted);
         }
         catch (Exception e)
         {
            AppTracer.WriteLine(e);
            if (returnNullOnErrors)
            {
               return null;
            }
            throw;
         }
      }
      /// <summary>
      /// Empty input returns null here as well, so a round trip of an empty string gives null
      /// rather than an empty string.
      /// </summary>
      public static String GetProtectedText(String clearText, Boolean returnNullOnErrors = false)
      {
         if (String.IsNullOrEmpty(clearText))
         {
            return null;
         }
         try
         {
            // The UTF-16 bytes are protected without extra entropy, and the result is Base64 so it
            // can be stored as text.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(clearText), null, DataProtectionScope.LocalMachine));
         }
         catch (Exception e)
         {
            AppTracer.WriteLine(e);
            if (returnNullOnErrors)
            {
               return null;
            }
            throw;
         }
      }
   }
}
