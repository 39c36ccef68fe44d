using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Jet32ProductVersionInfo;

// Allgemeine Informationen über eine Assembly werden über die folgenden
// Attribute gesteuert. Ändern Sie diese Attributwerte, um die Informationen zu ändern,
// die einer Assembly zugeordnet sind.
[assembly: AssemblyTitle("Jet64AppDotNet")]
[assembly: AssemblyDescription("Solnolia AG")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Solnolia AG")]
[assembly: AssemblyProduct("Jet64AppDotNet")]
[assembly: AssemblyCopyright("Copyright © 2009,2016,2019 by Solnolia AG")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Durch Festlegen von ComVisible auf "false" werden die Typen in dieser Assembly unsichtbar
//  für COM-Komponenten. Wenn Sie auf einen Typ in dieser Assembly von
//  COM aus zugreifen müssen, legen Sie das ComVisible-Attribut für diesen Typ auf "true" fest.
[assembly: ComVisible(false)]

// Die folgende GUID bestimmt die ID der Typbibliothek, wenn dieses Projekt für COM verfügbar gemacht wird
[assembly: Guid("b189b6db-15c7-4c51-bc1d-4b2e45003d73")]

// Versionsinformationen für eine Assembly bestehen aus folgenden vier Werten:
//
//      Hauptversion
//      Nebenversion
//      Buildnummer
//      Revision
//
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion(VersionInfo.ProductVersion)]
