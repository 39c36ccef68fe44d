using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace BrideVik.EndPointAdapter
{
    /// <summary>
    /// Provides the methods to load all available end point adapters.
    /// </summary>
    public sealed class EndPointAdapterLoader
    {

        /// <summary>
        /// Contains per directory the concrete load info of an endp oint adapter.
        /// </summary>
        private readonly Dictionary<string, EndpointAdapterLoadInfo> m_AdapterLoadInfos;


        /// <summary>
        /// Initializes a new instance of the <see cref="EndPointAdapterLoader"/> class.
        /// </summary>
        public EndPointAdapterLoader()
        {
            m_AdapterLoadInfos = new Dictionary<string, EndpointAdapterLoadInfo>();
        }


        /// <summary>
        /// Gets the end point adapter.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="className">Name of the class.</param>
        /// <returns>The end point adapter type if found; otherwise, <c>null</c>.</returns>
        public Type GetAdapterType(string directory, string assemblyName, string className)
        {
            if(directory == null)
            {
                throw new ArgumentNullException("directory");
            }

            if(assemblyName == null)
            {
                throw new ArgumentNullException("assemblyName");
            }

            if(className == null)
            {
                throw new ArgumentNullException("className");
            }

            EndpointAdapterLoadInfo loadInfo;
            // The lookup and the Add are under one lock, so two threads cannot both create and add
            // load info for the same directory.
            lock(m_AdapterLoadInfos)
            {
                // The cache key is the directory only; a later call with the same directory and a
                // different assemblyName reuses the first assembly.
                if(!m_AdapterLoadInfos.TryGetValue(directory, out loadInfo))
                {
                    // A null load info is cached too, so a failed load is not retried for that
                    // directory until ClearAdapter removes it.
                    loadInfo = CreateLoadInfo(directory, assemblyName);
                    lock(m_AdapterLoadInfos)
                    {
                        m_AdapterLoadInfos.Add(directory, loadInfo);
                    }
                }
            }

            if(loadInfo == null)
            {
                // Assembly could not be loaded.
                return null;
            }

            try
            {
                // Assembly may be null if loading the file fails; the resulting exception is
                // traced and null is returned.
                return loadInfo.Assembly.GetType(className);
            }
            catch(Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
            return null;
        }

        /// <summary>
        /// Creates an instance of the given adapter.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="className">Name of the class.</param>
        /// <returns>The instance.</returns>
        public object CreateAdapter(string directory, string assemblyName, string className)
        {
            if (directory == null)
            {
                throw new ArgumentNullException("directory");
            }

            if (assemblyName == null)
            {
                throw new ArgumentNullException("assemblyName");
            }

            if (className == null)
            {
                throw new ArgumentNullException("className");
            }

            var adapterType = GetAdapterType(directory, assemblyName, className);
            if(adapterType == null)
            {
                return null;
            }

            return CreateAdapter(adapterType);
        }
        /// <summary>
        /// Creates an instance of the given adapter.
        /// </summary>
        /// <param name="adapterType">Type of the adapter.</param>
        /// <returns>The instance.</returns>
        public object CreateAdapter(Type adapterType)
        {
            if(adapterType == null)
            {
                throw new ArgumentNullException("adapterType");
            }

            object adapter = null;
            try
            {
                // Needs a public parameterless constructor; any failure is traced and null is
                // returned instead of throwing.
                adapter = Activator.CreateInstance(adapterType);
            }
            catch(Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            return adapter;
        }

        /// <summary>
        /// Clears the adapter.
        /// </summary>
        /// <param name="directory">The directory.</param>
        public void ClearAdapter(string directory)
        {
            if (directory == null)
            {
                throw new ArgumentNullException("directory");
            }

            lock(m_AdapterLoadInfos)
            {
                // Removing the entry makes the next GetAdapterType call create new load info for
                // that directory.
                if(m_AdapterLoadInfos.ContainsKey(directory))
                {
                    m_AdapterLoadInfos.Remove(directory);
                }
            }
        }

        
        /// <summary>
        /// Creates the load information of an end point adapter.
        /// </summary>
        /// <param name="directory">The end point adapter directory.</param>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <returns>The load information, or <c>null</c> if it could not be created.</returns>
        private EndpointAdapterLoadInfo CreateLoadInfo(string directory, string assemblyName)
        {
            try
            {
                var installationDirectoryAssemblyPath = Path.Combine(directory, assemblyName);
                // Reads only the assembly's identity from the file without loading it, so a
                // missing or invalid file fails here and yields null.
                var assemblyName2 = AssemblyName.GetAssemblyName(installationDirectoryAssemblyPath);
                var assmblySourceData = assemblyName2.GetPublicKeyToken();

                // A token with no entries means the assembly is not strong named.
                if (SharedUtilities.AnyAllowNull(assmblySourceData) == false)
                {
                    return new EndpointAdapterLoadInfo(directory, installationDirectoryAssemblyPath, EndPointAdapterAssemblyType.Default);
                }
                else
                {
                    return new EndpointAdapterLoadInfo(directory, installationDirectoryAssemblyPath, EndPointAdapterAssemblyType.StrongNamedAssembly);
                }
            }
            catch(Exception ex)
            {
                AppTracer.WriteLine(ex);
                return null;
            }
        }
    }
}
