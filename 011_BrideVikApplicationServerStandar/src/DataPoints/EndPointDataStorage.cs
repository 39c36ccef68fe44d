/*
 * Stores an endpoint adapter's session values in an XML file and restores them. The constructor
 * builds the file path from the folder, the adapter index and the endpoint name, with characters
 * that are invalid in file names replaced by underscores. TryLoad and TrySave ask the adapter for
 * an IEndPointAccessSessionPersistence service and return quietly when it has none. TryLoad reads
 * the file into value records and hands them to Load, while TrySave takes the records from Save
 * and writes them. File reads and writes lock on the instance, and exceptions from the persistence
 * service and from reading are traced rather than thrown.
 */
using System;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Xml.Linq;

using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public class EndPointDataStorage : IEndPointDataStorage
    {
        /// <summary>
        /// Folder holding the XML file; SaveToXml creates it if it does not exist yet.
        /// </summary>
        readonly string m_DirectoryPath;

        protected string XmlFilePath { get; }

        public EndPointDataStorage(string folderPath, string endPointName, int uniqueAdapterIndex)
        {
            {
                if (folderPath == null)
                {
                    throw new ArgumentNullException(nameof(folderPath));
                }

                if (endPointName == null)
                {
                    throw new ArgumentNullException(nameof(endPointName));
                }

                var invalidFileNameChars = Path.GetInvalidFileNameChars();

                // For example, index 3 and name "x/y" give the file name "3-x_y.xml", because '/'
                // is replaced.
                endPointName =
                    new string
                    (
                        endPointName
                            .Select(ch => invalidFileNameChars.Contains(ch) ? '_' : ch)
                            .ToArray()
                    );
            }

            // Invariant culture keeps the index digits in the file name the same whatever the
            // current culture is.
            XmlFilePath = Path.Combine(folderPath, $"{uniqueAdapterIndex.ToString(CultureInfo.InvariantCulture)}-{endPointName}.xml");
            m_DirectoryPath = folderPath;
        }

        public void TryLoad(IEndPointAccessAdapter adapter)
        {
            if (adapter == null)
            {
                // no-op
                return;
            }

            var sessionPersistence = adapter.GetServiceOfObjectOrNull<IEndPointAccessSessionPersistence>();

            if (sessionPersistence == null)
            {
                // no-op
                return;
            }

            // ReadFromXml never returns null, so a missing or unreadable file makes Load receive
            // an empty array.
            var parameters = ReadFromXml();

            try
            {
                // A failing Load is traced and swallowed, so the adapter keeps whatever state it
                // had before.
                sessionPersistence.Load(parameters);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
        }

        public void TrySave(IEndPointAccessAdapter adapter)
        {
            var sessionPersistence = adapter.GetServiceOfObjectOrNull<IEndPointAccessSessionPersistence>();

            if (sessionPersistence == null)
            {
                // no-op
                return;
            }

            // If Save throws, nothing is written and the earlier persisted values are kept.
            EndPointAccessSessionPersistenceValue[] parameters = null;

            try
            {
                parameters = sessionPersistence.Save();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return;
            }

            // SaveToXml is outside the try block, so file or directory errors reach the caller.
            SaveToXml(parameters);
        }

        /// <summary>
        /// Rewrites the whole file on every call; a null array produces an empty
        /// EndPointAccessValues root.
        /// </summary>
        protected virtual void SaveToXml(EndPointAccessSessionPersistenceValue[] parameters)
        {
            if (parameters == null)
            {
                parameters = new EndPointAccessSessionPersistenceValue[0];
            }

            lock (this)
            {
                // Each record becomes one element with user, name and value attributes; null
                // strings are written as empty, so a reload yields "" rather than null.
                var document =
                    new XDocument
                    (
                        new XElement
                        (
                            "EndPointAccessValues",
                            parameters
                                .Select
                                (
                                    parameter =>
                                        new XElement
                                        (
                                            "EndPointAccessValue",
                                            new XAttribute("user", GetStringOrEmpty(parameter.User)),
                                            new XAttribute("name", GetStringOrEmpty(parameter.Name)),
                                            new XAttribute("value", GetStringOrEmpty(parameter.Value))
                                        )
                                )
                        )
                    );

                // XDocument.Save does not create missing folders, so the directory must exist
                // first.
                if (!Directory.Exists(m_DirectoryPath))
                {
                    Directory.CreateDirectory(m_DirectoryPath);
                }

                document.Save(XmlFilePath);
            }
        }

        /// <summary>
        /// Returns object because the result is passed straight to the XAttribute constructor.
        /// </summary>
        private object GetStringOrEmpty(string stringValue)
        {
            if (stringValue == null)
            {
                return string.Empty;
            }

            return stringValue;
        }

        private EndPointAccessSessionPersistenceValue[] ReadFromXml()
        {
            EndPointAccessSessionPersistenceValue[] parameters = null;

            lock (this)
            {
                try
                {
                    if (File.Exists(XmlFilePath))
                    {
                        var document = XDocument.Load(XmlFilePath);

                        if (document.Root != null)
                        {
                            // Every child element of the root is read, whatever its name; a
                            // missing attribute becomes null.
                            parameters =
                                document
                                    .Root
                                    .Elements()
                                    .Select
                                    (
                                        valueElement =>
                                            new EndPointAccessSessionPersistenceValue
                                            {
                                                User = valueElement?.Attribute("user")?.Value,
                                                Name = valueElement?.Attribute("name")?.Value,
                                                Value = valueElement?.Attribute("value")?.Value
                                            }
                                    )
                                    .ToArray();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Parse or IO errors leave parameters null, so the caller gets an empty array.
                    AppTracer.WriteLine(ex);
                }
            }

            if (parameters == null)
            {
                parameters = new EndPointAccessSessionPersistenceValue[0];
            }

            return parameters;
        }
    }
}
