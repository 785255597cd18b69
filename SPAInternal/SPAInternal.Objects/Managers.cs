using System;
using System.Collections.Generic;
using System.Linq;
using SPACommon;
using SPACommon.Objects;

namespace SPAInternal.Objects
{
    /// <summary>
    /// Reads and checks the criteria library file.
    /// </summary>
    public class CriteriaFileManager
    {
        public void Open(ref List<Criteria> criteriaList, string fileName, bool readOnly)
        {
            throw new NotImplementedException("#3");
        }

        public void Save(List<Criteria> criteriaList, string fileName)
        {
            throw new NotImplementedException("#3");
        }

        /// <summary>
        /// One message per fault found; empty when the criteria can be scored.
        /// </summary>
        public static List<string> ValidateCriteria(List<Criteria> criteriaList)
        {
            throw new NotImplementedException("#3");
        }
    }

    /// <summary>
    /// The user's project sets and report sets, kept in itemset.xml.
    /// </summary>
    public class SetItemManager
    {
        public List<SetBase> LoadSets()
        {
            throw new NotImplementedException("#3");
        }

        public void SaveSets(List<SetBase> sets)
        {
            throw new NotImplementedException("#3");
        }
    }

    /// <summary>
    /// Saved settings of the task providers that need them (providersettings.xml).
    /// </summary>
    public class TaskProviderSettingsManager
    {
        public TaskProviderSettingsManager()
        {
            ProviderSettings = new Dictionary<string, Dictionary<string, string>>();
        }

        public Dictionary<string, Dictionary<string, string>> ProviderSettings { get; private set; }

        public void LoadProviderSettings()
        {
            throw new NotImplementedException("#3");
        }
    }

    public class TaskProviderPluginManager
    {
        public static readonly TaskProviderPluginManager Instance = new TaskProviderPluginManager();

        /// <summary>
        /// The provider with the id (case ignored), a new instance when asked; null when none.
        /// </summary>
        public ITaskProvider GetTaskProviderById(string id, bool newInstance = false)
        {
            ITaskProvider provider = GetTaskProviderList().FirstOrDefault(p => String.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
            return provider == null || !newInstance ? provider : (ITaskProvider)SPAPluginLoader.Instance.CreateInstance(provider.GetType());
        }

        public IEnumerable<ITaskProvider> GetTaskProviderList()
        {
            return SPAPluginLoader.Instance.GetPluginList<ITaskProvider>(typeof(ITaskProvider));
        }
    }

    public class ReportPluginManager
    {
        public static readonly ReportPluginManager Instance = new ReportPluginManager();

        public ISPAReport GetReport(string id)
        {
            return GetReportList().FirstOrDefault(p => p.Id == id);
        }

        /// <summary>
        /// A new instance of the report, for one run.
        /// </summary>
        public ISPAReport GetReportInstance(string id)
        {
            ISPAReport report = GetReport(id);
            return report == null ? null : (ISPAReport)SPAPluginLoader.Instance.CreateInstance(report.GetType());
        }

        public IEnumerable<ISPAReport> GetReportList()
        {
            return SPAPluginLoader.Instance.GetPluginList<ISPAReport>(typeof(ISPAReport));
        }
    }

    public class OutputRendererPluginManager
    {
        public static readonly OutputRendererPluginManager Instance = new OutputRendererPluginManager();

        public List<IOutputRenderer> GetOutputRendererList()
        {
            return SPAPluginLoader.Instance.GetPluginList<IOutputRenderer>(typeof(IOutputRenderer));
        }
    }
}
