using System.Collections.Generic;

namespace SPACommon
{
    /// <summary>
    /// A project management platform that projects are read from.
    /// </summary>
    public interface ITaskProvider
    {
        string Id { get; }

        string LastError { get; }

        bool HasCustomSettings { get; }

        /// <summary>
        /// The tasks the last PerformFilterOnTasks could not mark.
        /// </summary>
        List<ErrorTask> ErrorTasks { get; }

        /// <summary>
        /// The names of the project's task filters.
        /// </summary>
        List<string> GetFilterList(ProjectItemData project);

        List<CriteriaFieldDefinition> GetCustomFields();

        bool IsConfigured(Dictionary<string, string> settings);

        void Initialize(Dictionary<string, string> settings);

        string RenderItemName(ProjectItemData project);

        void SetActiveProject(ProjectItemData project);

        /// <summary>
        /// Marks the tasks with the given ids in the active project. Ids that are not found go
        /// to ErrorTasks.
        /// </summary>
        bool PerformFilterOnTasks(List<string> ids, bool highlight, string justificationField);

        /// <summary>
        /// Every task of the project with its fields, predecessor links and the names of the
        /// project filters it passes; null with LastError set when the project cannot be read.
        /// </summary>
        List<IBelrovelTask> GetTasks(ProjectItemData project);
    }

    /// <summary>
    /// A task the provider could not mark.
    /// </summary>
    public class ErrorTask
    {
        public string Id { get; set; }

        public string Message { get; set; }

        public override string ToString()
        {
            return Id + ": " + Message;
        }
    }

    /// <summary>
    /// A project as a provider knows it: its display name and the provider's own reference to it
    /// (for Microsoft Project, the file path).
    /// </summary>
    public class ProjectItemData
    {
        public string Name { get; set; }

        public string ProjectData { get; set; }
    }

    /// <summary>
    /// What extraction learnt about a project.
    /// </summary>
    public class ProjectInformation
    {
        public string ProjectName { get; set; }

        public string TaskProviderId { get; set; }

        public System.DateTime? StatusDate { get; set; }

        public int TaskCount { get; set; }
    }

    /// <summary>
    /// The key of one extracted project: the provider and the project. Equal when both are.
    /// </summary>
    public class ExtractedTaskInformation
    {
        public ProjectItemData ProjectItemData { get; set; }

        public string TaskProviderId { get; set; }

        public override bool Equals(object obj)
        {
            ExtractedTaskInformation other = obj as ExtractedTaskInformation;
            return other != null && other.TaskProviderId == TaskProviderId
                && other.ProjectItemData?.Name == ProjectItemData?.Name
                && other.ProjectItemData?.ProjectData == ProjectItemData?.ProjectData;
        }

        public override int GetHashCode()
        {
            return (TaskProviderId ?? "").GetHashCode() ^ (ProjectItemData?.ProjectData ?? ProjectItemData?.Name ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return ProjectItemData?.Name;
        }
    }
}
