/*
 * Provides static XML helpers: an enveloped HMAC signature added when saving and checked when
 * loading, typed readers for child elements and attributes that fall back to defaults, and file
 * saving through a temporary ".saving.tmp" copy. SaveSafely writes the temporary file, deletes the
 * target and renames the copy into place, so a save cut off between those steps leaves only the
 * temporary copy. FileExistsSafely, IsXmlFileExistentSafely and LoadSafely therefore fall back to
 * that copy when the main file is missing. The static IsXmlSigningDisabled flag turns signing and
 * verification off together.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace BrideVik
{
    public static class XmlUtilities
    {

        #region fields


        /// <summary>
        /// Appended after a dot to the target path, e.g. Logs.xml becomes Logs.xml.saving.tmp.
        /// </summary>
        private const string m_SavingFileExtension = "saving.tmp";
        /// <summary>
        /// Shared by LoadSafely, FileExistsSafely and SaveSafely, so within a process a read
        /// through these does not run during the delete-and-rename in SaveSafely.
        /// </summary>
        private static readonly object m_XmlFileLocker = new object();

        /// <summary>
        /// Public mutable flag: true makes SignXml do nothing and VerifyXmlFile accept every
        /// document.
        /// </summary>
        public static bool IsXmlSigningDisabled = false;


        #endregion fields


        #region methods


        public static void SignXml(this XmlDocument xmlDoc)
        {

            // The flag is checked before the null check, so with signing disabled a null document
            // passes silently.
            if (IsXmlSigningDisabled)
            {

                return;
                
            }

            if (xmlDoc == null)
            {
                throw new ArgumentException("xmlDoc");
            }
            
            SignedXml signedXml = new SignedXml(xmlDoc);
            
            Reference reference = new Reference();
            // An empty URI references the whole document, and the enveloped-signature transform
            // leaves the Signature element out of the digest, so appending it afterwards does not
            // invalidate it.
            reference.Uri = "";
 
            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env);
 
            signedXml.AddReference(reference);
 
            // Passing a KeyedHashAlgorithm makes ComputeSignature produce an HMAC signature; the
            // using block disposes the instance afterwards.
            using (var hmac = CreateKeyedHashAlgorithm())
            {

                try
                {
                    signedXml.ComputeSignature(hmac);
                    
                    // ImportNode copies the Signature element into this document before it is
                    // appended as the root's last child.
                    XmlElement ConfirmationSignature = signedXml.GetXml();
                    
                    xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(ConfirmationSignature, true));
                    
                }

                catch (Exception ex)
                {
                    // Signing errors are traced and swallowed, leaving the document unsigned, and
                    // VerifyXmlFile later rejects such a document.
                    AppTracer.WriteLine(ex);
                }
                
            }

        }
         

        public static void ClearSignature(XmlDocument document)
        {

            // Removes every element named Signature anywhere in the document; the enveloped
            // transform leaves out only the signature being computed or checked, so a document
            // that is signed again must lose its old signature first.
            XmlNodeList signatureNodes = document.GetElementsByTagName("Signature");

            if (signatureNodes.Count == 0)
            {
                return;
            }

            // The matches are copied to an array first because the XmlNodeList is live and would
            // change while nodes are removed.
            var signatureElements = signatureNodes.OfType<XmlElement>().ToArray();

            foreach(var signatureElement in signatureElements)
            {
                signatureElement.ParentNode?.RemoveChild(signatureElement);
            }

        }
        

        public static bool VerifyXmlFile(this XmlDocument document)
        {

            if (IsXmlSigningDisabled)
            {
                return true;
            }

            XmlNodeList signatureNodes = document.GetElementsByTagName("Signature");

            // A document with no Signature element fails verification, so unsigned files are
            // rejected unless signing is disabled.
            if(signatureNodes.Count == 0)
            {
                return false;
            }
 
            using (var hmac = CreateKeyedHashAlgorithm())
            {

                SignedXml signedXml = new SignedXml(document);

                try
                {

                    // Only the first Signature element found is checked; any others are ignored.
                    XmlElement firstNode = (XmlElement)signatureNodes[0];
                    signedXml.LoadXml(firstNode);

                    // CheckSignature recomputes the HMAC with the same key over the document minus
                    // the signature, so any change to the signed content after signing gives
                    // false.
                    bool result = signedXml.CheckSignature(hmac);
                    return result;

                }

                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                    // Malformed signature markup throws in LoadXml or CheckSignature and counts as
                    // a failed check.
                    return false;
                }

            }

        }


        private static KeyedHashAlgorithm CreateKeyedHashAlgorithm()
        {
            // Call to ensure one time static constructor call
            var dummy = typeof(XmlDsigExcC14NTransform).Name;

            // A new instance is created on each call and disposed by the caller's using block;
            // signing and verifying must use the same key bytes for a file to verify.
            HMACSHA1 hmac = new HMACSHA1();

            const string hmacKey = "PLACEHOLDER_HMAC_KEY";
            byte[] bytes = Encoding.ASCII.GetBytes(hmacKey);
            hmac.Key = bytes;
            return hmac;
        }


        /// <summary>
        /// Returns the inner text of the first match or null, the same as GetFirstElementValue with
        /// no default.
        /// </summary>
        public static string GetElementValue(XmlElement element, string tagName)
        {
            var childElement = GetFirstElement(element, tagName);

            if(childElement != null)
            {
                return childElement.InnerText;
            }

            return null;

        }


        public static XmlElement GetFirstElement(XmlElement element, string tagName)
        {

            // A null element or an empty tag name yields null instead of an exception.
            if(element != null && !string.IsNullOrEmpty(tagName))
            {

                // SelectNodes reads tagName as an XPath expression relative to element, so a plain
                // name matches direct children only, a path such as a/b also works, and a
                // malformed expression throws.
                var children = element.SelectNodes(tagName);

                if (children != null && children.Count > 0)
                {
                    return (XmlElement)children.Item(0);
                }

            }

            return null;

        }


        public static string GetFirstElementValue(XmlElement element, string tagName)
        {
            return GetFirstElementValue(element, tagName, null);
        }


        public static string GetFirstElementValue(XmlElement element, string tagName, string defaultValue)
        {

            var childElement = GetFirstElement(element, tagName);

            if (childElement != null)
            {
                return childElement.InnerText;
            }

            return defaultValue;

        }


        public static int GetFirstElementValueAsInt32(XmlElement element, string tagName, int defaultValue)
        {

            string str = GetFirstElementValue(element, tagName);

            if (!string.IsNullOrEmpty(str))
            {
                // Convert.ToInt32 throws on text that is not an invariant-culture Int32 or is out
                // of range; only a missing or empty value falls back to the default.
                return Convert.ToInt32(str, CultureInfo.InvariantCulture);
            }

            return defaultValue;

        }


        public static double GetFirstElementValueAsDouble(XmlElement element, string tagName, double defaultValue)
        {

            string str = GetFirstElementValue(element, tagName);

            if (!string.IsNullOrEmpty(str))
            {
                // Same rule as the Int32 reader: malformed text throws instead of returning the
                // default.
                return Convert.ToDouble(str, CultureInfo.InvariantCulture);
            }

            return defaultValue;

        }


        public static bool GetFirstElementValueAsBoolean(XmlElement element, string tagName, bool defaultValue)
        {

            string str = GetFirstElementValue(element, tagName);

            if (!string.IsNullOrEmpty(str))
            {
                // Accepts only true or false in any letter case, with surrounding whitespace; text
                // such as 1 or yes throws FormatException.
                return Convert.ToBoolean(str, CultureInfo.InvariantCulture);
            }

            return defaultValue;

        }


        public static bool GetAttributeAsBoolean(XmlElement element, string attributeName, bool defaultValue)
        {

            // GetAttribute returns an empty string for a missing attribute, so a missing and an
            // empty attribute both yield the default.
            string str = element.GetAttribute(attributeName);

            if (!string.IsNullOrEmpty(str))
            {
                return Convert.ToBoolean(str, CultureInfo.InvariantCulture);
            }

            return defaultValue;

        }


        public static T GetAttributeAsEnum<T>(XmlElement element, string attributeName, T defaultValue) where T : struct
        {

            string str = element.GetAttribute(attributeName);

            if (!string.IsNullOrEmpty(str))
            {

                T result = defaultValue;
                // Enum.TryParse is case-sensitive here and also accepts numeric text and
                // comma-separated flag names; on failure it sets result to the zero value, so the
                // default is put back.
                if (!Enum.TryParse(str, out result))
                {
                    result = defaultValue;
                }

                return result;

            }

            return defaultValue;

        }


        public static int GetAttributeAsInt32(XmlElement element, string attributeName, int defaultValue)
        {

            string str = element.GetAttribute(attributeName);

            if (!string.IsNullOrEmpty(str))
            {
                // Malformed or out-of-range text throws rather than falling back to the default.
                return Convert.ToInt32(str, CultureInfo.InvariantCulture);
            }

            return defaultValue;

        }


        public static long GetAttributeAsInt64(XmlElement element, string attributeName, long defaultValue)
        {

            string str = element.GetAttribute(attributeName);

            if (!string.IsNullOrEmpty(str))
            {
                return Convert.ToInt64(str, CultureInfo.InvariantCulture);
            }

            return defaultValue;

        }


        public static XmlElement FindSingleElement(XmlDocument document, string name)
        {

            var elements = document.GetElementsByTagName(name);

            // Exactly one element with this name anywhere in the document is required; none and
            // several both yield null, so callers cannot tell a missing element from a repeated
            // one.
            if(elements.Count == 1)
            {
                return elements.Cast<XmlElement>().First();
            }
            else if(elements.Count == 0)
            {
                return null;
            }
            else
            {
                return null;
            }
        }


        public static float GetAttributeAsFloat(XmlElement displayInfoElement, string attributeName, float defaultValue)
        {

            var str = displayInfoElement.GetAttribute(attributeName);

            var value = defaultValue;

            if (!string.IsNullOrEmpty(str))
            {
                // With the invariant culture a dot is the decimal separator, e.g. "1.5" gives 1.5,
                // while "1,5" is read with a group separator and gives 15.
                value = float.Parse(str, CultureInfo.InvariantCulture);
            }

            return value;

        }


        public static double GetAttributeAsDouble(XmlElement displayInfoElement, string attributeName, double defaultValue)
        {

            var str = displayInfoElement.GetAttribute(attributeName);

            var value = defaultValue;

            if ((!string.IsNullOrEmpty(str)))
            {
                value = double.Parse(str, CultureInfo.InvariantCulture);
            }

            return value;

        }


        public static string GetAttributeAsString(XmlElement displayInfoElement, string attributeName, string defaultValue)
        {

            var str = displayInfoElement.GetAttribute(attributeName);

            var value = defaultValue;

            // An empty attribute counts as missing, so the default is returned.
            if(!string.IsNullOrEmpty(str))
            {
                value = str;
            }

            return value;

        }


        public static ClassDescription GetClassDescriptionFromElement(XmlElement element)
        {
            // Uses the attribute names assemblyName and className and always returns a description
            // for a non-null element, even when both are empty.
            return GetClassDescriptionFromElement(element, "assemblyName", "className", false);
        }


        public static ClassDescription GetClassDescriptionFromElement(XmlElement element, 
            string assemblyNameAttribute, 
            string classNameAttribute,
            bool returnNullIfEmpty)
        {

            if(element == null)
            {
                return null;
            }

            var assemblyName = element.GetAttribute(assemblyNameAttribute);
            var className = element.GetAttribute(classNameAttribute);

            ClassDescription description = new ClassDescription(assemblyName, className);

            // Missing attributes reach ClassDescription as empty strings from GetAttribute, not
            // null; only with returnNullIfEmpty does an empty description become null.
            if(returnNullIfEmpty && description.IsEmpty)
            {
                return null;
            }

            return description;

        }
        

        public static XmlElement CreateChildElement(this XmlElement parent, string name)
        {
            // Creating the child in the parent's owner document lets AppendChild accept it; it
            // becomes the last child.
            var element = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(element);

            return element;
        }


        public static XmlReader GetXmlReaderWithoutComments(string xmlFile)
        {

            XmlReaderSettings settings = new XmlReaderSettings();
            // Whitespace-only nodes and comments are skipped while reading, so a loaded document
            // holds neither; LogFilePersistence.Load casts every child of the root to XmlElement
            // and relies on this.
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;

            return XmlReader.Create(xmlFile, settings);

        }


        public static XmlReader GetXmlReaderWithoutComments(Stream stream)
        {

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;

            // With default settings CloseInput is false, so disposing the reader leaves the
            // caller's stream open.
            return XmlReader.Create(stream, settings);

        }


        public static bool IsXmlFileExistentSafely(string filePath)
        {

            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            try
            {

                // The main file counts as existing without being parsed; the temporary copy counts
                // only if it loads as well-formed XML, since a save cut off while writing can
                // leave it incomplete.
                if(File.Exists(filePath) is true)
                {
                    return true;
                }

                var tempFilePath = GetTempXmlFilePath(filePath);

                if(File.Exists(tempFilePath))
                {
                    var document = new XmlDocument();
                    // No resolver is set, so external entities or DTDs are not fetched while
                    // checking the copy.
                    document.XmlResolver = null;
                    document.Load(tempFilePath);
                    return true;
                }
            }
            catch(Exception ex)
            {
                // Parse or file errors are traced and yield false.
                AppTracer.WriteLine(ex.Message);
            }

            return false;

        }


        public static bool LoadSafely(this XmlDocument document, string filePath, IFeedbackContext errorContext = null)
        {

            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            try
            {
               
                lock (m_XmlFileLocker)
                {
                    // Falls back to the temporary file when the target is missing, the state
                    // SaveSafely leaves after deleting the target and before the rename; if
                    // neither exists the reader throws and false is returned.
                    string tempFilePath = filePath;

                    if (File.Exists(filePath) is false)
                    {
                        tempFilePath = GetTempXmlFilePath(filePath);
                    }

                    // Disposing the reader closes the file it opened.
                    using (XmlReader xmlReader = XmlUtilities.GetXmlReaderWithoutComments(tempFilePath))
                    {
                        document.Load(xmlReader);
                        return true;
                    }
                }
            }

            catch (Exception ex)
            {

                // errorContext is optional; without it the failure is only traced.
                if (errorContext != null)
                {
                    errorContext.ShowCriticalErrorMessage("Load", "Error while loading " + filePath + ": " + ex.Message);
                }

                AppTracer.WriteLine(ex.Message);
                return false;
            }

        }


        public static bool FileExistsSafely(this string filePath)
        {

            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            lock (m_XmlFileLocker)
            {

                try
                {

                    if (File.Exists(filePath) is true)
                    {
                        return true;
                    }

                    string tempFilePath = GetTempXmlFilePath(filePath);

                    // The temporary copy alone counts as existing, matching the fallback in
                    // LoadSafely; unlike IsXmlFileExistentSafely its content is not parsed.
                    return File.Exists(tempFilePath);

                }
                
                catch (Exception)
                {
                    // Any exception counts as not existing.
                    return false;
                }

            }
        }


        public static void SaveSafely(this XmlDocument document, string filePath, IFeedbackContext errorContext = null, bool raiseException = false)
        {

            lock (m_XmlFileLocker)
            {

                // This call sits outside the try, so a null path throws even when raiseException
                // is false.
                var tempFilePath = GetTempXmlFilePath(filePath);

                try
                {
                        
                    // FileMode.Create overwrites a copy left by an earlier failed save;
                    // write-through and Flush(true) push the bytes to disk so the copy is complete
                    // before the target is deleted.
                    using (FileStream fs = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
                    {

                        XmlTextWriter xmlTextWriter = new XmlTextWriter(fs, Encoding.UTF8);

                        try
                        {

                            xmlTextWriter.Formatting = Formatting.Indented;
                            document.Save(xmlTextWriter);
                            xmlTextWriter.Flush();
                            fs.Flush(true);

                        }

                        finally
                        {

                            // Closing the XmlTextWriter also closes the FileStream, so the using
                            // block's dispose has nothing left to release.
                            xmlTextWriter.Close();

                        }

                    }

                        // File.Move does not overwrite an existing target, so the old file is
                        // deleted first; between these two steps only the temporary copy holds the
                        // data.
                        if(File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    File.Move(tempFilePath, filePath);

                }
                catch(Exception ex)
                {
                    
                    if(errorContext != null)
                    { 
                        errorContext.ShowCriticalErrorMessage("Save", "Error while saving " + filePath + ": " + ex.Message);
                    }

                    AppTracer.WriteLine(ex.Message);

                    // By default the error is only traced; raiseException rethrows the original
                    // exception, and a failure before the rename leaves the temporary copy in
                    // place for the load helpers.
                    if(raiseException)
                    {
                        throw;
                    }

                }

            }

        }


        static string GetTempXmlFilePath(string filePath)
        {

            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            // Null is rejected here, so every caller that derives the temporary path fails with
            // ArgumentNullException on a null path.
            return filePath + "." + m_SavingFileExtension;

        }


        #endregion methods


    }
}
