/*
 * Creates objects from an assembly file name and a class name. ClassDescription holds the pair and
 * can check whether the type resolves. ObjectCreator loads the assembly from a directory, which
 * defaults to the folder of the executing assembly. Loaded assemblies are cached by file name in a
 * static dictionary, and the type is instantiated through its parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace BrideVik
{
    [DebuggerDisplay("{this.ToString()}")]
    public class ClassDescription
    {
        public string ClassName { get; private set; }
        public string AssemblyName { get; private set; }

        /// <summary>
        /// Empty when either name is null or empty; the constructor rejects only null, so empty
        /// strings can reach this check.
        /// </summary>
        public bool IsEmpty => (string.IsNullOrEmpty (ClassName) || string.IsNullOrEmpty (AssemblyName)); 

        /// <summary>
        /// If true there shouldn't be any exception thrown when calling <see cref="ObjectCreator.Create(ClassDescription, string)"/>
        /// </summary>
        public bool IsValid => (!IsEmpty && HasType());

        /// <summary>
        /// Resolving the type loads and caches the assembly as a side effect. Only a missing file
        /// becomes false; other load errors propagate.
        /// </summary>
        private bool HasType()
        {
            try
            {
                return ObjectCreator.GetType(this) != null;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        public ClassDescription(string assembly, string className)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            if (className == null)
            {
                throw new ArgumentNullException(nameof(className));
            }

            ClassName = className;
            AssemblyName = assembly;
        }

        public override string ToString()
        {
            return AssemblyName + ": " + ClassName;
        }
    }

    public static class ObjectCreator
    {
        /// <summary>
        /// Created on first use and keyed by assembly name only. Once an assembly is loaded, later
        /// calls get it whatever directory they pass.
        /// </summary>
        private static Dictionary<string, Assembly> m_LoadedAssemblies;

        public static object Create(ClassDescription classDescription, string executablesDirectory = null)
        {
            if (classDescription == null)
            {
                throw new ArgumentNullException(nameof(classDescription));
            }

            if (m_LoadedAssemblies == null)
            {
                m_LoadedAssemblies = new Dictionary<string, Assembly>();
            }

            // GetType returns null when the class is not found, and Activator.CreateInstance then
            // throws ArgumentNullException.
            return Create(GetType(classDescription, executablesDirectory));
        }

        public static object Create(Type type)
        {
            return Activator.CreateInstance(type);
        }

        public static Type GetType(ClassDescription classDescription, string executablesDirectory = null)
        {
            Type result = null;
            if (classDescription != null)
            {
                if (m_LoadedAssemblies == null)
                {
                    m_LoadedAssemblies = new Dictionary<string, Assembly>();
                }

                Assembly assembly;
                if (!m_LoadedAssemblies.TryGetValue(classDescription.AssemblyName, out assembly))
                {
                    if (string.IsNullOrEmpty(executablesDirectory))
                    {
                        executablesDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    }

                    // AssemblyName is taken relative to the directory, e.g. Plugin.dll in the
                    // executable's folder; if it is an absolute path, Path.Combine uses it as it
                    // stands.
                    assembly = Assembly.LoadFrom(Path.Combine(executablesDirectory, classDescription.AssemblyName));
                    m_LoadedAssemblies.Add(classDescription.AssemblyName, assembly);
                }

                if (assembly == null)
                {
                    return null;
                }

                // Needs the namespace-qualified class name and returns null instead of throwing
                // when nothing matches.
                result = assembly.GetType(classDescription.ClassName);
            }

            return result;
        }
    }

}
