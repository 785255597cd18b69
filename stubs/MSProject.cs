// Stand-in for Microsoft Project's automation object model (Microsoft.Office.Interop.MSProject,
// not available here): it opens Microsoft Project XML (MSPDI) files, computes Microsoft Project's
// built-in task filters from the task data, and records marks, filters and table columns on the
// project instead of showing them on a screen. A numbered custom field (Text1, Number3 ...) is a
// child element of that name. Durations, work, slack and lags are given in minutes, as Microsoft
// Project gives them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.MSProject
{
    /// <summary>The kinds of task link.</summary>
    public enum PjTaskLinkType
    {
        pjFinishToFinish = 0,
        pjFinishToStart = 1,
        pjStartToFinish = 2,
        pjStartToStart = 3
    }

    /// <summary>The Microsoft Project application.</summary>
    public class Application
    {
        private readonly List<Project> projects = new List<Project>();

        /// <summary>The application's version: Microsoft Project 2010.</summary>
        public string Version
        {
            get { return "14.0"; }
        }

        public Project ActiveProject { get; private set; }

        /// <summary>The tasks SelectAll selected in the active project.</summary>
        public Selection ActiveSelection { get; private set; }

        /// <summary>
        /// Opens the project file and makes it the active project; a file already open is made
        /// active again. Throws when the file cannot be read.
        /// </summary>
        public bool FileOpenEx(string Name, bool ReadOnly = false)
        {
            string fullName = Path.GetFullPath(Name);
            Project project = projects.FirstOrDefault(p => String.Equals(p.FullName, fullName, StringComparison.OrdinalIgnoreCase));
            if (project == null)
            {
                project = new Project(fullName, XDocument.Load(fullName).Root);
                projects.Add(project);
            }
            ActiveProject = project;
            return true;
        }

        /// <summary>Applies a task filter of the active project, as a filter or as a highlight.</summary>
        public bool FilterApply(string Name, bool Highlight = false)
        {
            Project project = RequireActiveProject();
            if (!project.TaskFilterList.Contains(Name))
            {
                throw new ArgumentException("There is no filter named " + Name + ".");
            }
            project.CurrentFilter = Name;
            project.CurrentFilterHighlight = Highlight;
            return true;
        }

        /// <summary>
        /// Creates or changes a task filter of the active project with one test: the field equals
        /// the value (flags as Yes/No).
        /// </summary>
        public bool FilterEdit(string Name, bool TaskFilter, bool Create, string FieldName, string Test, string Value)
        {
            if (!TaskFilter || Test != "equals")
            {
                throw new NotSupportedException("Only task filters testing 'equals' are supported.");
            }
            RequireActiveProject().customFilters[Name] = t => String.Equals(FieldText(t.GetField(FieldName)), Value, StringComparison.OrdinalIgnoreCase);
            return true;
        }

        /// <summary>Selects every task the current filter shows.</summary>
        public bool SelectAll()
        {
            Project project = RequireActiveProject();
            Func<Task, bool> filter = project.CurrentFilterHighlight ? (t => true) : project.GetFilter(project.CurrentFilter);
            ActiveSelection = new Selection { Tasks = project.Tasks.Where(filter).ToList() };
            return true;
        }

        /// <summary>Adds a field's column to a task table of the active project.</summary>
        public bool TableEditEx(string Name, bool TaskTable, string NewFieldName)
        {
            Project project = RequireActiveProject();
            if (!project.TaskTableFields.ContainsKey(Name))
            {
                project.TaskTableFields[Name] = new List<string>();
            }
            if (!project.TaskTableFields[Name].Contains(NewFieldName))
            {
                project.TaskTableFields[Name].Add(NewFieldName);
            }
            return true;
        }

        private Project RequireActiveProject()
        {
            if (ActiveProject == null)
            {
                throw new InvalidOperationException("No project is open.");
            }
            return ActiveProject;
        }

        private static string FieldText(object value)
        {
            return value is bool ? ((bool)value ? "Yes" : "No") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A project file open in the application.</summary>
    public class Project
    {
        private static readonly Dictionary<string, Func<Task, bool>> builtInFilters = new Dictionary<string, Func<Task, bool>>
        {
            { "All Tasks", t => true },
            { "Critical", t => t.Critical },
            { "Milestones", t => t.Milestone },
            { "Summary Tasks", t => t.Summary },
            { "Completed Tasks", t => t.PercentComplete >= 100 },
            { "Incomplete Tasks", t => t.PercentComplete < 100 }
        };

        internal readonly Dictionary<string, Func<Task, bool>> customFilters = new Dictionary<string, Func<Task, bool>>();

        internal Project(string fullName, XElement root)
        {
            FullName = fullName;
            Name = Path.GetFileName(fullName);
            CurrentFilter = "All Tasks";
            TaskTableFields = new Dictionary<string, List<string>>();
            DateTime statusDate;
            string status = Child(root, "StatusDate")?.Value;
            StatusDate = status != null && DateTime.TryParse(status, CultureInfo.InvariantCulture, DateTimeStyles.None, out statusDate) ? (object)statusDate : "NA";

            Dictionary<string, string> resources = Children(Child(root, "Resources"), "Resource")
                .Where(r => Child(r, "Name") != null).ToDictionary(r => Child(r, "UID").Value, r => Child(r, "Name").Value);
            ILookup<string, string> assigned = Children(Child(root, "Assignments"), "Assignment")
                .Where(a => resources.ContainsKey(Child(a, "ResourceUID")?.Value ?? ""))
                .ToLookup(a => Child(a, "TaskUID").Value, a => resources[Child(a, "ResourceUID").Value]);

            List<XElement> elements = Children(Child(root, "Tasks"), "Task")
                .Where(e => Child(e, "UID")?.Value != "0" && Child(e, "IsNull")?.Value != "1").ToList();
            Tasks = elements.Select(e => new Task(e, assigned[Child(e, "UID").Value])).ToList();
            Dictionary<int, Task> byUid = Tasks.ToDictionary(t => t.UniqueID);
            for (int i = 0; i < elements.Count; i++)
            {
                foreach (XElement link in Children(elements[i], "PredecessorLink"))
                {
                    Task from;
                    if (byUid.TryGetValue(int.Parse(Child(link, "PredecessorUID").Value, CultureInfo.InvariantCulture), out from))
                    {
                        TaskDependency dependency = new TaskDependency
                        {
                            From = from,
                            To = Tasks[i],
                            Type = (PjTaskLinkType)int.Parse(Child(link, "Type")?.Value ?? "1", CultureInfo.InvariantCulture),
                            Lag = double.Parse(Child(link, "LinkLag")?.Value ?? "0", CultureInfo.InvariantCulture) / 10
                        };
                        from.TaskDependencies.Add(dependency);
                        Tasks[i].TaskDependencies.Add(dependency);
                    }
                }
            }
        }

        /// <summary>The file name.</summary>
        public string Name { get; private set; }

        public string FullName { get; private set; }

        /// <summary>The status date, or "NA" when the project has none.</summary>
        public object StatusDate { get; private set; }

        /// <summary>The tasks in file order, without the project summary task and blank rows.</summary>
        public List<Task> Tasks { get; private set; }

        /// <summary>The names of the project's task filters: the built-in ones and those made by FilterEdit.</summary>
        public List<string> TaskFilterList
        {
            get { return builtInFilters.Keys.Concat(customFilters.Keys).ToList(); }
        }

        /// <summary>The filter last applied.</summary>
        public string CurrentFilter { get; internal set; }

        /// <summary>Whether the filter last applied highlights its tasks instead of hiding the others.</summary>
        public bool CurrentFilterHighlight { get; internal set; }

        /// <summary>The columns TableEditEx added, by task table.</summary>
        public Dictionary<string, List<string>> TaskTableFields { get; private set; }

        internal Func<Task, bool> GetFilter(string name)
        {
            Func<Task, bool> filter;
            return builtInFilters.TryGetValue(name, out filter) ? filter : customFilters[name];
        }

        internal static XElement Child(XElement parent, string name)
        {
            return Children(parent, name).FirstOrDefault();
        }

        internal static IEnumerable<XElement> Children(XElement parent, string name)
        {
            return parent == null ? Enumerable.Empty<XElement>() : parent.Elements().Where(e => e.Name.LocalName == name);
        }
    }

    /// <summary>A task with its fields as the file gives them.</summary>
    public class Task
    {
        private static readonly HashSet<string> tenthsOfMinutes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "TotalSlack", "FreeSlack", "StartSlack", "FinishSlack", "LevelingDelay" };

        private static readonly HashSet<string> thousandthsOfMinutes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "StartVariance", "FinishVariance", "DurationVariance", "WorkVariance" };

        private static readonly Regex durationText = new Regex(@"^-?P(\d+Y)?(\d+M)?(\d+D)?T(\d+(\.\d+)?[HMS])+$");

        private static readonly Regex dateText = new Regex(@"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}(:\d{2})?$");

        private readonly Dictionary<string, object> fields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal Task(XElement element, IEnumerable<string> resourceNames)
        {
            TaskDependencies = new List<TaskDependency>();
            foreach (XElement child in element.Elements().Where(e => !e.HasElements))
            {
                fields[child.Name.LocalName] = ToValue(child.Name.LocalName, child.Value);
            }
            XElement baseline = Project.Children(element, "Baseline").FirstOrDefault(b => (Project.Child(b, "Number")?.Value ?? "0") == "0");
            foreach (XElement child in baseline == null ? Enumerable.Empty<XElement>() : baseline.Elements().Where(e => e.Name.LocalName != "Number"))
            {
                fields["Baseline" + child.Name.LocalName] = ToValue(child.Name.LocalName, child.Value);
            }
            if (fields.ContainsKey("UID"))
            {
                fields["UniqueID"] = fields["UID"];
            }
            if (resourceNames.Any())
            {
                fields["ResourceNames"] = String.Join(",", resourceNames);
            }
        }

        public int UniqueID
        {
            get { return int.Parse((string)GetField("UniqueID"), CultureInfo.InvariantCulture); }
        }

        public string Name
        {
            get { return (string)GetField("Name"); }
        }

        public bool Summary
        {
            get { return (string)GetField("Summary") == "1"; }
        }

        public bool Milestone
        {
            get { return (string)GetField("Milestone") == "1"; }
        }

        /// <summary>The Critical field, or zero or less total slack when the file has none.</summary>
        public bool Critical
        {
            get { return fields.ContainsKey("Critical") ? (string)fields["Critical"] == "1" : GetField("TotalSlack") is double && (double)GetField("TotalSlack") <= 0; }
        }

        public double PercentComplete
        {
            get { return double.Parse((string)GetField("PercentComplete") ?? "0", CultureInfo.InvariantCulture); }
        }

        /// <summary>The task's mark, which highlights it.</summary>
        public bool Marked { get; set; }

        /// <summary>The links to this task's predecessors and successors.</summary>
        public List<TaskDependency> TaskDependencies { get; private set; }

        /// <summary>
        /// A field by Microsoft Project's field name without spaces (UniqueID, BaselineStart,
        /// ResourceNames, Text1, Marked): a date, minutes for durations, work, slack and variances,
        /// currency for costs, otherwise the file's text (flags "1"/"0"); null when it has none.
        /// </summary>
        public object GetField(string fieldName)
        {
            object value;
            if (String.Equals(fieldName, "Marked", StringComparison.OrdinalIgnoreCase))
            {
                return Marked;
            }
            return fields.TryGetValue(fieldName, out value) ? value : null;
        }

        private static object ToValue(string name, string text)
        {
            text = text.Trim();
            if (durationText.IsMatch(text))
            {
                return XmlConvert.ToTimeSpan(text).TotalMinutes;
            }
            if (dateText.IsMatch(text))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            }
            double number;
            bool isNumber = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            if (isNumber && tenthsOfMinutes.Contains(name))
            {
                return number / 10;
            }
            if (isNumber && thousandthsOfMinutes.Contains(name))
            {
                return number / 1000;
            }
            if (isNumber && (name.EndsWith("Cost") || name == "CostVariance"))
            {
                return number / 100;
            }
            return text;
        }
    }

    /// <summary>A link between two tasks; Lag in minutes.</summary>
    public class TaskDependency
    {
        public Task From { get; internal set; }

        public Task To { get; internal set; }

        public PjTaskLinkType Type { get; internal set; }

        public double Lag { get; internal set; }
    }

    /// <summary>The selected tasks.</summary>
    public class Selection
    {
        public List<Task> Tasks { get; internal set; }
    }
}
