using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SPACommon;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace Tasks
{
    /// <summary>
    /// Reads projects through Microsoft Project's automation object model. A project's
    /// ProjectData is its file path; task ids are UniqueIDs. It needs no settings.
    /// </summary>
    public class MSProjectTaskProvider : ITaskProvider
    {
        public const string ProviderId = "E42E8CE9-86BB-4E9A-9241-A5DA8D04CCD7";

        /// <summary>
        /// The filter PerformFilterOnTasks makes of the marked tasks.
        /// </summary>
        public const string MarkedFilterName = "SPA Marked Tasks";

        private static readonly Regex customFieldName = new Regex(@"^(Text|Number|Flag|Date|Cost|Duration|Start|Finish|OutlineCode)\d+$");

        private static readonly HashSet<string> workFields = new HashSet<string> { "Work", "BaselineWork", "ActualWork", "RemainingWork", "WorkVariance", "OvertimeWork", "ActualOvertimeWork", "RegularWork" };

        private static readonly HashSet<string> durationFields = new HashSet<string> { "BaselineDuration", "ActualDuration", "RemainingDuration", "TotalSlack", "FreeSlack", "StartSlack", "FinishSlack", "StartVariance", "FinishVariance", "LevelingDelay" };

        private static readonly Dictionary<string, string[]> codedFields = new Dictionary<string, string[]>
        {
            { "ConstraintType", new[] { "As Soon As Possible", "As Late As Possible", "Must Start On", "Must Finish On", "Start No Earlier Than", "Start No Later Than", "Finish No Earlier Than", "Finish No Later Than" } },
            { "Type", new[] { "Fixed Units", "Fixed Duration", "Fixed Work" } },
            { "EarnedValueMethod", new[] { "% Complete", "Physical % Complete" } }
        };

        private static readonly string[] linkTypes = { "FF", "FS", "SF", "SS" };

        private readonly MSProject.Application application = new MSProject.Application();

        public MSProjectTaskProvider()
        {
            ErrorTasks = new List<ErrorTask>();
        }

        public string Id
        {
            get { return ProviderId; }
        }

        public string LastError { get; private set; }

        public bool HasCustomSettings
        {
            get { return false; }
        }

        public List<ErrorTask> ErrorTasks { get; private set; }

        /// <summary>
        /// The project's task filters; empty with LastError when the project cannot be read.
        /// </summary>
        public List<string> GetFilterList(ProjectItemData project)
        {
            return Open(project) ? application.ActiveProject.TaskFilterList : new List<string>();
        }

        /// <summary>
        /// The numbered custom fields that a task of the active project (the one last opened)
        /// has a value in; empty when no project is open.
        /// </summary>
        public List<CriteriaFieldDefinition> GetCustomFields()
        {
            List<CriteriaFieldDefinition> fields = new List<CriteriaFieldDefinition>();
            if (application.ActiveProject == null)
            {
                return fields;
            }
            foreach (CriteriaFieldType fieldType in Enum.GetValues(typeof(CriteriaFieldType)))
            {
                string name = fieldType.ToString();
                if (customFieldName.IsMatch(name) && application.ActiveProject.Tasks.Any(t => t.GetField(name) != null))
                {
                    fields.Add(new CriteriaFieldDefinition { Name = name, FieldType = fieldType });
                }
            }
            return fields;
        }

        public bool IsConfigured(Dictionary<string, string> settings)
        {
            return true;
        }

        public void Initialize(Dictionary<string, string> settings)
        {
        }

        /// <summary>
        /// The project's file name.
        /// </summary>
        public string RenderItemName(ProjectItemData project)
        {
            return Path.GetFileName(project.ProjectData);
        }

        /// <summary>
        /// The project last given to SetActiveProject of any instance; null until one is.
        /// </summary>
        public static ProjectItemData ActiveProject { get; private set; }

        public void SetActiveProject(ProjectItemData project)
        {
            ActiveProject = project;
            Open(project);
        }

        /// <summary>
        /// Marks the tasks of the active project whose UniqueIDs are given (the marks of the others
        /// are cleared) and shows them: highlighted among all tasks, or alone when highlight is
        /// false. A justification field is added as a column of the Entry table. Ids that are not
        /// found go to ErrorTasks.
        /// </summary>
        public bool PerformFilterOnTasks(List<string> ids, bool highlight, string justificationField)
        {
            ErrorTasks = new List<ErrorTask>();
            MSProject.Project project = application.ActiveProject;
            if (project == null)
            {
                LastError = "No project is open in Microsoft Project.";
                return false;
            }
            project.Tasks.ForEach(t => t.Marked = false);
            foreach (string id in ids ?? new List<string>())
            {
                MSProject.Task task = project.Tasks.FirstOrDefault(t => t.UniqueID.ToString() == id.Trim());
                if (task == null)
                {
                    ErrorTasks.Add(new ErrorTask { Id = id, Message = "No task with this unique id in " + project.Name });
                }
                else
                {
                    task.Marked = true;
                }
            }
            application.FilterEdit(MarkedFilterName, true, true, "Marked", "equals", "Yes");
            application.FilterApply(MarkedFilterName, highlight);
            if (!String.IsNullOrEmpty(justificationField))
            {
                application.TableEditEx("Entry", true, justificationField);
            }
            return true;
        }

        /// <summary>
        /// Every task of the project: its fields (durations and slack in working days of 8 hours,
        /// work in hours), predecessor links, the status date and the project filters it passes.
        /// </summary>
        public List<IBelrovelTask> GetTasks(ProjectItemData project)
        {
            if (!Open(project))
            {
                return null;
            }
            MSProject.Project msProject = application.ActiveProject;
            Dictionary<string, HashSet<MSProject.Task>> filterMembers = new Dictionary<string, HashSet<MSProject.Task>>();
            foreach (string filterName in msProject.TaskFilterList)
            {
                application.FilterApply(filterName);
                application.SelectAll();
                filterMembers[filterName] = new HashSet<MSProject.Task>(application.ActiveSelection.Tasks);
            }
            application.FilterApply("All Tasks");

            List<IBelrovelTask> tasks = new List<IBelrovelTask>();
            foreach (MSProject.Task msTask in msProject.Tasks)
            {
                BelrovelTask task = new BelrovelTask();
                foreach (string fieldName in BelrovelTask.GetFieldNames())
                {
                    task.SetFieldValue(fieldName, ToFieldValue(fieldName, msTask.GetField(fieldName)));
                }
                task.StatusDate = msProject.StatusDate as DateTime?;
                task.ProjectName = msProject.Name;
                task.Filters = filterMembers.Where(f => f.Value.Contains(msTask)).Select(f => f.Key).ToList();
                task.PredecessorLinks = msTask.TaskDependencies.Where(d => d.To == msTask)
                    .Select(d => new TaskLink { PredecessorUID = d.From.UniqueID, Type = linkTypes[(int)d.Type], Lag = d.Lag / 480 }).ToList();
                tasks.Add(task);
            }
            return tasks;
        }

        /// <summary>
        /// Opens the project's file and makes it the active project; false with LastError when it
        /// cannot be read.
        /// </summary>
        private bool Open(ProjectItemData project)
        {
            LastError = null;
            try
            {
                return application.FileOpenEx(project.ProjectData, true);
            }
            catch (Exception ex)
            {
                LastError = "Cannot open " + project.ProjectData + ": " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// A value as Microsoft Project gives it, in the program's units: minutes of duration to
        /// working days, minutes of work to hours, codes to their names.
        /// </summary>
        private static object ToFieldValue(string fieldName, object value)
        {
            if (value is double && workFields.Contains(fieldName))
            {
                return (double)value / 60;
            }
            if (value is double && (fieldName.StartsWith("Duration") || durationFields.Contains(fieldName)))
            {
                return (double)value / 480;
            }
            int code;
            string[] names;
            if (value is string && codedFields.TryGetValue(fieldName, out names) && int.TryParse((string)value, out code) && code >= 0 && code < names.Length)
            {
                return names[code];
            }
            return value;
        }
    }
}
