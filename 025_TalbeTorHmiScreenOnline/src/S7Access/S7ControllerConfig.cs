/*
 * Builds PLC connection settings, either from explicit values or from an XML file in the
 * configuration directory. The file constructor looks up each setting by tag name through the two
 * private helpers, which return a fixed fallback when a tag is absent. It then parses the text
 * into enums and integers. Properties are assigned only during construction.
 */
using System;

using System.IO;
using System.Xml;
using System.Globalization;

using S7.Net;

using TalbeTor.HmiScreen.Online.Communication;

namespace TalbeTor.HmiScreen.Online.S7Access
{
    public sealed class S7ControllerConfig
    {
        private const string m_SettingsFileName = "S7ControllerConfig.xml";

        public S7.Net.CpuType PlcType { get; private set; }

        public string IPAddress { get; private set; }

        public int RackNumber { get; private set; }

        public int SlotNumber { get; private set; }

        public int DefaultDataBlock { get; private set; }

        public S7.Net.DataType DefaultRegionType { get; private set; }

        public int TimeoutInMilliseconds { get; private set; }

        /// <summary>
        /// If the file does not exist, nothing is assigned, so each property keeps its type
        /// default: a null address, zero numbers and the zero value of each enum. These are not the
        /// per-tag fallbacks used below.
        /// </summary>
        public S7ControllerConfig(string configFileName)
        {
            // Der Name der Konfigurationsdatei ist optional.
            string fileName = string.IsNullOrEmpty(configFileName) ? m_SettingsFileName : configFileName;

            string filePath = Path.Combine(OnlineUtilities.GetConfigPath(), fileName);

            // If no config file, there is no point in going any further.
            if (File.Exists(filePath) == true)
            {
                XmlDocument xDoc = new XmlDocument();
                // A null resolver stops the loader from fetching external DTDs or entities that
                // the file refers to.
                xDoc.XmlResolver = null;
                xDoc.Load(filePath);

                string plcTypeText = GetFirstElementValue(xDoc.DocumentElement, "PlcType", "S71200");

                // Enum.Parse is case-sensitive here and throws ArgumentException for a name the
                // enum does not define. A misspelled PlcType or DefaultRegionType therefore aborts
                // construction.
                this.PlcType = (S7.Net.CpuType)Enum.Parse(typeof(S7.Net.CpuType), plcTypeText);

                this.IPAddress = GetFirstElementValue(xDoc.DocumentElement, "IPAddress", "192.168.0.20");

                string regionTypeText = GetFirstElementValue(xDoc.DocumentElement, "DefaultRegionType", "Marker");

                this.DefaultRegionType = (S7.Net.DataType)Enum.Parse(typeof(S7.Net.DataType), regionTypeText);

                string rackText = GetFirstElementValue(xDoc.DocumentElement, "RackNumber", "0");
                string slotText = GetFirstElementValue(xDoc.DocumentElement, "SlotNumber", "1");
                string defaultDataBlockText = GetFirstElementValue(xDoc.DocumentElement, "DefaultDB", "0");
                string timeoutText = GetFirstElementValue(xDoc.DocumentElement, "TimeoutInMilliseconds", "10000");

                // A tag that is present but empty yields an empty string rather than the fallback,
                // and Convert.ToInt32 then throws FormatException. For example, <RackNumber/>
                // fails, while a missing RackNumber gives 0.
                this.RackNumber = Convert.ToInt32(rackText, CultureInfo.InvariantCulture);
                this.SlotNumber = Convert.ToInt32(slotText, CultureInfo.InvariantCulture);
                this.DefaultDataBlock = Convert.ToInt32(defaultDataBlockText, CultureInfo.InvariantCulture);
                this.TimeoutInMilliseconds = Convert.ToInt32(timeoutText, CultureInfo.InvariantCulture);
            }
        }

        public S7ControllerConfig(
            S7.Net.CpuType plcType,
            string ipAddress,
            int rackNumber,
            int slotNumber,
            S7.Net.DataType defaultRegionType,
            int defaultDataBlock,
            int timeoutInMilliseconds)
        {
            this.PlcType = plcType;
            this.IPAddress = ipAddress;
            this.RackNumber = rackNumber;
            this.SlotNumber = slotNumber;

            this.DefaultRegionType = defaultRegionType;
            this.DefaultDataBlock = defaultDataBlock;

            this.TimeoutInMilliseconds = timeoutInMilliseconds;
        }

        #region Private static methods

        /// <summary>
        /// GetElementsByTagName searches all descendants in document order, so a matching tag
        /// nested at any depth counts and the first one found is used.
        /// </summary>
        private static XmlElement GetFirstElement(XmlElement element, string tagName)
        {
            if (element != null && string.IsNullOrEmpty(tagName) == false)
            {
                XmlNodeList nodeList = element.GetElementsByTagName(tagName);

                if (nodeList != null && nodeList.Count > 0)
                {
                    return (XmlElement)nodeList.Item(0);
                }
            }

            return null;
        }

        private static string GetFirstElementValue(XmlElement element, string tagName, string defaultValue)
        {
            XmlElement xmlElement = GetFirstElement(element, tagName);

            if (xmlElement != null)
            {
                // InnerText joins the text of all child nodes, so any markup inside the element is
                // flattened into one string.
                return xmlElement.InnerText;
            }

            return defaultValue;
        }

        #endregion
    }
}
