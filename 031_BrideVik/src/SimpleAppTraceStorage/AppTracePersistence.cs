/*
 * Saves the trace entries held by the running AppTraceListener into a fixed-name file in a given
 * directory, either as Traces.xml through PersistenceUtilities or as Traces.txt with one
 * semicolon-separated line per entry, and loads only the XML form back. Load and Save share one
 * lock, so a load never overlaps a save made through Save. SaveText is public as well and, when
 * called directly, runs without that lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BrideVik.SimpleAppTraceStorage
{

    /// <summary>
    /// Contains static methods for saving/loading trace entries
    /// to an internal file
    /// </summary>
    public static class AppTracePersistence
    {


        /// <summary>
        /// GetFullPath picks one of these two names, so a directory holds at most one trace file of
        /// each kind.
        /// </summary>
        const string m_XmlTraceFileName = "Traces.xml";
        const string m_TextTraceFileName = "Traces.txt";
        static readonly object m_Lock = new object();


        /// <summary>
        /// loads all saved traces from an xml file
        /// </summary>
        public static List<AppTraceEntry> Load(string traceFileDirectory)
        {

            lock (m_Lock)
            {
                // Only the XML file is read; text written by SaveText cannot be loaded back.
                return PersistenceUtilities.LoadFromFile<List<AppTraceEntry>>(GetFullPath(traceFileDirectory, TraceFileType.Xml));
            }

        }


        /// <summary>
        /// saves all traces as an xml file
        /// </summary>
        public static void Save(string traceFileDirectory, TraceFileType traceFileType = TraceFileType.Xml)
        {

            lock (m_Lock)
            {

                // Without a listener instance nothing is written and no error is raised.
                if (AppTraceListener.Instance != null)
                {

                    // The call passes no category filter, int.MaxValue as the count and -1 as the
                    // last id to the listener's GetLatestTraces.
                    var traces = AppTraceListener.Instance.GetLatestTraces(null, int.MaxValue, -1L).Traces.ToList();

                    if (traces == null)
                    {
                        traces = new List<AppTraceEntry>();
                    }

                    try
                    {
                        // Any value other than Xml, Text included, is written as text.
                        if(traceFileType == TraceFileType.Xml)
                        {
                            SaveXml(traces, traceFileDirectory);
                        }
                        else
                        {
                            SaveText(traces, traceFileDirectory);
                        }

                    }
                    catch (Exception ex)
                    {
                        AppTracer.WriteLine(ex);
                    }

                }

            }

        }


        /// <summary>
        /// saves the specified traces as a file
        /// </summary>
        static void SaveXml(List<AppTraceEntry> traces, string traceFileDirectory)
        {
            string filePath = GetFullPath(traceFileDirectory, TraceFileType.Xml);
            PersistenceUtilities.SaveToFile<List<AppTraceEntry>>(traces, filePath);
        }


        /// <summary>
        /// saves the trace-entries as a text-file
        /// </summary>
        public static void SaveText(List<AppTraceEntry> traces, string traceFileDirectory)
        {

            // Unlike Save, this public method validates its arguments and throws before any output
            // is built.
            if(traces == null)
            {
                throw new ArgumentNullException("traces");
            }

            if(traceFileDirectory == null)
            {
                throw new ArgumentNullException("traceFileDirectory");
            }

            StringBuilder builder = new StringBuilder();


            foreach(var trace in traces)
            {
                // Each line is time, message, then group and subgroup joined with no separator,
                // each part followed by "; ", e.g. message Started in group Core with subgroup
                // Init gives "<time>; Started; CoreInit; " and a newline.
                builder.Append(trace.TimeStamp.ToString(CultureInfo.InvariantCulture));
                builder.Append("; ");

                builder.Append(trace.Message);
                builder.Append("; ");

                builder.Append(trace.Group);
                builder.Append(trace.SubGroup);
                builder.Append("; ");

                builder.AppendLine();
            }

            try
            {
                // Write failures are traced and swallowed here, so even a direct caller of
                // SaveText gets no exception from the file write.
                SharedUtilities.WriteContentToFile(builder.ToString(), traceFileDirectory, m_TextTraceFileName);
            }
            catch(Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

        }


        public static string GetFullPath(string directory, TraceFileType traceFileType)
        {
            // Any value other than Xml maps to Traces.txt, matching the branch in Save.
            return Path.Combine(directory,
                traceFileType == TraceFileType.Xml ? m_XmlTraceFileName : m_TextTraceFileName);
        }

    }

}
