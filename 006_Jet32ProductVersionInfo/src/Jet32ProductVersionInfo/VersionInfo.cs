/*
 * Holds compile-time product constants; ProductVersion also supplies the assembly's file version
 * attribute.
 */
using System;
using static System.Console;

namespace Jet32ProductVersionInfo
{
	public class VersionInfo
    {
		/// <summary>
		/// Must stay const, because attribute arguments accept only compile-time constants.
		/// </summary>
		public const string ProductVersion = "1.54.0.4006";
		public const string Companyname = "Solnolia AG, Germany";
		public const string Copyright = "Copyright (c) 2022, Solnolia AG";
	}
}
