/*
 * Loads, repairs and checks the criteria library, persists sets and provider settings through
 * XmlStore, and looks up plug-ins. Open gives every criterion a unique FilterId and fills missing
 * fields, and ValidateCriteria then checks ids, scoring sources, weights and prerequisites before
 * finding prerequisite cycles through FindCycles. The plug-in managers are shared singletons with
 * no state, so each call asks SPAPluginLoader again, and they create new instances when a caller
 * needs one of its own.
 */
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
        /// <summary>
        /// Reads the library file into criteriaList; a missing or empty file gives an empty list.
        /// A missing or repeated FilterId gets a new Guid; a missing Name, PrerequisiteCriteria or
        /// JustificationField gets its default. Unless readOnly, a file whose ids were renewed is
        /// saved back, so the new ids last.
        /// </summary>
        public void Open(ref List<Criteria> criteriaList, string fileName, bool readOnly)
        {
            List<Criteria> loaded = XmlStore.Load<List<Criteria>>(fileName);
            // Holds the FilterIds seen so far. The first criterion with an id keeps it, and each
            // later duplicate gets a new one; for ids A, A, "" the first A stays, and the second A
            // and the "" are both renewed.
            HashSet<string> ids = new HashSet<string>();
            bool renewed = false;
            foreach (Criteria criteria in loaded)
            {
                if (String.IsNullOrEmpty(criteria.FilterId) || !ids.Add(criteria.FilterId))
                {
                    criteria.FilterId = Guid.NewGuid().ToString();
                    // The new id is registered so that later entries treat it as taken.
                    ids.Add(criteria.FilterId);
                    renewed = true;
                }
                criteria.Name = criteria.Name ?? "";
                criteria.PrerequisiteCriteria = criteria.PrerequisiteCriteria ?? new List<PrerequisiteCriteriaItem>();
                criteria.JustificationField = criteria.JustificationField ?? "Text1";
            }
            // Defaults filled in above are written back only when some id was also renewed.
            if (renewed && !readOnly)
            {
                Save(loaded, fileName);
            }
            // criteriaList changes only at the end, so if loading throws, the caller's list stays
            // as it was.
            criteriaList = loaded;
        }

        public void Save(List<Criteria> criteriaList, string fileName)
        {
            XmlStore.Save(fileName, criteriaList);
        }

        /// <summary>
        /// One message per fault found; empty when the criteria can be scored.
        /// </summary>
        public static List<string> ValidateCriteria(List<Criteria> criteriaList)
        {
            List<string> errors = new List<string>();
            Dictionary<string, Criteria> byId = new Dictionary<string, Criteria>();
            // Built on first need only, so the plug-in list and the filter file are read at most
            // once per call, and not at all if no criterion needs them.
            HashSet<string> pluginIds = null;
            HashSet<Guid> filterIds = null;
            foreach (Criteria criteria in criteriaList)
            {
                string name = "Criterion '" + criteria.Name + "'";
                // byId keeps the first criterion for each id. Criteria without an id, or with a
                // repeated id, stay out of it and so take no part in the cycle search.
                if (String.IsNullOrEmpty(criteria.FilterId))
                {
                    errors.Add(name + " has no id.");
                }
                else if (byId.ContainsKey(criteria.FilterId))
                {
                    errors.Add(name + " has the same id as '" + byId[criteria.FilterId].Name + "'.");
                }
                else
                {
                    byId.Add(criteria.FilterId, criteria);
                }
                // Percent scoring needs a second filter that supplies the total the count is taken
                // against.
                bool percent = criteria.ScoreType == ScoreType.Percent;
                if (criteria.ScoringSource == ScoringSource.SPACriteria)
                {
                    pluginIds = pluginIds ?? new HashSet<string>(SPAPluginLoader.Instance.GetPluginList<ISPACriteria>(typeof(ISPACriteria)).Select(p => p.id()));
                    // A null CriteriaId is looked up as an empty string.
                    if (!pluginIds.Contains(criteria.CriteriaId ?? ""))
                    {
                        errors.Add(name + ": its criteria plug-in (" + criteria.CriteriaId + ") is not loaded.");
                    }
                }
                else if (criteria.ScoringSource == ScoringSource.Filters)
                {
                    if (String.IsNullOrEmpty(criteria.FilterName))
                    {
                        errors.Add(name + " has no project filter to count.");
                    }
                    if (percent && String.IsNullOrEmpty(criteria.AllFilterName))
                    {
                        errors.Add(name + " has no project filter to take the percentage of.");
                    }
                }
                else
                {
                    // Any ScoringSource other than the two above is checked as custom filters,
                    // against the built-in and saved filters. An id that does not parse as a Guid
                    // counts as missing.
                    filterIds = filterIds ?? new HashSet<Guid>(new FilterItemManager().GetFilterItems().Select(f => f.ID));
                    Guid id;
                    if (!Guid.TryParse(criteria.CustomFilterID, out id) || !filterIds.Contains(id))
                    {
                        errors.Add(name + ": the custom filter to count does not exist.");
                    }
                    // The same out variable is reused for the second parse.
                    if (percent && (!Guid.TryParse(criteria.AllCustomFilterID, out id) || !filterIds.Contains(id)))
                    {
                        errors.Add(name + ": the custom filter to take the percentage of does not exist.");
                    }
                }
                // Only weighted criteria are checked, and only for NaN and infinity.
                if (criteria.Weighted && (Double.IsNaN(criteria.Weight) || Double.IsInfinity(criteria.Weight)))
                {
                    errors.Add(name + " has a weight that is not a number.");
                }
                // Checks only direct links, against the whole list including criteria left out of
                // byId. Longer loops are left to FindCycles.
                foreach (PrerequisiteCriteriaItem item in criteria.PrerequisiteCriteria ?? new List<PrerequisiteCriteriaItem>())
                {
                    if (item.FilterId == criteria.FilterId)
                    {
                        errors.Add(name + " is its own prerequisite.");
                    }
                    else if (!criteriaList.Any(c => c.FilterId == item.FilterId))
                    {
                        errors.Add(name + ": the prerequisite " + item.FilterId + " does not exist.");
                    }
                }
            }
            // A criterion absent from state is unvisited. Each walk starts from a criterion not
            // yet reached, with an empty path.
            Dictionary<string, int> state = new Dictionary<string, int>();
            foreach (Criteria criteria in byId.Values)
            {
                if (!state.ContainsKey(criteria.FilterId))
                {
                    FindCycles(criteria, byId, state, new List<Criteria>(), errors);
                }
            }
            return errors;
        }

        /// <summary>
        /// Walks the prerequisites depth first (state 1 = on the path, 2 = done) and reports each
        /// cycle once.
        /// </summary>
        private static void FindCycles(Criteria criteria, Dictionary<string, Criteria> byId, Dictionary<string, int> state, List<Criteria> path, List<string> errors)
        {
            // Marking the criterion as on the path before visiting its prerequisites is what lets
            // a link back to it be seen as a cycle.
            state[criteria.FilterId] = 1;
            path.Add(criteria);
            foreach (PrerequisiteCriteriaItem item in criteria.PrerequisiteCriteria ?? new List<PrerequisiteCriteriaItem>())
            {
                Criteria next;
                int nextState;
                // Self links and unknown ids were already reported above and are skipped here.
                if (item.FilterId == criteria.FilterId || item.FilterId == null || !byId.TryGetValue(item.FilterId, out next))
                {
                    continue;
                }
                // TryGetValue leaves 0 when the criterion has not been visited.
                state.TryGetValue(next.FilterId, out nextState);
                if (nextState == 1)
                {
                    // For A -> B -> C -> A, path is [A, B, C] and next is A at index 0, giving
                    // "'A' -> 'B' -> 'C' -> 'A'". Criteria already in state 2 are never entered
                    // again, so a cycle reached from a second starting point is not reported
                    // again.
                    IEnumerable<Criteria> cycle = path.Skip(path.IndexOf(next)).Concat(new[] { next });
                    errors.Add("The prerequisites " + String.Join(" -> ", cycle.Select(c => "'" + c.Name + "'")) + " form a cycle.");
                }
                else if (nextState == 0)
                {
                    FindCycles(next, byId, state, path, errors);
                }
            }
            // Runs after every prerequisite has been walked, so the path again ends at the
            // caller's criterion.
            path.RemoveAt(path.Count - 1);
            state[criteria.FilterId] = 2;
        }
    }

    /// <summary>
    /// The user's project sets and report sets, kept in itemset.xml.
    /// </summary>
    public class SetItemManager
    {
        private const string FileName = "itemset.xml";

        /// <summary>
        /// The saved sets; none when nothing is saved.
        /// </summary>
        public List<SetBase> LoadSets()
        {
            return XmlStore.Load<List<SetBase>>(XmlStore.PathOf(FileName));
        }

        public void SaveSets(List<SetBase> sets)
        {
            XmlStore.Save(XmlStore.PathOf(FileName), sets);
        }
    }

    /// <summary>
    /// Saved settings of the task providers that need them (providersettings.xml).
    /// </summary>
    public class TaskProviderSettingsManager
    {
        public TaskProviderSettingsManager()
        {
            // Starts empty, so readers get an empty map before LoadProviderSettings runs.
            ProviderSettings = new Dictionary<string, Dictionary<string, string>>();
        }

        public Dictionary<string, Dictionary<string, string>> ProviderSettings { get; private set; }

        /// <summary>
        /// Reads providersettings.xml (settings by provider id); none when it is missing.
        /// </summary>
        public void LoadProviderSettings()
        {
            SerializableDictionary<string, SerializableDictionary<string, string>> saved =
                XmlStore.Load<SerializableDictionary<string, SerializableDictionary<string, string>>>(XmlStore.PathOf("providersettings.xml"));
            // Replaces the whole map, dropping any entries held before.
            ProviderSettings = saved.ToDictionary(p => p.Key, p => (Dictionary<string, string>)p.Value);
        }
    }

    public class TaskProviderPluginManager
    {
        /// <summary>
        /// The shared instance; it keeps no state between calls.
        /// </summary>
        public static readonly TaskProviderPluginManager Instance = new TaskProviderPluginManager();

        /// <summary>
        /// The provider with the id (case ignored), a new instance when asked; null when none.
        /// </summary>
        public ITaskProvider GetTaskProviderById(string id, bool newInstance = false)
        {
            // If two providers share an id, the first one listed wins.
            ITaskProvider provider = GetTaskProviderList().FirstOrDefault(p => String.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
            // A null result stays null. Without newInstance the caller gets the listed plug-in
            // object itself, which other callers share.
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
            // Matches the id exactly with case counted, unlike the provider lookup above.
            return GetReportList().FirstOrDefault(p => p.Id == id);
        }

        /// <summary>
        /// A new instance of the report, for one run.
        /// </summary>
        public ISPAReport GetReportInstance(string id)
        {
            ISPAReport report = GetReport(id);
            // A fresh object of the same type, so one run's state does not touch the listed
            // instance.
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
