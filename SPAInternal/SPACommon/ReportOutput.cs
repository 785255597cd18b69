using System;
using System.Collections.Generic;
using SPACommon.Objects;

namespace SPACommon
{
    /// <summary>
    /// What a scoring run gives a report's renderers: the header facts, the projects and one item
    /// per criterion of the report.
    /// </summary>
    public class ReportOutput
    {
        public ReportOutput()
        {
            OutputItems = new List<ReportOutputItem>();
        }

        public string ReportName { get; set; }

        public string ReportTypeId { get; set; }

        public string ReportItemId { get; set; }

        public string FirstTaskName { get; set; }

        public string LastTaskName { get; set; }

        public DateTime RunDate { get; set; }

        public DateTime? StatusDate { get; set; }

        public int TotalTasks { get; set; }

        public int SummaryTasks { get; set; }

        public int NonSummaryTasks { get; set; }

        public bool JustificationEnabled { get; set; }

        public List<ExtractedTaskInformation> ProjectKeys { get; set; }

        public List<ReportOutputItem> OutputItems { get; set; }

        public List<BelrovelTaskBase> Tasks { get; set; }
    }

    /// <summary>
    /// One criterion of a report with its score per project and its place in the layout.
    /// </summary>
    public class ReportOutputItem
    {
        public int RowNumber { get; set; }

        public int ColumnNumber { get; set; }

        public int SortOrder { get; set; }

        public Criteria Criteria { get; set; }

        public SerializableDictionary<ExtractedTaskInformation, Score> Score { get; set; }

        public SerializableDictionary<ExtractedTaskInformation, List<Score>> FullScoresByProject { get; set; }
    }
}
