using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SPACommon;

namespace SPAInternal.Reports
{
    /// <summary>
    /// What the built-in reports share.
    /// </summary>
    public abstract class ReportBase : ISPAReport
    {
        protected ReportBase()
        {
            LastError = "";
            FinalOutputs = new List<OutputDefinition>();
        }

        public abstract string Id { get; }

        public abstract string ReportName { get; }

        public string LastError { get; protected set; }

        public virtual bool BuiltInRenderer
        {
            get { return false; }
        }

        public virtual bool NeedsReportSettings
        {
            get { return true; }
        }

        public virtual bool HasCustomReportSettingsControl
        {
            get { return false; }
        }

        public virtual bool RequiresInitialSetup
        {
            get { return false; }
        }

        /// <summary>
        /// The Screen and HTML File renderers.
        /// </summary>
        public virtual IEnumerable<string> SupportedRenderers
        {
            get { return new[] { ScreenRenderer.RendererId, HtmlFileRenderer.RendererId }; }
        }

        public List<OutputDefinition> FinalOutputs { get; protected set; }

        public virtual UserControl GetCustomReportSettingsControl(string reportItemId)
        {
            return null;
        }

        public virtual object GetInitialSettings(string reportItemId)
        {
            return null;
        }

        public virtual bool SaveInitialSettings(string reportItemId)
        {
            return true;
        }

        /// <summary>
        /// Only reports with a built-in renderer run themselves; the others go through renderers.
        /// </summary>
        public virtual bool RunReport(Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> tasks, Dictionary<ExtractedTaskInformation, List<Score>> scores, object settings)
        {
            LastError = ReportName + " is shown through its outputs";
            return false;
        }

        public virtual bool DisplayReport()
        {
            LastError = ReportName + " is shown through its outputs";
            return false;
        }

        /// <summary>
        /// The tables a renderer shows for a run of the report with the given type id; reports
        /// that are not built in are shown as a criteria list.
        /// </summary>
        public static List<ReportTable> BuildTables(ReportOutput output)
        {
            ReportBase report;
            switch (output.ReportTypeId)
            {
                case ReportTypeIds.MatrixId:
                    report = new MatrixReport();
                    break;
                case ReportTypeIds.OverallScoreId:
                    report = new OverallScoreReport();
                    break;
                default:
                    report = new CriteriaListReport();
                    break;
            }
            return report.CreateTables(output);
        }

        /// <summary>
        /// One table per project: a row per criterion in the report's order with its value, the
        /// justified tasks when justification is on, and the status.
        /// </summary>
        protected virtual List<ReportTable> CreateTables(ReportOutput output)
        {
            List<ReportTable> tables = new List<ReportTable>();
            foreach (ExtractedTaskInformation key in output.ProjectKeys)
            {
                ReportTable table = new ReportTable { Title = ProjectName(key) };
                table.Columns.AddRange(output.JustificationEnabled ? new[] { "Criteria", "Value", "Justified", "Status" } : new[] { "Criteria", "Value", "Status" });
                foreach (ReportOutputItem item in ScoredItems(output).OrderBy(p => p.SortOrder))
                {
                    Score score;
                    item.Score.TryGetValue(key, out score);
                    ReportRow row = new ReportRow { Header = item.Criteria.Name };
                    row.Cells.Add(new ReportCell(score, item.Criteria, key));
                    if (output.JustificationEnabled)
                    {
                        row.Cells.Add(new ReportCell
                        {
                            Text = score == null ? "" : score.JustifiedIds.Count.ToString(),
                            Score = score,
                            Criteria = item.Criteria,
                            Key = key,
                            Category = RendererEventArgs.TaskCategories.Justified
                        });
                    }
                    row.Cells.Add(new ReportCell { Text = score == null ? "Not scored" : score.StatusText ?? "" });
                    table.Rows.Add(row);
                }
                tables.Add(table);
            }
            return tables;
        }

        /// <summary>
        /// The report's items that name a criterion and carry scores.
        /// </summary>
        protected static IEnumerable<ReportOutputItem> ScoredItems(ReportOutput output)
        {
            return output.OutputItems.Where(p => p.Criteria != null && p.Score != null);
        }

        protected static string ProjectName(ExtractedTaskInformation key)
        {
            return key.ToString() ?? "Project";
        }
    }
}
