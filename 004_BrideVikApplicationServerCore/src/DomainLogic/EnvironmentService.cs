/*
 * Works out the server's directory paths once, at construction. The data and config folders sit
 * under a fixed folder name in the machine-wide common application data location; the app
 * directory is where the executing assembly lives; the endpoint adapter directory comes from
 * EndPointAdapterService. The fields are readonly, so an instance never changes after it is built.
 */
using System;
using System.IO;
using System.Reflection;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup;
using BrideVik.EndPointAdapter;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
	public sealed class EnvironmentService
	{
		private readonly string m_ConfigDirectory;
		private readonly string m_EndPointAdaptersDirectory;
		private readonly string m_DataDirectory;
		private readonly string m_AppDirectory;
		private readonly string m_CommonApplicationDataDirectory;

		public const string CommonApplicationDataDirectoryName = "Unified-E App Server";
		
		public EnvironmentService()
		{
			m_CommonApplicationDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CommonApplicationDataDirectoryName);
			m_DataDirectory = Path.Combine(m_CommonApplicationDataDirectory, "data");
			m_ConfigDirectory = Path.Combine(m_CommonApplicationDataDirectory, "config");
			// Location is the file path of the assembly that contains this class, so AppDirectory
			// is that file's folder, which need not be the process's working directory.
			m_AppDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			m_EndPointAdaptersDirectory = EndPointAdapterService.GetInstalledAdaptersDirectory();
		}

		public string ConfigDirectory { get { return m_ConfigDirectory; } }
		public string EndPointAdaptersDirectory { get { return m_EndPointAdaptersDirectory; } }
		public string DataDirectory { get { return m_DataDirectory; } }
		public string CommonApplicationDataDirectory { get { return m_CommonApplicationDataDirectory; } }
		public string AppDirectory { get { return m_AppDirectory; } }
	}
}
