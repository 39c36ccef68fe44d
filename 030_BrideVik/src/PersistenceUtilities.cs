using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace BrideVik
{
    /// <summary>
    /// Reads and writes data contract objects as XML files.
    /// </summary>
    public static class PersistenceUtilities
    {
        public static T LoadFromFile<T>(string filePath)
        {
            using (var reader = XmlReader.Create(filePath))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
            }
        }

        /// <summary>
        /// Creates the directory when missing and returns <paramref name="filePath"/>.
        /// </summary>
        public static string SaveToFile<T>(T data, string filePath)
        {
            SharedUtilities.EnsureDirectoryOfFileCreated(filePath);
            using (var writer = XmlWriter.Create(filePath, new XmlWriterSettings { Indent = true }))
            {
                new DataContractSerializer(typeof(T)).WriteObject(writer, data);
            }
            return filePath;
        }
    }
}
