/*
 * Stores the rows of one recording in a signed XML file under a base directory and reads them
 * back. The constructor picks the file. It prefers an existing .xml file whose persistenceId
 * equals the persistence id, or whose fullDataPointName does when it has no persistenceId.
 * Otherwise it builds a new name from the data point name. Save and Load time themselves and
 * report the duration or the error message to diagnosis. RecordingPersistenceSupport only carries
 * the path of the recordings directory.
 */
namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Xml;
	using Standard.Diagnosis;

	//--------------------------------------------------------------------------------------------------------------------

	public class RecordingDataPointPersistence
	{
		private readonly string m_FullDataPointName;
		private readonly string m_PersistenceId;
		private readonly string m_BasePath;
		private readonly IDiagnosisAccess m_DiagnosisAccess;
		private readonly string m_FullDataTableDataPointName;

		public string FilePath { get; private set; }

		public string FullDataTableDataPointName
		{
			get { return m_FullDataTableDataPointName; }
		}

		/// <summary>
		/// basePath and fullDataPointName are required; the file path is fixed here, so a later
		/// change of the data point name does not move the file.
		/// </summary>
		public RecordingDataPointPersistence(string basePath, string dataPointName, string persistenceId, string fullDataPointName, IDiagnosisAccess diagnosisAccess, string fullDataTableDataPointName)
		{
			if (basePath == null)
			{
				throw new ArgumentNullException(nameof(basePath));
			}
			if (fullDataPointName == null)
			{
				throw new ArgumentNullException(nameof(fullDataPointName));
			}
			m_BasePath = basePath;
			m_FullDataPointName = fullDataPointName;
			m_PersistenceId = persistenceId;
			m_DiagnosisAccess = diagnosisAccess;
			FilePath = FindAssociatedFile();
			if (string.IsNullOrEmpty(FilePath))
			{
				FilePath = Path.Combine(m_BasePath, MakeFileName(dataPointName) + ".xml");
			}
			m_FullDataTableDataPointName = fullDataTableDataPointName;
		}

		public void Save(IEnumerable<RecordingDataTableRow> currentDataTable, DateTime? startRecordingDateTime)
		{
			// Serializes concurrent saves to the same file.
			lock (this)
			{
				var stopWatch = new DiagnosisStopWatch();
				string errorMessage = null;
				try
				{
					string directoryPath = Path.GetDirectoryName(FilePath);
					// Creates the base directory on the first save when it does not exist.
					if (!Directory.Exists(directoryPath))
					{
						Directory.CreateDirectory(directoryPath);
					}
					var doc = new XmlDocument();
					XmlElement root = doc.CreateElement("Recordings");
					doc.AppendChild(root);
					root.SetAttribute("fullDataPointName", m_FullDataPointName);
					root.SetAttribute("persistenceId", m_PersistenceId);
					if (startRecordingDateTime != null)
					{
						// Seven fractional digits keep full tick precision, and no zone marker is
						// written, so Load marks the parsed values as UTC.
						root.SetAttribute("recordingStartedOnUtc", startRecordingDateTime.Value.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture));
					}
					foreach (RecordingDataTableRow row in currentDataTable)
					{
						XmlElement child = root.CreateChildElement("Recording");
						child.SetAttribute("timeStampUtc", row.TimeStampUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture));
						child.SetAttribute("value", row.Value);
					}
					// Load checks this signature and ignores the file's contents when the check
					// fails.
					doc.SignXml();
					doc.SaveSafely(FilePath);
				}
				catch (Exception ex)
				{
					AppTracer.WriteLine(ex, memberName: nameof(Save));
					errorMessage = ex.Message;
				}
				if (string.IsNullOrEmpty(errorMessage))
				{
					DataPointRecordingDiagnosisHelper.SetAction(m_DiagnosisAccess, m_FullDataTableDataPointName, false, stopWatch.GetElapsedTimeInMilliseconds());
				}
				else
				{
					DataPointRecordingDiagnosisHelper.SetError(m_DiagnosisAccess, errorMessage);
				}
			}
		}

		/// <summary>
		/// Returns no rows and no start time when the file is missing, fails verification or cannot
		/// be parsed; a single unparsable row time stamp discards the whole file.
		/// </summary>
		public RecordingLoadResult Load()
		{
			var doc = new XmlDocument();
			var result = new RecordingLoadResult(new List<RecordingDataTableRow>(), null);
			var stopWatch = new DiagnosisStopWatch();
			string errorMessage = null;
			try
			{
				var loadedRows = new List<RecordingDataTableRow>();
				DateTime? recordingStart = null;
				if (FilePath.FileExistsSafely())
				{
					doc.LoadSafely(FilePath);
					XmlElement root = doc.DocumentElement;
					if (!doc.VerifyXmlFile())
					{
						AppTracer.UserWriteLine("File has been modified from outside: " + FilePath);
						return result;
					}
					string recordingStartString = root.GetAttribute("recordingStartedOnUtc");
					if (!string.IsNullOrEmpty(recordingStartString))
					{
						try
						{
							// An unparsable start is ignored and replaced below by the time of the
							// first row.
							recordingStart = DateTime.Parse(recordingStartString, CultureInfo.InvariantCulture);
							recordingStart = DateTime.SpecifyKind(recordingStart.Value, DateTimeKind.Utc);
						}
						catch (Exception)
						{
							/* keep value as null */
						}
					}
					foreach (XmlElement child in root.ChildNodes)
					{
						// Child elements with other names are skipped.
						if (child.Name == "Recording")
						{
							string timeValue = child.GetAttribute("timeStampUtc");
							string valueValue = child.GetAttribute("value");
							DateTime dt = DateTime.Parse(timeValue, CultureInfo.InvariantCulture);
							dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
							loadedRows.Add(new RecordingDataTableRow(dt, valueValue));
						}
					}
					// A file without a usable start attribute takes the first stored row as its
					// start.
					if (recordingStart == null && loadedRows.Count > 0)
					{
						recordingStart = loadedRows.First().TimeStampUtc;
					}
				}
				return new RecordingLoadResult(loadedRows, recordingStart);
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
				AppTracer.WriteLine(ex, memberName: nameof(Load));
				return result;
			}
			finally 
			{
				// Runs on every exit from the method, including the early returns.
				if (string.IsNullOrEmpty(errorMessage))
				{
					DataPointRecordingDiagnosisHelper.SetAction(m_DiagnosisAccess, m_FullDataTableDataPointName, true, stopWatch.GetElapsedTimeInMilliseconds());
				}
				else
				{
					DataPointRecordingDiagnosisHelper.SetError(m_DiagnosisAccess, errorMessage);
				}
			}
		}

		private string FindAssociatedFile()
		{
			try
			{
				if (Directory.Exists(m_BasePath))
				{
					foreach (string filePath in Directory.GetFiles(m_BasePath, "*.xml"))
					{
						try
						{
							var doc = new XmlDocument();
							doc.LoadSafely(filePath);
							XmlElement root = doc.DocumentElement;
							// Files without a persistenceId are matched by fullDataPointName against
							// the persistence id; the first match in directory order wins. An
							// unreadable file is skipped.
							string nodeReference = root.GetAttribute("persistenceId");
							if (string.IsNullOrEmpty(nodeReference))
							{
								nodeReference = root.GetAttribute("fullDataPointName");
							}
							if (nodeReference == m_PersistenceId)
							{
								return filePath;
							}
						}
						catch (Exception ex)
						{
							AppTracer.WriteLine(ex, memberName: nameof(FindAssociatedFile));
						}
					}
				}
			}
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex, memberName: nameof(FindAssociatedFile));
			}
			return null;
		}

		/// <summary>
		/// Replaces invalid file name characters with '_' and appends '_' plus a random 6-character
		/// base-36 id, so "a/b" becomes "a_b_" followed by six characters; the suffix keeps
		/// recordings with equal names in separate files.
		/// </summary>
		private string MakeFileName(string name)
		{
			char[] chars = Path.GetInvalidFileNameChars();
			name = new string(name.Select(ch => (chars.Contains(ch) ? '_' : ch)).ToArray());
			string randonId = RandomIdGenerator.GetBase36(6);
			name = name + "_" + randonId;
			return name;
		}
	}

	//--------------------------------------------------------------------------------------------------------------------

	public sealed class RecordingPersistenceSupport : IDataPointRecordingPersistenceSupport
	{
		public string RecordingsDirectory { get; }

		public RecordingPersistenceSupport([Annotations.NotNull] string basePath)
		{
			RecordingsDirectory = basePath ?? throw new ArgumentNullException(nameof(basePath));
		}
	}

	//--------------------------------------------------------------------------------------------------------------------
}
