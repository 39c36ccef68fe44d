using System;
using System.IO;
using System.Reflection;

namespace BrideVik.AssemblyResolver
{
    /// <summary>
    /// Lets the app domain find assemblies of the application directory that the default probing
    /// misses (e.g. when loaded from another base directory or by an adapter loaded with LoadFrom).
    /// </summary>
    public static class AssemblyResolver
    {
        private static string m_Directory;

        public static void Initialize(string directory)
        {
            if (directory == null)
                throw new ArgumentNullException(nameof(directory));

            lock (typeof(AssemblyResolver))
            {
                if (m_Directory == null)
                    AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
                m_Directory = directory;
            }
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (loaded.GetName().Name == name)
                    return loaded;
            }
            foreach (string extension in new[] { ".dll", ".exe" })
            {
                string path = Path.Combine(m_Directory, name + extension);
                if (File.Exists(path))
                    return Assembly.LoadFrom(path);
            }
            return null;
        }
    }
}
