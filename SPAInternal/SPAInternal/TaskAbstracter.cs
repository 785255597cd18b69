using System;
using System.Collections.Generic;
using System.Linq;
using FieldCommon;
using SPACommon;
using SPAInternal.Objects;

namespace SPAInternal
{
    /// <summary>
    /// Progress of a task extraction.
    /// </summary>
    public class TaskExtractionArgs : EventArgs
    {
        public string ProjectName { get; set; }

        public string StatusText { get; set; }

        public bool LastTask { get; set; }

        public bool TaskExtracted { get; set; }

        public bool NewFile { get; set; }

        public int TaskCount { get; set; }
    }

    /// <summary>
    /// Reads the tasks of project sets through their task providers.
    /// </summary>
    public class TaskAbstracter
    {
        public TaskAbstracter()
        {
            ErrorList = new List<string>();
            WarningList = new List<string>();
        }

        public event EventHandler<TaskExtractionArgs> TaskExtractionEvent;

        public List<string> ErrorList { get; private set; }

        public List<string> WarningList { get; private set; }

        /// <summary>
        /// Reads the tasks of every file of every project set through the set's task provider,
        /// with the field maps applied, into extractedTasks (keyed by provider and project; a
        /// project already there is not read again) and projectInfo (keyed by the project's
        /// ProjectData). applyPrefilters true applies each file's prefilter; false keeps every
        /// task. Raises TaskExtractionEvent per file: NewFile, then TaskCount, TaskExtracted per
        /// task and LastTask. A file or provider that cannot be read goes to ErrorList and the
        /// others are still read; a prefilter that cannot be applied is skipped with a warning.
        /// False when ErrorList has entries.
        /// </summary>
        public bool ExtractTasks(Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> extractedTasks, Dictionary<string, ProjectInformation> projectInfo, List<ProjectSetItem> projectSets, bool applyPrefilters)
        {
            Dictionary<string, string> fieldMaps = new FieldMapItemManager().LoadFieldMapItems().ToDictionary(m => m.FieldName, m => m.MappedField);
            foreach (ProjectSetItem projectSet in projectSets)
            {
                ITaskProvider provider = GetProvider(projectSet);
                foreach (ProjectFileSet file in projectSet.ProjectFiles)
                {
                    ProjectItemData project = file.CreateProjectItemData();
                    ExtractedTaskInformation key = new ExtractedTaskInformation { TaskProviderId = projectSet.TaskProviderId, ProjectItemData = project };
                    if (provider == null || extractedTasks.ContainsKey(key))
                    {
                        continue;
                    }
                    RaiseEvent(new TaskExtractionArgs { ProjectName = project.Name, NewFile = true, StatusText = "Opening project" });
                    List<IBelrovelTask> read = provider.GetTasks(project);
                    if (read == null)
                    {
                        ErrorList.Add(String.Format("Unable to read project {0}: {1}", project.Name, provider.LastError));
                        continue;
                    }
                    RaiseEvent(new TaskExtractionArgs { ProjectName = project.Name, TaskCount = read.Count, StatusText = "Extracting tasks" });
                    List<IBelrovelTask> tasks = new List<IBelrovelTask>();
                    foreach (IBelrovelTask readTask in read)
                    {
                        BelrovelTask task = new BelrovelTask();
                        task.Convert(readTask, project.Name, fieldMaps);
                        tasks.Add(task);
                        RaiseEvent(new TaskExtractionArgs { ProjectName = project.Name, TaskExtracted = true, StatusText = "Extracting tasks" });
                    }
                    if (applyPrefilters && file.UsingPrefilter)
                    {
                        tasks = ApplyPrefilter(file, provider, project, tasks);
                    }
                    extractedTasks.Add(key, tasks);
                    projectInfo[project.ProjectData ?? project.Name] = new ProjectInformation
                    {
                        ProjectName = project.Name,
                        TaskProviderId = projectSet.TaskProviderId,
                        StatusDate = read.Select(t => t.StatusDate).FirstOrDefault(),
                        TaskCount = tasks.Count
                    };
                    RaiseEvent(new TaskExtractionArgs { ProjectName = project.Name, LastTask = true, StatusText = String.Format("{0} tasks kept", tasks.Count) });
                }
            }
            return ErrorList.Count == 0;
        }

        /// <summary>
        /// The set's provider, initialised with its saved settings when it needs them; null with
        /// an ErrorList entry when it does not load or is not configured.
        /// </summary>
        private ITaskProvider GetProvider(ProjectSetItem projectSet)
        {
            ITaskProvider provider = TaskProviderPluginManager.Instance.GetTaskProviderById(projectSet.TaskProviderId, true);
            if (provider == null)
            {
                ErrorList.Add(String.Format("The project management platform of project set {0} could not be loaded.", projectSet.Name));
                return null;
            }
            if (provider.HasCustomSettings)
            {
                TaskProviderSettingsManager settingsManager = new TaskProviderSettingsManager();
                settingsManager.LoadProviderSettings();
                Dictionary<string, string> settings;
                if (!settingsManager.ProviderSettings.TryGetValue(provider.Id, out settings))
                {
                    settings = new Dictionary<string, string>();
                }
                if (!provider.IsConfigured(settings))
                {
                    ErrorList.Add(String.Format("The project management platform of project set {0} has not been configured.", projectSet.Name));
                    return null;
                }
                provider.Initialize(settings);
            }
            return provider;
        }

        /// <summary>
        /// The tasks that pass the file's prefilter: the quick filter, else the custom filter by
        /// name, else the project filter by name. One that cannot be applied keeps every task
        /// and adds a warning.
        /// </summary>
        private List<IBelrovelTask> ApplyPrefilter(ProjectFileSet file, ITaskProvider provider, ProjectItemData project, List<IBelrovelTask> tasks)
        {
            if (file.UseQuickFilter)
            {
                if (String.IsNullOrEmpty(file.QuickFilterName) || !Enum.IsDefined(typeof(CriteriaFieldType), file.QuickFilterName) || String.IsNullOrEmpty(file.OperatorType))
                {
                    WarningList.Add(String.Format("The quick filter of project {0} has no field or operator and was not applied.", project.Name));
                    return tasks;
                }
                ComparisonOperator op = CriteriaUtils.ToComparisonOperator(file.OperatorType);
                return tasks.Where(t => CriteriaUtils.Compare(t, file.QuickFilterName, op, file.QuickFilterValue)).ToList();
            }
            if (file.UseSPAFilter)
            {
                FilterItem filter = new FilterItemManager().GetFilterItems().FirstOrDefault(f => f.Name == file.CustomFilterName);
                if (filter == null)
                {
                    WarningList.Add(String.Format("The custom filter '{0}' of project {1} does not exist and was not applied.", file.CustomFilterName, project.Name));
                    return tasks;
                }
                return tasks.Where(filter.Matches).ToList();
            }
            List<string> projectFilters = provider.GetFilterList(project);
            if (projectFilters == null || !projectFilters.Contains(file.CustomFilterName))
            {
                WarningList.Add(String.Format("The project filter '{0}' of project {1} does not exist and was not applied.", file.CustomFilterName, project.Name));
                return tasks;
            }
            return tasks.Where(t => t.Filters.Contains(file.CustomFilterName)).ToList();
        }

        private void RaiseEvent(TaskExtractionArgs args)
        {
            EventHandler<TaskExtractionArgs> handler = TaskExtractionEvent;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
