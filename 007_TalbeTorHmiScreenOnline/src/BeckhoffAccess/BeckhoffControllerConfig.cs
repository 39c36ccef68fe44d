using System;
using System.Globalization;
using System.IO;
using System.Xml;
using TalbeTor.HmiScreen.Online.Communication;

namespace TalbeTor.HmiScreen.Online.BeckhoffAccess
{
	/// <summary>
	/// Config data for the Beckhoff Driver
	/// </summary>
	public class BeckhoffControllerConfig
	{
		private const string m_SettingsFileName = "BeckhoffControllerConfig.xml";

		/// <summary>
		/// Address of the FR_CREATEROBJ
		/// </summary>
		public string Address { get; private set; }

		/// <summary>
		/// Port of the FR_CREATEROBJ
		/// </summary>
		public int Port { get; private set; }

		/// <summary>
		/// Ads symbol name of the main Beckhoff Library containing the UnfiedHmi
		/// </summary>
		public string RootSymbolName { get; private set; }

		/// <summary>
		/// Max. Blocksize for a single read operation
		/// </summary>
		public int MaxDataBlockSizeInBytes { get; private set; }

		/// <summary>
		/// Timeout for read request
		/// </summary>
		public int TimeoutMilliseconds { get; private set; }

		/// <summary>
		/// Creates a config file from meaning a xml file in the config directory
		/// </summary>
		/// <param name="configFileName">File name of the config file (relative to config directory)</param>
		public BeckhoffControllerConfig(string configFileName)
		{
			// A null or empty name falls back to the default settings file name.
			if (String.IsNullOrEmpty(configFileName))
				configFileName = m_SettingsFileName;
			var configPath = Path.Combine(OnlineUtilities.GetConfigPath(), configFileName);

			// A missing file is not an error: every property keeps its default (null strings, zero
			// numbers), so callers must cope with a zero Port and timeout.
			if (File.Exists(configPath) == true)
			{
				var document = new XmlDocument();
				// No resolver, so external entities and DTDs referenced by the file are not
				// fetched while loading.
				document.XmlResolver = null;
				document.Load(configPath);

				// Address has no default and stays null when the element is absent.
				Address = GetFirstElementValue(document.DocumentElement, "Address");
				// Port accepts any number style, unlike the other integers, which use the default
				// integer style; a non-numeric value throws FormatException out of the
				// constructor.
				Port = int.Parse(GetFirstElementValue(document.DocumentElement, "Port", "851"), NumberStyles.Any, CultureInfo.InvariantCulture);
				RootSymbolName = GetFirstElementValue(document.DocumentElement, "RootSymbolName", "");
				MaxDataBlockSizeInBytes = int.Parse(GetFirstElementValue(document.DocumentElement, "MaxDataBlockSizeInBytes", "1500"), CultureInfo.InvariantCulture);
				TimeoutMilliseconds = int.Parse(GetFirstElementValue(document.DocumentElement, "TimeoutMilliseconds", "5000"), CultureInfo.InvariantCulture);
			} // if
		} // BeckhoffControllerConfig

		/// <summary>
		/// Ctor without any config file.. set the parameters manually
		/// </summary>
		/// <param name="address"></param>
		/// <param name="port"></param>
		/// <param name="rootSymbolName"></param>
		/// <param name="maxDataBlockSizeInBytes"></param>
		/// <param name="timeoutMilliseconds"></param>
		public BeckhoffControllerConfig(string address, int port, string rootSymbolName, int maxDataBlockSizeInBytes, int timeoutMilliseconds = 5000)
		{
			Address = address;
			Port = port;
			RootSymbolName = rootSymbolName;
			MaxDataBlockSizeInBytes = maxDataBlockSizeInBytes;
			TimeoutMilliseconds = timeoutMilliseconds;
		}

		/// <summary>
		/// GetElementsByTagName searches all descendants, so the first matching element anywhere in
		/// the document wins, not only a direct child.
		/// </summary>
		private static string GetFirstElementValue(XmlElement element, string tagName)
		{
			return GetFirstElementValue(element, tagName, null);
		} // GetFirstElementValue

		private static XmlElement GetFirstElement(XmlElement element, string tagName)
		{
			if (element != null && !String.IsNullOrEmpty(tagName))
			{
				var nodeList = element.GetElementsByTagName(tagName);
				if (nodeList != null && nodeList.Count > 0)
				{
					return (XmlElement)nodeList.Item(0);
				} // if
			} // if

			return null;
		} // GetFirstElement

		private static string GetFirstElementValue(XmlElement element, string tagName, string defaultValue)
		{
			var valueElement = GetFirstElement(element, tagName);
			if (valueElement != null)
				return valueElement.InnerText;

			// Only a missing element yields the default; an empty element returns an empty string,
			// which int.Parse then rejects.
			return defaultValue;
		} // GetFirstElementValue
	} // BeckhoffControllerConfig
} // namespace TalbeTor.HmiScreen.Online.BeckhoffAccess
