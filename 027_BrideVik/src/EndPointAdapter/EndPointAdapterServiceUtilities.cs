/*
 * Builds Windows shell commands that copy and delete files and directories, runs such commands as
 * one elevated batch file, and loads endpoint-adapter package descriptions. The command builders
 * return plain strings meant to be passed together to ExecuteBatchFileCommandsElevated. That
 * method writes them to a temporary batch file and runs it through cmd with the runas verb.
 * Loading a description reads an XML file that names an assembly and class, creates that class as
 * an IEndPointAdapterDescriptionProvider and maps its EndPointAdapterDescription into
 * EndPointAdapterPackageDescriptionData. It returns null whenever the result lacks a valid
 * AdapterGuid. Password-like named parameters are decrypted into new parameter objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAdapter
{
    public static class EndPointAdapterServiceUtilities
    {
        public static IEnumerable<string> CopyDirectoryCommands(string from, string to)
        {
            // /I treats the target as a directory when it does not yet exist, /Y overwrites
            // without prompting and /S includes subdirectories that are not empty. Both paths are
            // quoted so spaces do not split them.
            var command = string.Format("xcopy  /I /Y/S  {0} {1}", GetQuotedPath(from), GetQuotedPath(to));
            return new[] { command };
        }

        public static IEnumerable<string> RemoveDirectoriesCommands(IEnumerable<string> directories)
        {
            var result = new List<string>();
            // When SharedUtilities.AnyAllowNull does not accept the sequence, the method returns
            // an empty list without enumerating it.
            if (SharedUtilities.AnyAllowNull(directories))
            {
                foreach (var directory in directories)
                {
                    var directoryPath = directory;
                    // Example: C:\Data\Old becomes rd /q /s "C:\Data\Old\", which removes the
                    // whole tree quietly and recursively.
                    if (!directoryPath.EndsWith("\\"))
                        directoryPath += "\\";
                    result.Add(string.Format("rd /q /s {0}", GetQuotedPath(directoryPath)));
                }
            }
            return result;
        }

        public static IEnumerable<string> RemoveFilesCommands(IEnumerable<string> files)
        {
            var result = new List<string>();
            if (SharedUtilities.AnyAllowNull(files))
            {
                foreach (var filePath in files)
                {
                    // Each file gets one del command, in input order. A sequence that AnyAllowNull
                    // rejects yields no commands.
                    result.Add(string.Format("del {0}", GetQuotedPath(filePath)));
                }
            }
            return result;
        }

        private static string GetQuotedPath(string path)
        {
            // Double quotes keep a path with spaces as a single argument when cmd parses the
            // command line.
            return "\"" + path + "\"";
        }

        public static bool ExecuteBatchFileCommandsElevated(IEnumerable<string> commands)
        {
            string batchFilePath = null;
            try
            {
                // A fresh GUID in the file name stops concurrent calls from writing to the same
                // temporary batch file.
                batchFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "_Unified-E.bat");
                // Each command becomes one line of the batch file, in the order given.
                File.WriteAllText(batchFilePath, string.Join(Environment.NewLine, commands));
                // cmd /C call runs the batch file and then exits. The runas verb asks the shell to
                // start it elevated, and the hidden window style keeps the console out of sight.
                var processXml = Process.Start(new ProcessStartInfo
                {
                    FileName = Environment.ExpandEnvironmentVariables(@"%SystemRoot%") + @"\System32\cmd.exe",
                    Arguments = "/C call " + GetQuotedPath(batchFilePath),
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Verb = "runas"
                });
                // Success means the process ended within 15 seconds with exit code 0. A null
                // process object means no new process was reported as started, and that is traced
                // and treated as failure.
                if (processXml != null)
                {
                    // On timeout the process is left running and false is returned. The batch file
                    // is then kept, since cmd may still be reading it.
                    if (processXml.WaitForExit(15000))
                        return processXml.ExitCode == 0;
                    batchFilePath = null;
                    return false;
                }
                AppTracer.WriteLine("Could not run batch command");
                return false;
            }
            catch (Exception e)
            {
                // Any failure while writing the file or while starting or waiting for the process
                // is traced and reported as false instead of being thrown.
                AppTracer.WriteLine(e);
                return false;
            }
            finally
            {
                // This cleanup runs on every path. A failed delete is only traced, so it cannot
                // replace the method's return value.
                try
                {
                    if (!string.IsNullOrEmpty(batchFilePath))
                        File.Delete(batchFilePath);
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                }
            }
        }


        public static IEnumerable<OnlineNamedParameter> GetDecryptedOnlineNamedParameters(IEnumerable<OnlineNamedParameter> parametersFromFile)
        {
            // Null input returns null. Otherwise each parameter is copied into a new
            // OnlineNamedParameter, so the input objects keep their stored values.
            if (parametersFromFile == null)
            {
                return null;
            }
            var result = new List<OnlineNamedParameter>();
            foreach (var onlineParameter in parametersFromFile)
            {
                var decParameter = new OnlineNamedParameter
                    {
                        Name = onlineParameter.Name,
                        Value = onlineParameter.Value
                    };
                result.Add(decParameter);

                // Decrypt parameter if its a password.
                if (decParameter.Name.ToLowerInvariant().Contains("password"))
                {
                    // Any name that contains "password" in any casing, such as AdminPassword, has
                    // its value decrypted. All other values are copied unchanged.
                    decParameter.Value = SimpleEncryption.DecryptString(decParameter.Value);
                }
            }
            return result;
        }

        public static IEnumerable<OnlineNamedParameter> Decrypt(this IEnumerable<OnlineNamedParameter> parametersFromFile)
        {
            // Extension-method form of GetDecryptedOnlineNamedParameters, with the same null
            // handling.
            return GetDecryptedOnlineNamedParameters(parametersFromFile);
        }


        public static EndPointAdapterPackageDescriptionData LoadAdapterDescriptionFromFile(string file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            // The file is opened read-only. Its directory is passed on as the place to load the
            // adapter class from if the first creation attempt fails.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                return LoadAdapterDescriptionFromStream(stream, Path.GetDirectoryName(file));
            }
        }

        private static EndPointAdapterPackageDescriptionData LoadAdapterDescriptionFromStream(Stream stream, string adapterDirectory)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            try
            {
                EndPointAdapterPackageDescriptionData result;
                var document = new XmlDocument();
                using (var xmlReader = XmlUtilities.GetXmlReaderWithoutComments(stream))
                {
                    document.Load(xmlReader);
                    // The root element's assemblyName and className attributes name the provider
                    // class. XmlElement.GetAttribute returns an empty string for a missing
                    // attribute.
                    var classDescription = new ClassDescription(document.DocumentElement.GetAttribute("assemblyName"),
                                                                document.DocumentElement.GetAttribute("className"));
                    if (!classDescription.IsEmpty)
                    {
                        IEndPointAdapterDescriptionProvider endPointAdapter;
                        // Creation is tried first without a directory and retried with the
                        // adapter's own directory if that throws. An exception from the retry
                        // reaches the outer catch, and the method then returns null.
                        try
                        {
                            endPointAdapter = (IEndPointAdapterDescriptionProvider)ObjectCreator.Create(classDescription, null);
                        }
                        catch(Exception)
                        {
                            endPointAdapter = (IEndPointAdapterDescriptionProvider)ObjectCreator.Create(classDescription, adapterDirectory);
                        }
                        result = GetEndPointAdapterPackageDescriptionData(endPointAdapter.GetAdapterDescription());
                    }
                    else
                    {
                        // This empty object goes through the same AdapterGuid checks below as a
                        // mapped description.
                        result = new EndPointAdapterPackageDescriptionData();
                    }
                }
                // A description is accepted only when AdapterGuid is non-empty and parses as a
                // Guid. An empty value returns null without tracing, while an unparseable one is
                // traced first.
                if (string.IsNullOrEmpty(result.AdapterGuid))
                {
                    return null;
                }
                Guid adapterGuid;
                if (!Guid.TryParse(result.AdapterGuid, out adapterGuid))
                {
                    AppTracer.WriteLine("Missing AdapterGuid");
                    return null;
                }
                return result;
            }
            catch (Exception e)
            {
                // Any exception, such as malformed XML or a provider that fails, is traced with
                // its message and turned into null.
                AppTracer.WriteLine("LoadAdapterDescriptionFromFile: " + e.Message);
                return null;
            }
        }

        private static EndPointAdapterPackageDescriptionData GetEndPointAdapterPackageDescriptionData(EndPointAdapterDescription adapterDescription)
        {
            // AssemblyName is the file location of the assembly that defines the adapter type, and
            // ClassName is that type's full name.
            var result = new EndPointAdapterPackageDescriptionData
                {
                    AdapterGuid = adapterDescription.AdapterGuid,
                    Publisher = adapterDescription.Publisher,
                    Name = adapterDescription.DisplayName,
                    ShortName = adapterDescription.InternalName,
                    MultiLanguageDescription = GetMultiLanguageTexts(adapterDescription.Description),
                    AdapterVersion = adapterDescription.AdapterVersion,
                    InterfaceVersion = adapterDescription.InterfaceVersion,
                    AssemblyName = adapterDescription.AdapterType.Assembly.Location,
                    ClassName = adapterDescription.AdapterType.FullName,
                    DocumentationFileUrl = adapterDescription.DocumentationFileUrl,
                    SortId = adapterDescription.SortId,
                };
            // LatestAdapterVersionUrl is set only when the description carries that extended
            // property. Otherwise it keeps its default.
            if (adapterDescription.HasExtendedProperty("LatestAdapterVersionUrl"))
            {
                result.LatestAdapterVersionUrl = adapterDescription.GetExtendedProperty("LatestAdapterVersionUrl");
            }
            return result;
        }

        private static MultiLanguageTextData GetMultiLanguageTexts(IEnumerable<EndPointAdapterLanguageText> languageTexts)
        {
            var result = new List<SpecificMultiLanguageTextData>();
            // A null list of language texts yields a MultiLanguageTextData with an empty Texts
            // array, never a null one.
            if (languageTexts != null)
            {
                foreach (var languageText in languageTexts)
                {
                    result.Add(new SpecificMultiLanguageTextData
                        {
                            LanguageCode = languageText.LanguageCode,
                            Text = languageText.Text
                        });
                }
            }
            return new MultiLanguageTextData { Texts = result.ToArray() };
        }

        /// <summary>
        /// Collects every LanguageText element below the given element, at any depth, and reads its
        /// languageCode and text attributes. Only when there are none does the element's own inner
        /// text become a single entry with language code "en". For example,
        /// &lt;Description&gt;Hello&lt;/Description&gt; yields one text, en/Hello. An element with
        /// neither yields an empty array.
        /// </summary>
        private static MultiLanguageTextData GetMultiLanguageData(XmlElement element)
        {
            var result = new List<SpecificMultiLanguageTextData>();

            var languageTextNodeList = element.GetElementsByTagName("LanguageText");
            foreach (XmlElement node in languageTextNodeList)
            {
                var item = new SpecificMultiLanguageTextData
                    {
                        LanguageCode = node.GetAttribute("languageCode"),
                        Text = node.GetAttribute("text"),
                    };
                result.Add(item);
            }

            if (result.Count == 0 && ! string.IsNullOrEmpty(element.InnerText))
            {
                var item = new SpecificMultiLanguageTextData
                {
                    LanguageCode = "en",
                    Text = element.InnerText,
                };
                result.Add(item);
            }

            return new MultiLanguageTextData { Texts = result.ToArray() };
        }
    }
}
