using System.Collections.Generic;
using SPACommon;
using SPACommon.Objects;

namespace SPAInternal.Reports
{
    /// <summary>
    /// What a report shows, free of any display technology: a titled table of row headers and
    /// cells. The renderers draw it on screen or write it as HTML.
    /// </summary>
    public class ReportTable
    {
        public ReportTable()
        {
            Columns = new List<string>();
            Rows = new List<ReportRow>();
        }

        public string Title { get; set; }

        /// <summary>
        /// The column headers; the first one heads the row headers.
        /// </summary>
        public List<string> Columns { get; set; }

        public List<ReportRow> Rows { get; set; }

        /// <summary>
        /// The facts of the run shown above the tables.
        /// </summary>
        public static string Describe(ReportOutput report)
        {
            return string.Format("Run {0:g}, status date {1}, {2} tasks ({3} summary, {4} other)", report.RunDate,
                report.StatusDate.HasValue ? report.StatusDate.Value.ToShortDateString() : "none", report.TotalTasks,
                report.SummaryTasks, report.NonSummaryTasks);
        }
    }

    public class ReportRow
    {
        public ReportRow()
        {
            Cells = new List<ReportCell>();
        }

        public string Header { get; set; }

        public List<ReportCell> Cells { get; set; }
    }

    /// <summary>
    /// One value with its colour and, when the user can ask for its tasks, the score behind it.
    /// </summary>
    public class ReportCell
    {
        public ReportCell()
        {
            Text = "";
            Color = ScorecardColors.NotGraded;
        }

        /// <summary>
        /// The value cell of a score, or an empty cell when there is none.
        /// </summary>
        public ReportCell(Score score, Criteria criteria, ExtractedTaskInformation key) : this()
        {
            if (score != null)
            {
                Text = ValueText(score);
                Color = score.Color;
                Note = score.StatusText;
                Score = score;
                Criteria = criteria;
                Key = key;
            }
        }

        public string Text { get; set; }

        public ScorecardColors Color { get; set; }

        /// <summary>
        /// Shown as a tool tip: why the value is not graded or went wrong.
        /// </summary>
        public string Note { get; set; }

        public Score Score { get; set; }

        public Criteria Criteria { get; set; }

        public ExtractedTaskInformation Key { get; set; }

        public RendererEventArgs.TaskCategories Category { get; set; }

        /// <summary>
        /// True when there are tasks of the cell's category to highlight.
        /// </summary>
        public bool HasTasks
        {
            get
            {
                if (Score == null || Key == null)
                {
                    return false;
                }
                List<string> ids = Category == RendererEventArgs.TaskCategories.Matched ? Score.MatchedIds : Score.JustifiedIds;
                return ids != null && ids.Count > 0;
            }
        }

        /// <summary>
        /// The background colour of a grade as an HTML colour code; null when not graded.
        /// </summary>
        public static string ColorCode(ScorecardColors color)
        {
            switch (color)
            {
                case ScorecardColors.Green:
                    return "#90EE90";
                case ScorecardColors.Yellow:
                    return "#FFFF80";
                case ScorecardColors.Red:
                    return "#FF8080";
                default:
                    return null;
            }
        }

        public static string ValueText(Score score)
        {
            return string.IsNullOrEmpty(score.DisplayText) ? score.Value.ToString("0.##") : score.DisplayText;
        }
    }
}
