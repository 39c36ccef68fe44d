/*
 * Holds the connection settings that ControlLogixOnlineAccess passes to ControlLogixClient, built
 * either from an XML file or from explicit arguments. The file path reads each value from the
 * first element with the matching name and uses a fixed fallback when that element is absent. The
 * explicit path copies an ExtendedParameters object after Validate has clamped its values into
 * range.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.Online.ControlLogix.Standard
{
    public class ControlLogixControllerConfig
    {
        public CpuType CpuType { get; private set; }
        public String Address { get; private set; }
        public int Port { get; private set; }
        public String ProcessorPath { get; private set; }
        public int SocketTimeoutMilliseconds { get; private set; }
        public int CipRequestedPacketRateMilliseconds { get; private set; }
        public int CipConnectionTimeoutMultiplierValue { get; private set; }
        public int CipTransactionTimeoutMilliseconds { get; set; }

        public ControlLogixControllerConfig(string configFileName)
        {
            // A null or empty name falls back to the default file name, and the file is looked up
            // in the configuration folder either way.
            string fileName = string.IsNullOrEmpty(configFileName) ? m_SettingsFileName : configFileName;
            string fullFileName = Path.Combine(OnlineUtilities.GetConfigPath(), fileName);
            // When the file is missing nothing is assigned, so numbers stay 0, strings stay null
            // and CpuType keeps its type default.
            if (File.Exists(fullFileName))
            {
                XmlDocument document = new XmlDocument();
                document.Load(fullFileName);

                // Address and Port have no fallback; a missing Port element passes null to
                // int.Parse, which throws.
                Address = GetFirstElementValue(document.DocumentElement, "Address");
                // NumberStyles.Any with the invariant culture accepts surrounding whitespace,
                // signs and group separators, and the result does not depend on the machine's
                // locale.
                Port = int.Parse(GetFirstElementValue(document.DocumentElement, "Port"), NumberStyles.Any, CultureInfo.InvariantCulture);
                ProcessorPath = GetFirstElementValue(document.DocumentElement, "ProcessorPath", "");
                // These fallbacks apply only when an element is absent, and values read from the
                // file do not go through Validate, so they are used as written.
                SocketTimeoutMilliseconds = int.Parse(GetFirstElementValue(document.DocumentElement, "SocketTimeoutMilliseconds", "2000"), NumberStyles.Any, CultureInfo.InvariantCulture);
                CipRequestedPacketRateMilliseconds = int.Parse(GetFirstElementValue(document.DocumentElement, "CipRequestedPacketRateMilliseconds", "2000"), NumberStyles.Any, CultureInfo.InvariantCulture);
                CipConnectionTimeoutMultiplierValue = int.Parse(GetFirstElementValue(document.DocumentElement, "CipConnectionTimeoutMultiplierValue", "5"), NumberStyles.Any, CultureInfo.InvariantCulture);
                CipTransactionTimeoutMilliseconds = int.Parse(GetFirstElementValue(document.DocumentElement, "CipTransactionTimeoutMilliseconds", "1800000"), NumberStyles.Any, CultureInfo.InvariantCulture);
                string cpuTypeValue = GetFirstElementValue(document.DocumentElement, "CpuType", "ControlLogix");
                // Enum.Parse is case-sensitive and throws for a name that is not a CpuType member.
                CpuType = (CpuType)Enum.Parse(typeof(CpuType), cpuTypeValue);
            }
        }

        public ControlLogixControllerConfig(CpuType cpuType, string address, int port = 44818, string processorPath = null, ExtendedParameters extendedParameters = null)
        {
            CpuType = cpuType;
            Address = address;
            Port = port;
            ProcessorPath = processorPath;
            if (extendedParameters == null)
            {
                extendedParameters = new ExtendedParameters();
            }
            // Validate clamps the caller's object in place before its values are copied.
            extendedParameters.Validate();
            SocketTimeoutMilliseconds = extendedParameters.SocketTimeoutMilliseconds;
            CipRequestedPacketRateMilliseconds = extendedParameters.CipRequestedPacketRateMilliseconds;
            CipConnectionTimeoutMultiplierValue = extendedParameters.CipConnectionTimeoutMultiplierValue;
            CipTransactionTimeoutMilliseconds = extendedParameters.CipTransactionTimeoutMilliseconds;
        }

        private static string GetFirstElementValue(XmlElement element, string tagName)
        {
            return GetFirstElementValue(element, tagName, null);
        }

        private static string GetFirstElementValue(XmlElement element, string tagName, string defaultValue)
        {
            // Returns the element's InnerText, which includes the text of any nested elements.
            XmlElement subElement = GetFirstElement(element, tagName);
            if (subElement != null)
            {
                return subElement.InnerText;
            }

            return defaultValue;
        }

        private static XmlElement GetFirstElement(XmlElement element, string tagName)
        {
            if (element != null && !string.IsNullOrEmpty(tagName))
            {
                // GetElementsByTagName searches all descendants at any depth, so the first match
                // in document order wins, even when it is nested inside another element.
                XmlNodeList elements = element.GetElementsByTagName(tagName);
                if (elements != null && elements.Count > 0)
                {
                    return (XmlElement)elements.Item(0);
                }
            }

            return null;
        }

        private const string m_SettingsFileName = "ControlLogixControllerConfig.xml";

        public class ExtendedParameters
        {
            public ExtendedParameters()
            {
                // These defaults are used when the explicit constructor is given no parameters
                // object.
                SocketTimeoutMilliseconds = 2000;
                CipRequestedPacketRateMilliseconds = 1000;
                CipConnectionTimeoutMultiplierValue = 5;
                CipTransactionTimeoutMilliseconds = 1800000; // 30 minutes
            }
            public int SocketTimeoutMilliseconds { get; set; }
            public int CipRequestedPacketRateMilliseconds { get; set; }
            public int CipConnectionTimeoutMultiplierValue { get; set; }
            public int CipTransactionTimeoutMilliseconds { get; set; }

            /// <summary>
            /// Out-of-range values are corrected in place rather than rejected; for example, a
            /// multiplier of 9 becomes 7 and a transaction timeout of 100 becomes 255.
            /// </summary>
            internal void Validate()
            {
                if (SocketTimeoutMilliseconds < 0)
                {
                    SocketTimeoutMilliseconds = 0;
                }
                if (CipRequestedPacketRateMilliseconds < 0)
                {
                    CipRequestedPacketRateMilliseconds = 0;
                }
                if (CipRequestedPacketRateMilliseconds < 0)
                {
                    CipRequestedPacketRateMilliseconds = 0;
                }
                if (CipConnectionTimeoutMultiplierValue < 0)
                {
                    CipConnectionTimeoutMultiplierValue = 0;
                }
                if (CipConnectionTimeoutMultiplierValue > 7)
                {
                    CipConnectionTimeoutMultiplierValue = 7;
                }
                // The transaction timeout is kept between 255 and 8355840 milliseconds.
                if (CipTransactionTimeoutMilliseconds < 255)
                {
                    CipTransactionTimeoutMilliseconds = 255;
                }
                if (CipTransactionTimeoutMilliseconds > 8355840)
                {
                    CipTransactionTimeoutMilliseconds = 8355840;
                }
            }
        };
    }
}
