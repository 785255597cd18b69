using System;

namespace PluginManager
{
    /// <summary>
    /// Finds the plug-in implementations in the SPAInternal assembly and the Plugins folder.
    /// </summary>
    public class PluginLoader
    {
        public PluginLoader()
        {
        }
    }
}
