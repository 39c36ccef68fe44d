using System;
using System.Reflection;

namespace BrideVik.EndPointAdapter
{
    /// <summary>
    /// Provides information about a loaded <see cref="IEndPointAccessAdapter"/>.
    /// </summary>
    internal class EndpointAdapterLoadInfo
    {

        /// <summary>
        /// The assembly file path.
        /// </summary>
        private readonly string m_AssemblyFile;
        /// <summary>
        /// The loaded assembly.
        /// </summary>
        private WeakReference m_AssemblyReference;


        /// <summary>
        /// Gets the type of the _endpoint_adapter assembly.
        /// </summary>
        /// <value>
        /// The type of the _endpoint_adapter_assembly.
        /// </value>
        public EndPointAdapterAssemblyType EndPointAdapterAssemblyType { get; private set; }

        /// <summary>
        /// Gets the directory.
        /// </summary>
        /// <value>
        /// The directory.
        /// </value>
        public string Directory { get; private set; }
        /// <summary>
        /// Gets the assembly.
        /// </summary>
        public Assembly Assembly
        {
            get
            {
                // Locks on the instance so two callers cannot load the same file at once;
                // GetAssembly takes the same lock again, which is allowed because Monitor locks
                // are re-entrant.
                lock (this)
                {
                    return GetAssembly();
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EndpointAdapterLoadInfo"/> class.
        /// </summary>
        /// <param name="directory">The directory path of the plugin the assembly.</param>
        /// <param name="assemblyFile">The assembly path.</param>
        /// <param name="endPointAdapterAssemblyType">Type of the _endpoint_adapter assembly.</param>
        public EndpointAdapterLoadInfo(string directory, string assemblyFile, EndPointAdapterAssemblyType endPointAdapterAssemblyType)
        {
            if (directory == null)
            {
                throw new ArgumentNullException("directory");
            }

            if (assemblyFile == null)
            {
                throw new ArgumentNullException("assemblyFile");
            }

            Directory = directory;
            // The file is not loaded here; it is loaded on first access to Assembly.
            m_AssemblyFile = assemblyFile;
            EndPointAdapterAssemblyType = endPointAdapterAssemblyType;
        }


        /// <summary>
        /// Gets the assembly.
        /// </summary>
        /// <returns>The assembly.</returns>
        private Assembly GetAssembly()
        {
            lock (this)
            {
                Assembly assembly = null;
                
                if (m_AssemblyReference != null)
                {
                    // The weak reference lets the cached Assembly object be collected, in which
                    // case Target is null and the file is loaded again.
                    assembly = (Assembly)m_AssemblyReference.Target;
                }

                if(assembly == null)
                {
                    // Not in cache. Load now.
                    try
                    {
                        // LoadFrom uses the load-from context, so the plug-in's dependencies are
                        // resolved from its own folder.
                        assembly = Assembly.LoadFrom(m_AssemblyFile);
                    }
                    catch (Exception ex)
                    {
                        // A load failure is traced only and leaves nothing cached, so the next
                        // access tries to load the file again.
                        AppTracer.WriteLine(ex);
                    }

                    if (assembly != null)
                    {
                        m_AssemblyReference = new WeakReference(assembly);
                    }
                }

                return assembly;
            }

        }

    }
}
