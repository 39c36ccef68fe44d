/*
 * Converts endpoint data to the 1.34 layout. Execute walks every data point of every adapter. An
 * expression data point becomes a read script data point built from its bracketed address.
 * Otherwise, a data point with recording settings has them moved into AdditionalInfo, with a
 * persistence id made of the adapter name, a dot and the data point name. Afterwards the recording
 * XML files get a persistenceId attribute copied from their fullDataPointName attribute and are
 * re-signed. Exceptions from the data point conversion propagate to the caller, while XML file
 * errors are only traced.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using BrideVik.ApplicationServer.Interfaces;
    using BrideVik.ApplicationServer.Standard.GlobalActions;

    public class EndPointAccessDataUpgrader_33_To_1_34 : EndPointAccessDataUpgraderStep
    {
        private EndPointAccessData m_Data;

        public EndPointAccessDataUpgrader_33_To_1_34()
            : base(new Version(1, 34, 0, 0))
        {
        }

        public override void Execute(EndPointAccessData data, IDataPointRecordingPersistenceSupport recordingPersistenceSupport)
        {
            this.m_Data = data;
            foreach (var adapterData in data.Adapters ?? new EndPointAdapterData[0])
            {
                foreach (var dataPointData in adapterData.DataPoints ?? new DataPointData[0])
                {
                    // for script data points we just need to set data point type and move the data into the AdditionalInfo property
                    if (dataPointData.IsExpression)
                    {
                        this.UpgradeScriptDataPoint(dataPointData);
                    }
                    else if (dataPointData.Recording != null)
                    {
                        // Reached only for non-expression data points, so an expression data
                        // point's Recording is left untouched.
                        this.UpgradeRecordingDataPoint(dataPointData, adapterData);
                    }
                }
            }

            this.UpgradeXmlFiles(recordingPersistenceSupport);
        }

        /// <summary>
        /// Example: Address "[Tank.Level] and [Pump.On]" yields parameters p1 for Tank.Level and p2
        /// for Pump.On. BuildScript lowercases the whole text and turns and/or/not into &amp;&amp;,
        /// || and !, giving "return p1 &amp;&amp; p2;". An Address that is empty or fails to parse
        /// gives no parameters, and BuildScript then throws, so Upgrade reports UpgradeErrors.
        /// </summary>
        private void UpgradeScriptDataPoint(DataPointData dataPointData)
        {
            IEnumerable<string> paramNames = ScriptHelper_1_34.GetUniqueDataPointParameterNames(dataPointData.Address);
            List<ScriptDataPointParameterInfo> parameters = new List<ScriptDataPointParameterInfo>();
            // Mapped names are numbered from 1, one per placeholder in placeholder order;
            // BuildScript substitutes them in that same order.
            int paramImdex = 1;
            foreach (var paramName in paramNames)
            {
                var param = new ScriptDataPointParameterInfo()
                            {
                                AccessType = DataPointDataType.Read,
                                DataPoint = paramName,
                                MappedName = "p" + paramImdex.ToString(CultureInfo.InvariantCulture),
                                SourceValueType = SourceValueType.Any
                            };
                parameters.Add(param);
                paramImdex += 1;
            }

            string script = ScriptHelper_1_34.BuildScript(parameters, dataPointData.Address);

            var readScript = new ScriptFunctionInfo()
                                 {
                                     InParameters = parameters.ToArray(),
                                     OutParameters = new ScriptDataPointParameterInfo[0],
                                     Script = script
                                 };

            var additionalData = new ScriptDataPointInfo()
                                 {
                                     Type = ScriptDataPointType.GetScript,
                                     SourceValueType = SourceValueType.Any,
                                     ReadScript = readScript
                                 };
            dataPointData.AdditionalInfo = additionalData;
            // Cleared only after the address has been read for both the parameter names and the
            // script.
            dataPointData.Address = null;
        }

        private void UpgradeRecordingDataPoint(DataPointData dataPointData, EndPointAdapterData endPointAdapterData)
        {
            // construct fullname from enpoint name and data point Name
            var fullDataPointName = endPointAdapterData.Name + "." + dataPointData.Name;

            var recordingData = dataPointData.Recording;
            // The same recording object is moved, not copied, so setting PersistenceId afterwards
            // also updates what AdditionalInfo holds. Example: adapter "Plc1" and data point
            // "Temp" give "Plc1.Temp".
            dataPointData.AdditionalInfo = recordingData;
            dataPointData.Recording = null;
            recordingData.PersistenceId = fullDataPointName;
        }

        /// <summary>
        /// Each file has its own try, so one unreadable file does not stop the others; the outer
        /// try covers directory access. Files without a fullDataPointName attribute are not
        /// rewritten.
        /// </summary>
        private void UpgradeXmlFiles(IDataPointRecordingPersistenceSupport support)
        {
            try
            {
                if (Directory.Exists(support.RecordingsDirectory))
                {
                    string[] filenames = Directory.GetFiles(support.RecordingsDirectory, "*.xml");
                    foreach (var filename in filenames)
                    {
                        try
                        {
                            XmlDocument xmlDocument = new XmlDocument();
                            XmlUtilities.LoadSafely(xmlDocument, filename);
                            var rootElement = xmlDocument.DocumentElement;

                            string persistenceId = rootElement.GetAttribute("fullDataPointName");
                            if (!string.IsNullOrEmpty(persistenceId))
                            {
                                rootElement.SetAttribute("persistenceId", persistenceId);
                                // The old signature is cleared and a new one computed over the
                                // changed document before it is saved over the original file.
                                XmlUtilities.ClearSignature(xmlDocument);
                                XmlUtilities.SignXml(xmlDocument);
                                XmlUtilities.SaveSafely(xmlDocument, filename);
                            }
                        }
                        catch (Exception e)
                        {
                            AppTracer.WriteLine(e);

                            // continue
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
            }
        }
    }
}
