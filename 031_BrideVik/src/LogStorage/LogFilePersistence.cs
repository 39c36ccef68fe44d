/*
 * Writes trace entries to an XML file as one Log element per entry under a Logs root, signs the
 * document through XmlUtilities unless signing is disabled there, and saves it by way of a
 * temporary file. Load reads such a file back only when its signature checks out. Both methods
 * trace failures through AppTracer instead of throwing. Load returns an empty list on any failure
 * or rejected signature. Save builds and writes the whole document under a lock that Load does not
 * take.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace BrideVik.LogStorage
{

    /// <summary>
    /// Contains static methods for saving/loading Log-Entries
    /// to an Xml-File
    /// </summary>
    public static class LogFilePersistence
    {


        /// <summary>
        /// Makes whole Save calls, from building the document to the file write, run one at a time
        /// within the process.
        /// </summary>
        static readonly object m_Lock = new object();


        public static void Save(IEnumerable<AppTraceEntry> entries, string logFilePath)
        {

            // When AnyAllowNull reports no entries, nothing is written, so an existing file keeps
            // its content instead of being replaced by an empty Logs root.
            if (entries.AnyAllowNull() is false)
            {
                return;
            }

            lock (m_Lock)
            {

                try
                {

                    // Create the directory if not exists
                    {
                        // Creating the directory first lets SaveSafely open its temporary file
                        // beside the target path.
                        string directory = Path.GetDirectoryName(logFilePath);

                        if (Directory.Exists(directory) == false)
                        {
                            Directory.CreateDirectory(directory);
                        }
                    }

                    XmlDocument document = new XmlDocument();
                    XmlElement rootElement = document.CreateElement("Logs");
                    document.AppendChild(rootElement);

                    foreach (AppTraceEntry entry in entries)
                    {

                        XmlElement logNode = XmlUtilities.CreateChildElement(rootElement, "Log");

                        // Every value is formatted with the invariant culture so Load can parse it
                        // back the same way whatever the machine's regional settings are.
                        logNode.SetAttribute("id", entry.Id.ToString(CultureInfo.InvariantCulture));
                        logNode.SetAttribute("time", entry.TimeStamp.ToString(CultureInfo.InvariantCulture));
                        logNode.SetAttribute("category", entry.TraceCategory.ToString(CultureInfo.InvariantCulture));
                        logNode.SetAttribute("message", entry.Message);
                        logNode.SetAttribute("group", entry.Group);
                        logNode.SetAttribute("sub", entry.SubGroup);

                    }

                    // Signing must follow the last appended Log element, because the signature
                    // covers the whole document and any later change makes VerifyXmlFile in Load
                    // reject the file.
                    XmlUtilities.SignXml(document);
                    // SaveSafely writes a temporary file and then swaps it into place; null for
                    // the feedback context means failures are only traced.
                    XmlUtilities.SaveSafely(document, logFilePath, null);

                }
                catch(Exception ex)
                {
                    // Errors are traced and swallowed, so the caller gets no sign that the file
                    // was not written.
                    AppTracer.WriteLine(ex);
                }

            }

        }


        public static List<AppTraceEntry> Load(string logFilePath)
        {

            XmlDocument document = new XmlDocument();

            try
            {

                List<AppTraceEntry> allEntries = new List<AppTraceEntry>();

                // A leftover temporary file from an interrupted save also counts as existing, and
                // LoadSafely reads that copy when the main file is missing.
                if (XmlUtilities.FileExistsSafely(logFilePath))
                {

                    // The boolean result is not checked; a failed load leaves the document empty,
                    // and VerifyXmlFile then finds no Signature element and rejects it unless
                    // signing is disabled.
                    XmlUtilities.LoadSafely(document, logFilePath);
                    XmlElement rootElement = document.DocumentElement;

                    // A missing or mismatching signature discards the whole file: the user is told
                    // and an empty list is returned, so no entry from an edited file is used.
                    if (!XmlUtilities.VerifyXmlFile(document))
                    {
                        AppTracer.UserWriteLine("File has been modified from outside: " + logFilePath);
                        return allEntries;
                    }

                    // The Signature element is also a child of the root, which is why only
                    // children named Log are turned into entries.
                    foreach (XmlElement entryElement in rootElement)
                    {

                        if (entryElement.Name == "Log")
                        {

                            // int.Parse throws on a missing or malformed attribute; the catch
                            // below then drops every entry read so far and returns an empty list.
                            int id = int.Parse(
                                entryElement.GetAttribute("id"),
                                NumberStyles.Any,
                                CultureInfo.InvariantCulture);

                            // Parses the invariant-culture time text that Save wrote.
                            DateTime time = DateTime.Parse(
                                entryElement.GetAttribute("time"),
                                CultureInfo.InvariantCulture);

                            int category = int.Parse(
                            entryElement.GetAttribute("category"),
                            NumberStyles.Any,
                            CultureInfo.InvariantCulture);

                            string message = entryElement.GetAttribute("message");
                            string group = entryElement.GetAttribute("group");
                            string sub = entryElement.GetAttribute("sub");

                            AppTraceEntry entry = new AppTraceEntry()
                            {
                                Id = id,
                                TimeStamp = time,
                                TraceCategory = category,
                                Message = message,
                                Group = group,
                                SubGroup = sub
                            };

                            allEntries.Add(entry);

                        }

                    }

                }

                return allEntries;

            }
            catch(Exception ex)
            {
                AppTracer.WriteLine(ex);
                // Any exception yields a fresh empty list, so callers never receive null from this
                // method.
                return new List<AppTraceEntry>();
            }

        }

    }
}
