using System;
using System.Collections.Generic;
using PluginManager;
using SPACommon;

namespace SPAInternal
{
    /// <summary>
    /// Finds plug-in implementations in the SPAInternal assembly and in the Plugins folder beside
    /// the program.
    /// </summary>
    public class SPAPluginLoader
    {
        public static readonly SPAPluginLoader Instance = new SPAPluginLoader();

        /// <summary>
        /// A new instance of every implementation of the plug-in interface.
        /// </summary>
        public List<T> GetPluginList<T>(Type pluginType)
        {
            List<T> plugins = new List<T>();
            foreach (Type type in new PluginLoader().GetPluginTypes(pluginType))
            {
                try
                {
                    plugins.Add((T)CreateInstance(type));
                }
                catch (Exception ex)
                {
                    PluginLoader.Log.WriteLogLine(LogType.Error, "Cannot create " + type.FullName + ": " + ex.ToFormattedExceptionString());
                }
            }
            return plugins;
        }

        public object CreateInstance(Type type)
        {
            return Activator.CreateInstance(type);
        }
    }

    /// <summary>
    /// The kinds of report the report set page lays out itself.
    /// </summary>
    public enum InternalReportType
    {
        Design,
        NoSettings,
        Matrix
    }

    /// <summary>
    /// The ids of the built-in reports.
    /// </summary>
    public static class ReportTypeIds
    {
        public const string ScorecardId = "3B0F6A52-0D0C-4C43-9C1F-6A0B9E8E2A11";

        public const string CriteriaListId = "8C5C1D8E-5B77-4E0B-A2B1-0E3C7B9D4F22";

        public const string MatrixId = "D27A6E4B-9F3C-4A1D-8E5B-2C6F0A7B3D33";

        public const string OverallScoreId = "F4E2B8C1-3A6D-4F9E-B7C2-5D8A1E0F6C44";

        public static readonly Dictionary<string, InternalReportType> ReportType = new Dictionary<string, InternalReportType>
        {
            { ScorecardId, InternalReportType.Design },
            { CriteriaListId, InternalReportType.NoSettings },
            { MatrixId, InternalReportType.Matrix }
        };
    }
}
