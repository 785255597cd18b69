using System;
using System.Collections.Generic;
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

        public bool ExtractTasks(Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> extractedTasks, Dictionary<string, ProjectInformation> projectInfo, List<ProjectSetItem> projectSets, bool applyPrefilters)
        {
            throw new NotImplementedException("#4");
        }
    }
}
