using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyCompany("Siemens")]
[assembly: AssemblyProduct("BrideVik")]
[assembly: AssemblyCopyright("Copyright © Siemens " + AssemblyInfoConstants.CopyrightYear)]
[assembly: AssemblyTrademark("Simatic WinCC Unified TIA Portal is a registered trademark of Siemens")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible
// to COM components. If you need to access a type in this assembly from
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("f698cdb8-f8ba-484c-bbd7-6955d9b61a7d")]

//
// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion(AssemblyInfoConstants.CurrentVersion)]
[assembly: AssemblyFileVersion(AssemblyInfoConstants.CurrentVersion)]
