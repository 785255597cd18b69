using System;
using System.Collections.Generic;

namespace SPACommon
{
    /// <summary>
    /// A task read from a project. Durations, slack and lags are in working days, work in hours.
    /// </summary>
    public interface IBelrovelTask
    {
        int ID { get; }

        int UniqueID { get; }

        string Name { get; }

        bool Summary { get; }

        bool Milestone { get; }

        DateTime? Start { get; }

        DateTime? Finish { get; }

        double Duration { get; }

        DateTime? BaselineStart { get; }

        DateTime? BaselineFinish { get; }

        DateTime? ActualStart { get; }

        DateTime? ActualFinish { get; }

        double PercentComplete { get; }

        double TotalSlack { get; }

        string ConstraintType { get; }

        string ResourceNames { get; }

        double RemainingWork { get; }

        /// <summary>
        /// The project's status date.
        /// </summary>
        DateTime? StatusDate { get; }

        /// <summary>
        /// The names of the project's task filters this task passes.
        /// </summary>
        List<string> Filters { get; }

        List<TaskLink> PredecessorLinks { get; }

        /// <summary>
        /// The value of a field by its CriteriaFieldType name, typed as GetFieldType gives; null
        /// when the task has none.
        /// </summary>
        object GetFieldValue(string fieldName);
    }

    /// <summary>
    /// A predecessor link: the predecessor's UniqueID, the type (FF, FS, SF, SS) and the lag in
    /// working days.
    /// </summary>
    public class TaskLink
    {
        public int PredecessorUID { get; set; }

        public string Type { get; set; }

        public double Lag { get; set; }
    }
}
