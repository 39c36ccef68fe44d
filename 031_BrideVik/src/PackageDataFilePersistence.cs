/*
 * Loads and saves an application's configuration objects as XML files in one directory, one file
 * per type named after that type, e.g. MessagesData.xml. Each getter checks the directory, reads
 * the file through PersistenceUtilities, and then replaces null collections with empty arrays, so
 * callers can enumerate without null checks. Most getters return an empty default object when the
 * file is absent. ApplicationInfoData instead falls back on any load error, and EndPointAccessData
 * reads its file without an existence check.
 */
using System;
using System.IO;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik
{
    public static class PackageDataFilePersistence
    {
        /// <summary>
        /// Any exception while loading is traced and replaced by an object whose name marks the
        /// file as missing, so only a null directory throws.
        /// </summary>
        public static ApplicationInfoData GetApplicationInfoDataFromFile(string appConfigDirectory)
        {
            if (appConfigDirectory == null)
            {
                throw new ArgumentNullException(nameof(appConfigDirectory));
            }

            try
            {
                return LoadFromDirectory<ApplicationInfoData>(appConfigDirectory);
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                return new ApplicationInfoData()
                           {
                               ApplicationName = "<Missing ApplicationInfoData.xml>"
                           };
            }
        }

        public static EndPointAccessData GetEndPointAccessDataFromFile(string appConfigDirectory)
        {
            if (appConfigDirectory == null)
            {
                throw new ArgumentNullException(nameof(appConfigDirectory));
            }

            // No existence check is made here, so failures from PersistenceUtilities propagate;
            // only a null result is replaced by an empty object.
            EndPointAccessData result = LoadFromDirectory<EndPointAccessData>(appConfigDirectory);
            if (result == null)
            {
                result = new EndPointAccessData ();
            }

            if (result.Adapters == null)
            {
                // Adapters becomes an empty array when the file had none, so callers can enumerate
                // it directly.
                result.Adapters = new EndPointAdapterData[0];
            }

            return result;
        }

        public static AccessControlData GetAccessControlDataFromFile(string appConfigDirectory)
        {
            if (appConfigDirectory == null)
            {
                throw new ArgumentNullException(nameof(appConfigDirectory));
            }

            AccessControlData result;
            // An absent file means no roles and no protected objects; the normalization below
            // turns both into empty arrays.
            if (IsFileExistent<AccessControlData>(appConfigDirectory))
            {
                result = LoadFromDirectory<AccessControlData>(appConfigDirectory);
            }
            else
            {
                result = new AccessControlData()
                             {
                                 Roles = null,
                                 AccessProtectedObjects = null
                             };
            }

            // An existing file can still lack these collections, so they are normalized as well.
            if (result.AccessProtectedObjects == null)
            {
                result.AccessProtectedObjects = new AccessProtectedObjectData[0];
            }

            // Without roles, protected objects are cleared too, even if the file listed some.
            if (result.Roles == null)
            {
                result.Roles = new RoleData[0];
                result.AccessProtectedObjects = new AccessProtectedObjectData[0];
            }

            return result;
        }

        public static GlobalScriptsData GetGlobalScriptsDataFromFile(string appConfigDirectory)
        {
            if (appConfigDirectory == null)
            {
                throw new ArgumentNullException(nameof(appConfigDirectory));
            }

            GlobalScriptsData result;
            if (IsFileExistent<GlobalScriptsData>(appConfigDirectory))
            {
                result = LoadFromDirectory<GlobalScriptsData>(appConfigDirectory);
            }
            else
            {
                result = new GlobalScriptsData()
                             {
                                 ScriptFunctions = new GlobalScriptFunctionData[0]
                             };
            }

            if (result.ScriptFunctions == null)
            {
                result.ScriptFunctions = new GlobalScriptFunctionData[0];
            }

            return result;
        }

        public static RecipeTypesData GetRecipeTypesDataFromFile(string appConfigDirectory)
        {
            if (appConfigDirectory == null)
            {
                throw new ArgumentNullException(nameof(appConfigDirectory));
            }

            RecipeTypesData result;
            if (IsFileExistent<RecipeTypesData>(appConfigDirectory))
            {
                result = LoadFromDirectory<RecipeTypesData>(appConfigDirectory);
            }
            else
            {
                result = new RecipeTypesData()
                             {
                                 RecipeTypes = new RecipeTypeData[0]
                             };
            }

            if (result.RecipeTypes == null)
            {
                result.RecipeTypes = new RecipeTypeData[0];
            }

            return result;
        }

        public static GlobalActionsData GetGlobalActionsDataFromFile(string appConfigDirectory)
        {
            if (appConfigDirectory == null)
            {
                throw new ArgumentNullException(nameof(appConfigDirectory));
            }

            GlobalActionsData result;
            if (IsFileExistent<GlobalActionsData>(appConfigDirectory))
            {
                result = LoadFromDirectory<GlobalActionsData>(appConfigDirectory);
            }
            else
            {
                // The default object leaves both collections to the normalization below.
                result = new GlobalActionsData();
            }

            if (result.DataPointConnections == null)
            {
                result.DataPointConnections = new DataPointConnectionData[0];
            }

            if (result.Triggers == null)
            {
                result.Triggers = new TriggerData[0];
            }

            return result;
        }

        public static PresentationData GetPresentationDataFromFile(string appConfigDirectory)
        {
            if (appConfigDirectory == null)
            {
                throw new ArgumentNullException(nameof(appConfigDirectory));
            }

            PresentationData result;
            if (IsFileExistent<PresentationData>(appConfigDirectory))
            {
                result = LoadFromDirectory<PresentationData>(appConfigDirectory);
            }
            else
            {
                result = new PresentationData();
            }

            if (result.Views == null)
            {
                result.Views = new ViewDescription[0];
            }

            return result;
        }

        public static MessagesData GetMessagesDataFromFile(string appConfigDirectory)
        {
            if (appConfigDirectory == null)
            {
                throw new ArgumentNullException(nameof(appConfigDirectory));
            }

            MessagesData result;
            if (IsFileExistent<MessagesData>(appConfigDirectory))
            {
                result = LoadFromDirectory<MessagesData>(appConfigDirectory);
            }
            else
            {
                result = new MessagesData();
            }

            if (result.Messages == null)
            {
                result.Messages = new MessageData[0];
            }

            return result;
        }

        /// <summary>
        /// The file name is typeof(T).Name plus ".xml", so the type argument alone selects which
        /// file in the directory is read.
        /// </summary>
        private static T LoadFromDirectory<T>(string directory)
        {
            string filePath = GetXmlFilePath<T>(directory);
            return PersistenceUtilities.LoadFromFile<T>(filePath);
        }

        /// <summary>
        /// Returns false instead of throwing when the path cannot be built, e.g. because of invalid
        /// characters, so such a directory is handled as one without the file.
        /// </summary>
        private static bool IsFileExistent<T>(string directory)
        {
            if (directory == null)
            {
                throw new ArgumentNullException(nameof(directory));
            }

            try
            {
                string path = GetXmlFilePath<T>(directory);
                return File.Exists(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes to the same file name the getters read, so a saved object can be loaded back by
        /// the matching getter. The result from PersistenceUtilities is returned unchanged.
        /// </summary>
        public static string SaveToDirectory<T>(T data, string directory)
        {
            if (directory == null)
            {
                throw new ArgumentNullException(nameof(directory));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            return PersistenceUtilities.SaveToFile(data, GetXmlFilePath<T>(directory));
        }

        /// <summary>
        /// Example: directory C:\cfg with T as RecipeTypesData gives C:\cfg\RecipeTypesData.xml.
        /// </summary>
        public static string GetXmlFilePath<T>(string directory)
        {
            return Path.Combine(directory, typeof(T).Name + ".xml");
        }
    }
}
