using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SPAInternal;

namespace PluginManager
{
    /// <summary>
    /// Finds the plug-in implementations in the SPAInternal assembly and the Plugins folder.
    /// </summary>
    public class PluginLoader
    {
        internal static readonly Logger Log = new Logger("pluginloader.log");

        /// <summary>
        /// The public, non-abstract classes with a public parameterless constructor, scanned once:
        /// SPAInternal's first, then each Plugins assembly's in file name order; by full name within
        /// an assembly.
        /// </summary>
        private static readonly Lazy<List<Type>> pluginTypes = new Lazy<List<Type>>(ScanTypes);

        public PluginLoader()
        {
        }

        /// <summary>
        /// The plug-in classes that implement the interface, in a stable order.
        /// </summary>
        public List<Type> GetPluginTypes(Type pluginType)
        {
            return pluginTypes.Value.Where(t => pluginType.IsAssignableFrom(t)).ToList();
        }

        private static List<Type> ScanTypes()
        {
            List<Assembly> assemblies = new List<Assembly> { typeof(PluginLoader).Assembly };
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.dll").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    try
                    {
                        assemblies.Add(Assembly.LoadFrom(file));
                        Log.WriteLogLine(LogType.Info, "Loaded " + file);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogLine(LogType.Error, "Cannot load " + file + ": " + ex.Message);
                    }
                }
            }
            List<Type> types = new List<Type>();
            foreach (Assembly assembly in assemblies)
            {
                Type[] found;
                try
                {
                    found = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // The types that load are kept: on a system without WPF those that need it fail.
                    Log.WriteLogLine(LogType.Error, "Cannot read every type of " + assembly.FullName + ": " + ex.LoaderExceptions.FirstOrDefault()?.Message);
                    found = ex.Types.Where(t => t != null).ToArray();
                }
                types.AddRange(found.Where(t => t.IsVisible && t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null)
                    .OrderBy(t => t.FullName, StringComparer.Ordinal));
            }
            return types;
        }
    }
}
