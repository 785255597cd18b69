using System.Collections.Generic;
using SPACommon.Objects;

namespace SPACommon
{
    /// <summary>
    /// One criterion's result for one project.
    /// </summary>
    public class Score
    {
        public Score()
        {
            MatchedTasks = new List<TaskInformation>();
            JustifiedTasks = new List<TaskInformation>();
            MatchedIds = new List<string>();
            JustifiedIds = new List<string>();
            Color = ScorecardColors.NotGraded;
        }

        public string FilterId { get; set; }

        public string CriteriaName { get; set; }

        /// <summary>
        /// The count, or the percentage 0-100.
        /// </summary>
        public double Value { get; set; }

        public int Numerator { get; set; }

        public int Denominator { get; set; }

        public ScorecardColors Color { get; set; }

        /// <summary>
        /// The text shown for the value: the number, or Compliant / Non Compliant.
        /// </summary>
        public string DisplayText { get; set; }

        /// <summary>
        /// Why the score is not graded, or the criterion's error; empty when all went well.
        /// </summary>
        public string StatusText { get; set; }

        public bool HadError { get; set; }

        public List<TaskInformation> MatchedTasks { get; set; }

        public List<TaskInformation> JustifiedTasks { get; set; }

        public List<string> MatchedIds { get; set; }

        public List<string> JustifiedIds { get; set; }
    }

    public class TaskInformation
    {
        public string TaskId { get; set; }

        public string TaskName { get; set; }
    }
}
