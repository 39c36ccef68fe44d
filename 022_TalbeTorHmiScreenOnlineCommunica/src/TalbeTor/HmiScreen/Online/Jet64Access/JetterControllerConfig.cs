/*
 * Builds the connection settings for a Jetter controller, either from explicit arguments or from
 * an XML file in the directory returned by OnlineUtilities.GetConfigPath. The file constructor
 * starts from defaults and overrides each one only when the matching element holds non-empty text.
 * It picks one transport: an Ethernet child of the root selects EthernetInterface, otherwise
 * SerialInterface is filled. A root attribute can name a second file, which is loaded through the
 * same constructor into AlternativeControllerConfig. The nested config classes are read-only
 * holders, and the private helpers return the inner text of the first descendant element with a
 * given tag.
 */
using static Jetter.Jet64DotNet.Jet32;
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Diagnostics;

using JET32INTERFACEDotNet = Jetter.Jet64DotNet.Jet32.JET32INTERFACEDotNet;

namespace TalbeTor.HmiScreen.Online.Jet64Access
{
    public sealed class JetterControllerConfig
    {
        /// <summary>
        /// Used as the file name when the caller passes null or an empty string.
        /// </summary>
        private const string m_SettingsFileName = "JetterControllerConfig.xml";

        /// <summary>
        /// Leaves SerialInterface null; the interface type and IP address always go into a new
        /// EthernetInterfaceConfig.
        /// </summary>
        public JetterControllerConfig(JET32CONTROLLERTYPEDotNet controllerType,
                                      string ipAddress, int timeout,
                                      JET32INTERFACEDotNet interfaceType,
                                      int maxDistanceOfAdjacentRegistersWithinReadBlock,
                                      bool disableReconnect = false)
        {
            this.EthernetInterface = new EthernetInterfaceConfig(interfaceType, ipAddress);

            this.TimeoutInMilliseconds = timeout;
            this.ControllerType = controllerType;
            this.MaxDistanceOfAdjacentRegistersWithinReadBlock = maxDistanceOfAdjacentRegistersWithinReadBlock;
            this.DisableReconnect = disableReconnect;
        }

        /// <summary>
        /// Runs the file constructor first, then replaces EthernetInterface with the given address,
        /// keeping the loaded interface type or falling back to JET32INTERFACE_TCPIP when the file
        /// produced none; SerialInterface stays as the file left it, so both transports can be set
        /// afterwards.
        /// </summary>
        public JetterControllerConfig(string configFileName, string alternativeIpAddress) : this(configFileName)
        {
            this.EthernetInterface = new EthernetInterfaceConfig(this.EthernetInterface?.InterfaceType ?? JET32INTERFACEDotNet.JET32INTERFACE_TCPIP, alternativeIpAddress);
        }

        public JetterControllerConfig(string configFileName)
        {
            // Values used for anything the file does not supply: a 200 ms timeout, read-block
            // distance 5 and reconnect enabled.
            int timeout = 200;
            // The file has no element for this value, so file-based configs always keep 5 and only
            // the first constructor lets a caller choose it.
            int maxDistanceOfAdjacentRegistersWithinReadBlock = 5;
            bool disableReconnect = false;
            JET32CONTROLLERTYPEDotNet controllerType = JET32CONTROLLERTYPEDotNet.JGC_4_35XX; // default
            string fileName = string.IsNullOrEmpty(configFileName) ? m_SettingsFileName : configFileName;
            // A relative name is resolved against the configuration directory, while Path.Combine
            // returns the second part unchanged when it is an absolute path.
            string file = Path.Combine(Communication.OnlineUtilities.GetConfigPath(), fileName);

            // A missing file raises no exception: only the defaults are applied, and both
            // SerialInterface and EthernetInterface remain null.
            if (File.Exists(file))
            {
                XmlDocument documentStatus = new XmlDocument();
                // Malformed XML makes Load throw, and that exception leaves the constructor.
                documentStatus.Load(file);

                // SelectSingleNode with a plain name matches only direct children of the root,
                // unlike the descendant search in GetFirstElementValue.
                XmlElement serial = documentStatus.DocumentElement.SelectSingleNode("Serial") as XmlElement;
                XmlElement ethernet = documentStatus.DocumentElement.SelectSingleNode("Ethernet") as XmlElement;
                // With no Ethernet child the serial path is taken even when there is no Serial
                // element either, and then COM7 at 9600 baud is used.
                if (ethernet == null)
                {
                    int baudRate = 9600;
                    string interfaceName = "COM7";

                    if (serial != null)
                    {
                        string temp = GetFirstElementValue(serial, "Interface");
                        if (!string.IsNullOrEmpty(temp))
                        {
                            interfaceName = temp;
                        }

                        temp = GetFirstElementValue(serial, "BaudRate");
                        if (!string.IsNullOrEmpty(temp))
                        {
                            // The comparison ignores case, so Auto or AUTO also match;
                            // int.MaxValue is the marker that IsAutoBaudRate checks.
                            if (temp.ToLower(CultureInfo.InvariantCulture) == "auto")
                            {
                                baudRate = int.MaxValue;
                            }
                            else
                            {
                                // Text such as 19200 gives 19200, but non-numeric text like 19k
                                // throws FormatException out of the constructor.
                                baudRate = Convert.ToInt32(temp, CultureInfo.InvariantCulture);
                            }
                        }
                    }

                    this.SerialInterface = new SerialInterfaceConfig(baudRate, interfaceName);
                }
                else
                {
                    JET32INTERFACEDotNet interfaceType = JET32INTERFACEDotNet.JET32INTERFACE_TCPIP;
                    string ip = "192.168.1.1";
                    string temp = GetFirstElementValue(ethernet, "IPAddress");
                    if (!string.IsNullOrEmpty(temp))
                    {
                        ip = temp;
                    }
                    temp = GetFirstElementValue(ethernet, "Interface");
                    if (!string.IsNullOrEmpty(temp))
                    {
                        // This parse is case-sensitive, so the text must match a
                        // JET32INTERFACEDotNet member name exactly; an unknown name throws
                        // ArgumentException.
                        interfaceType = (JET32INTERFACEDotNet)Enum.Parse(typeof(JET32INTERFACEDotNet), temp);
                    }

                    this.EthernetInterface = new EthernetInterfaceConfig(interfaceType, ip);
                }

                // These lookups search every descendant of the root, so a matching tag nested
                // inside Serial or Ethernet would also be found.
                string interval = GetFirstElementValue(documentStatus.DocumentElement, "TimeoutInMilliseconds");
                if (!string.IsNullOrEmpty(interval))
                {
                    timeout = Convert.ToInt32(interval, CultureInfo.InvariantCulture);
                }

                interval = GetFirstElementValue(documentStatus.DocumentElement, "DisableReconnect");
                if (!string.IsNullOrEmpty(interval))
                {
                    // Convert.ToBoolean accepts only true or false, in any letter case, and throws
                    // FormatException for other text.
                    disableReconnect = Convert.ToBoolean(interval, CultureInfo.InvariantCulture);
                }

                interval = GetFirstElementValue(documentStatus.DocumentElement, "ControllerType");
                if (!string.IsNullOrEmpty(interval))
                {
                    // Unlike the Interface value, the controller type is parsed with case ignored.
                    controllerType = (JET32CONTROLLERTYPEDotNet)Enum.Parse(typeof(JET32CONTROLLERTYPEDotNet), interval, true);
                }

                interval = GetFirstElementValue(documentStatus.DocumentElement, "ControllerType");
                if (!string.IsNullOrEmpty(interval))
                {
                    controllerType = (JET32CONTROLLERTYPEDotNet)Enum.Parse(typeof(JET32CONTROLLERTYPEDotNet), interval, true);
                }

                // GetAttribute returns an empty string when the attribute is absent, which skips
                // this branch.
                string alternativeConfigFile = documentStatus.DocumentElement.GetAttribute("alternativeConfigFile");
                if (!string.IsNullOrEmpty(alternativeConfigFile))
                {
                    try
                    {
                        // The nested file goes through the same single-argument constructor, so
                        // its name is resolved against the configuration directory too.
                        this.AlternativeControllerConfig = new JetterControllerConfig(alternativeConfigFile);
                    }
                    catch (Exception outerError)
                    {
                        // A failure while loading the alternative file is only traced:
                        // AlternativeControllerConfig stays null, and the main configuration still
                        // completes.
                        Trace.WriteLine(outerError);
                    }
                }
            }

            // Assigned after the file block so that a missing file still yields the defaults.
            this.TimeoutInMilliseconds = timeout;
            this.ControllerType = controllerType;
            this.MaxDistanceOfAdjacentRegistersWithinReadBlock = maxDistanceOfAdjacentRegistersWithinReadBlock;
            this.DisableReconnect = disableReconnect;
        }

        public int MaxDistanceOfAdjacentRegistersWithinReadBlock { get; }
        /// <summary>
        /// The only settable property; every other value is fixed once construction ends.
        /// </summary>
        public bool DisableReconnect { get; set; }
        public int TimeoutInMilliseconds { get; }
        /// <summary>
        /// Numeric value of ControllerType, obtained by casting the enum.
        /// </summary>
        public int ControllerTypeId
        {
            get
            {
                return (int)this.ControllerType;
            }
        }
        public JET32CONTROLLERTYPEDotNet ControllerType { get; }

        public SerialInterfaceConfig SerialInterface { get; }
        public EthernetInterfaceConfig EthernetInterface { get; }

        public JetterControllerConfig AlternativeControllerConfig { get; }

        public sealed class SerialInterfaceConfig
        {
            public int BaudRate { get; }
            /// <summary>
            /// True only for the int.MaxValue marker stored when the file says auto.
            /// </summary>
            public bool IsAutoBaudRate
            {
                get
                {
                    return this.BaudRate == int.MaxValue;
                }
            }

            public string InterfaceName { get; }

            public SerialInterfaceConfig(int baudRate, string interfaceName)
            {
                this.BaudRate = baudRate;
                this.InterfaceName = interfaceName;
            }
        }

        public sealed class EthernetInterfaceConfig
        {
            public JET32INTERFACEDotNet InterfaceType { get;}
            public string IPAddress { get; }

            public EthernetInterfaceConfig(JET32INTERFACEDotNet interfaceType, string ipAddress)
            {
                this.InterfaceType = interfaceType;
                this.IPAddress = ipAddress;
            }
        }

        private static string GetFirstElementValue(XmlElement element, string tagName)
        {
            return GetFirstElementValue(element, tagName, null);
        }

        /// <summary>
        /// Returns null for a null element, an empty tag name or no match; GetElementsByTagName
        /// walks all descendants in document order, so the first occurrence in the file wins.
        /// </summary>
        private static XmlElement GetFirstElement(XmlElement element, string tagName)
        {
            if (element != null && !string.IsNullOrEmpty(tagName))
            {
                XmlNodeList result = element.GetElementsByTagName(tagName);
                if (result != null && result.Count > 0)
                {
                    return result[0] as XmlElement;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the InnerText of the first match, which joins the text of any child nodes, or
        /// null when nothing matches.
        /// </summary>
        private static string GetFirstElementValue(XmlElement element, string tagName, string defaultValue)
        {
            XmlElement first = GetFirstElement(element, tagName);
            if (first != null)
            {
                return first.InnerText;
            }

            return null;
        }
    }
}
