/*
 * Built-in report types, plus the threshold settings of one of them. The scorecard builds its own
 * criteria-by-project grid in RunReport and shows it in a window from DisplayReport, so RunReport
 * has to run first. The matrix and overall score reports override CreateTables to turn a
 * ReportOutput into tables. The overall score adds a computed row to each table the base builds,
 * using grade points and per-report-item thresholds. The thresholds are kept in one XML file under
 * the data folder and edited through a control that writes straight into the settings object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using SPACommon;
using SPACommon.Objects;

namespace SPAInternal.Reports
{
    /// <summary>
    /// A criteria × project grid of values and colours that the report shows in its own window.
    /// </summary>
    public class ScorecardReport : ReportBase
    {
        /// <summary>
        /// Built by RunReport and read by DisplayReport. It stays null until a run succeeds, and a
        /// failed run keeps the earlier table.
        /// </summary>
        private ReportTable table;

        public override string Id
        {
            get { return ReportTypeIds.ScorecardId; }
        }

        public override string ReportName
        {
            get { return "Scorecard"; }
        }

        public override bool BuiltInRenderer
        {
            get { return true; }
        }

        /// <summary>
        /// Returns an empty list; the scorecard's output is shown through DisplayReport instead.
        /// </summary>
        public override IEnumerable<string> SupportedRenderers
        {
            get { return new string[0]; }
        }

        /// <summary>
        /// Keeps the scores as a grid of one row per scored criterion and one column per project,
        /// and defines the run's one output.
        /// </summary>
        public override bool RunReport(Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> tasks, Dictionary<ExtractedTaskInformation, List<Score>> scores, object settings)
        {
            // FinalOutputs is reset before the checks, so a run without scores leaves it empty
            // rather than holding the previous run's output.
            FinalOutputs = new List<OutputDefinition>();
            if (scores == null || scores.Count == 0)
            {
                LastError = "There are no scores to show";
                return false;
            }

            // The key order fixed here serves both the column headers and each row's cells, so
            // cell n of a row belongs to column n+1; column 0 holds the criteria names.
            List<ExtractedTaskInformation> keys = scores.Keys.ToList();
            table = new ReportTable { Title = ReportName };
            table.Columns.Add("Criteria");
            table.Columns.AddRange(keys.Select(ProjectName));
            // Scores of all projects are pooled and grouped by FilterId, giving one row per
            // criterion in order of first appearance. The header is the CriteriaName of the
            // group's first score. Example: project A scores filters f1 and f2 and project B only
            // f2, which gives two rows, f1 then f2.
            foreach (IGrouping<string, Score> criterion in scores.Values.SelectMany(p => p).GroupBy(p => p.FilterId))
            {
                ReportRow row = new ReportRow { Header = criterion.First().CriteriaName };
                foreach (ExtractedTaskInformation key in keys)
                {
                    // A project without a score for this criterion gets a cell built from null
                    // (FirstOrDefault), as B does in row f1 of the example above.
                    row.Cells.Add(new ReportCell(scores[key].FirstOrDefault(p => p.FilterId == criterion.Key), null, key));
                }
                table.Rows.Add(row);
            }

            // One output for the whole run, named by the joined project names, with
            // HasOutputDisplay set.
            FinalOutputs.Add(new OutputDefinition
            {
                DisplayName = string.Join(", ", keys.Select(ProjectName)),
                SmallImageFile = "scorecard.png",
                HasOutputDisplay = true
            });
            return true;
        }

        public override bool DisplayReport()
        {
            // The table only exists after a successful RunReport.
            if (table == null)
            {
                LastError = "The scorecard has not been run";
                return false;
            }

            Window window = new Window
            {
                Title = ReportName,
                Width = 800,
                Height = 600,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = new ScrollViewer
                {
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    Content = ReportTableView.Build(table, null)
                }
            };
            // Show is non-modal, so the call returns at once and the window stays open on its own.
            window.Show();
            return true;
        }
    }

    /// <summary>
    /// The chosen criteria in order with their values per project, drawn by the renderers.
    /// </summary>
    public class CriteriaListReport : ReportBase
    {
        public override string Id
        {
            get { return ReportTypeIds.CriteriaListId; }
        }

        public override string ReportName
        {
            get { return "Criteria List"; }
        }
    }

    /// <summary>
    /// Row criteria × column criteria per project; a cell holds the tasks that match both.
    /// </summary>
    public class MatrixReport : ReportBase
    {
        public override string Id
        {
            get { return ReportTypeIds.MatrixId; }
        }

        public override string ReportName
        {
            get { return "Matrix"; }
        }

        protected override List<ReportTable> CreateTables(ReportOutput output)
        {
            // Rows are the scored items with a RowNumber above 0 and columns those with a
            // ColumnNumber above 0, each ordered by that number. An item with both numbers appears
            // on both axes, and one with neither is left out. One table is built per project key,
            // and its first column header is empty to sit above the row headers.
            List<ReportOutputItem> rows = ScoredItems(output).Where(p => p.RowNumber > 0).OrderBy(p => p.RowNumber).ToList();
            List<ReportOutputItem> columns = ScoredItems(output).Where(p => p.ColumnNumber > 0).OrderBy(p => p.ColumnNumber).ToList();
            List<ReportTable> tables = new List<ReportTable>();
            foreach (ExtractedTaskInformation key in output.ProjectKeys)
            {
                ReportTable table = new ReportTable { Title = ProjectName(key) };
                table.Columns.Add("");
                table.Columns.AddRange(columns.Select(p => p.Criteria.Name));
                foreach (ReportOutputItem row in rows)
                {
                    ReportRow tableRow = new ReportRow { Header = row.Criteria.Name };
                    foreach (ReportOutputItem column in columns)
                    {
                        // Each cell is the intersection of the row's and the column's matches for
                        // this project, and it carries the row's criteria.
                        tableRow.Cells.Add(new ReportCell(Intersect(row, column, key), row.Criteria, key));
                    }
                    table.Rows.Add(tableRow);
                }
                tables.Add(table);
            }
            return tables;
        }

        /// <summary>
        /// The project's tasks matched by both criteria, counted; null when either is unscored.
        /// </summary>
        private static Score Intersect(ReportOutputItem row, ReportOutputItem column, ExtractedTaskInformation key)
        {
            Score rowScore;
            Score columnScore;
            // If either criterion has no score for this project, the cell is null.
            if (!row.Score.TryGetValue(key, out rowScore) || !column.Score.TryGetValue(key, out columnScore))
            {
                return null;
            }

            // Example: the row matches a, b, c and the column matches b, c, d. The cell gets b and
            // c in the row's order, a Value and Numerator of 2, and the row's MatchedTasks whose
            // TaskId is b or c.
            HashSet<string> columnIds = new HashSet<string>(columnScore.MatchedIds);
            Score cell = new Score { FilterId = row.Criteria.FilterId, CriteriaName = row.Criteria.Name + " / " + column.Criteria.Name };
            cell.MatchedIds = rowScore.MatchedIds.Where(columnIds.Contains).ToList();
            HashSet<string> ids = new HashSet<string>(cell.MatchedIds);
            cell.MatchedTasks = rowScore.MatchedTasks.Where(p => ids.Contains(p.TaskId)).ToList();
            cell.Numerator = cell.MatchedIds.Count;
            cell.Value = cell.MatchedIds.Count;
            return cell;
        }
    }

    /// <summary>
    /// The criteria list with one overall score per project: the weighted mean of the grade
    /// points of its graded criteria, coloured by thresholds kept per report item.
    /// </summary>
    public class OverallScoreReport : ReportBase
    {
        /// <summary>
        /// The thresholds of all report items share this one file in Globals.AppDataPath, stored as
        /// a serialized List of OverallScoreSettings.
        /// </summary>
        private const string SettingsFileName = "overallscoresettings.xml";

        /// <summary>
        /// Holds the object last handed out by GetInitialSettings. The settings control edits this
        /// same object and SaveInitialSettings writes it, and every GetInitialSettings call
        /// replaces it with a freshly loaded one.
        /// </summary>
        private OverallScoreSettings settings;

        public override string Id
        {
            get { return ReportTypeIds.OverallScoreId; }
        }

        public override string ReportName
        {
            get { return "Overall Score"; }
        }

        /// <summary>
        /// The thresholds are set from the Global Score tab; the criteria list stays on the page.
        /// </summary>
        public override bool RequiresInitialSetup
        {
            get { return true; }
        }

        public override UserControl GetCustomReportSettingsControl(string reportItemId)
        {
            return new OverallScoreSettingsControl((OverallScoreSettings)GetInitialSettings(reportItemId));
        }

        /// <summary>
        /// The saved thresholds of the report item, or the defaults; the object SaveInitialSettings
        /// writes.
        /// </summary>
        public override object GetInitialSettings(string reportItemId)
        {
            // An item with no saved entry gets the defaults 80 and 50; if the file lists an item
            // twice, the first entry wins.
            settings = LoadSettings().FirstOrDefault(p => p.ReportItemId == reportItemId) ?? new OverallScoreSettings { ReportItemId = reportItemId };
            return settings;
        }

        public override bool SaveInitialSettings(string reportItemId)
        {
            // Without a prior GetInitialSettings call, the item's saved or default thresholds are
            // written back unchanged.
            if (settings == null)
            {
                GetInitialSettings(reportItemId);
            }
            // Equal thresholds pass: with both at 60, a score of 60 is yellow and anything above
            // it is green.
            if (settings.YellowThreshold > settings.GreenThreshold)
            {
                LastError = "The yellow threshold must not be above the green threshold";
                return false;
            }

            settings.ReportItemId = reportItemId;
            // The file is read again and the item's entries are replaced by this one. Other items'
            // thresholds are kept, and this item appears once.
            List<OverallScoreSettings> all = LoadSettings();
            all.RemoveAll(p => p.ReportItemId == reportItemId);
            all.Add(settings);
            try
            {
                using (StreamWriter writer = new StreamWriter(Path.Combine(Globals.AppDataPath, SettingsFileName)))
                {
                    new XmlSerializer(typeof(List<OverallScoreSettings>)).Serialize(writer, all);
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Only I/O and access errors are caught here; they land in LastError and nothing
                // is saved.
                LastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The project's overall score: grade points Green 100, Yellow 50, Red 0 averaged over the
        /// graded criteria, weighted by Weight when the criterion is Weighted (else 1). Green above
        /// the green threshold, yellow from the yellow threshold up to it, red below.
        /// </summary>
        public Score GetOverallScore(ReportOutput output, ExtractedTaskInformation key, OverallScoreSettings thresholds)
        {
            // Worked example with default thresholds: a green criterion of weight 2, a yellow of
            // weight 1 and an unweighted red give (2·100 + 1·50 + 1·0) / 4 = 62.5. That is yellow,
            // since 62.5 is at least 50 but not above 80.
            double points = 0;
            double weights = 0;
            foreach (ReportOutputItem item in ScoredItems(output))
            {
                Score score;
                // Criteria with no score for this project, or marked NotGraded, add neither points
                // nor weight.
                if (!item.Score.TryGetValue(key, out score) || score.Color == ScorecardColors.NotGraded)
                {
                    continue;
                }
                // Weight counts only when Weighted is set; a weight of 0 leaves the criterion out
                // in effect.
                double weight = item.Criteria.Weighted ? item.Criteria.Weight : 1;
                points += weight * (score.Color == ScorecardColors.Green ? 100 : score.Color == ScorecardColors.Yellow ? 50 : 0);
                weights += weight;
            }

            Score overall = new Score { CriteriaName = ReportName };
            // With no graded criteria, or weights summing to zero or less, there is no mean to
            // take, and no Value or Color is set.
            if (weights <= 0)
            {
                overall.DisplayText = "Not graded";
                overall.StatusText = "No graded criteria";
                return overall;
            }
            overall.Value = points / weights;
            // Green needs strictly more than GreenThreshold and yellow at least YellowThreshold.
            // At the defaults, 80 is yellow, 80.1 is green and 49.9 is red.
            overall.Color = overall.Value > thresholds.GreenThreshold ? ScorecardColors.Green
                : overall.Value >= thresholds.YellowThreshold ? ScorecardColors.Yellow : ScorecardColors.Red;
            return overall;
        }

        /// <summary>
        /// The criteria list of each project followed by its overall score.
        /// </summary>
        protected override List<ReportTable> CreateTables(ReportOutput output)
        {
            // Table i is paired with ProjectKeys[i] below, so the base tables are taken to follow
            // ProjectKeys order.
            List<ReportTable> tables = base.CreateTables(output);
            // This reloads the item's thresholds and replaces the settings field.
            OverallScoreSettings thresholds = (OverallScoreSettings)GetInitialSettings(output.ReportItemId);
            for (int i = 0; i < tables.Count; i++)
            {
                ReportRow row = new ReportRow { Header = ReportName };
                // The overall cell is built with no criteria and no project key.
                row.Cells.Add(new ReportCell(GetOverallScore(output, output.ProjectKeys[i], thresholds), null, null));
                tables[i].Rows.Add(row);
            }
            return tables;
        }

        private static List<OverallScoreSettings> LoadSettings()
        {
            string path = Path.Combine(Globals.AppDataPath, SettingsFileName);
            // No file yet means no saved thresholds, not an error.
            if (!File.Exists(path))
            {
                return new List<OverallScoreSettings>();
            }
            using (StreamReader reader = new StreamReader(path))
            {
                return (List<OverallScoreSettings>)new XmlSerializer(typeof(List<OverallScoreSettings>)).Deserialize(reader);
            }
        }
    }

    /// <summary>
    /// The overall score thresholds of one report item.
    /// </summary>
    public class OverallScoreSettings
    {
        /// <summary>
        /// Defaults: green above 80, yellow from 50.
        /// </summary>
        public OverallScoreSettings()
        {
            GreenThreshold = 80;
            YellowThreshold = 50;
        }

        public string ReportItemId { get; set; }

        public double GreenThreshold { get; set; }

        public double YellowThreshold { get; set; }
    }

    /// <summary>
    /// Edits the overall score thresholds in place: the settings in Tag, or those it was made
    /// with.
    /// </summary>
    public class OverallScoreSettingsControl : UserControl
    {
        /// <summary>
        /// Used when Tag holds no OverallScoreSettings at the time the control loads.
        /// </summary>
        private readonly OverallScoreSettings initialSettings;

        public OverallScoreSettingsControl(OverallScoreSettings settings)
        {
            initialSettings = settings;
            Loaded += OverallScoreSettingsControl_Loaded;
        }

        /// <summary>
        /// The content is rebuilt each time Loaded fires, from the values the settings hold at that
        /// moment.
        /// </summary>
        private void OverallScoreSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            OverallScoreSettings settings = Tag as OverallScoreSettings ?? initialSettings;
            StackPanel panel = new StackPanel { Margin = new Thickness(4) };
            panel.Children.Add(new TextBlock
            {
                Text = "The overall score is the weighted mean of the graded criteria\n(green 100, yellow 50, red 0 points).",
                Margin = new Thickness(0, 0, 0, 6)
            });
            // Edits go straight into the settings object, so there is no separate apply step;
            // SaveInitialSettings writes them when it holds the same object.
            panel.Children.Add(ThresholdLine("Green above:", settings.GreenThreshold, p => settings.GreenThreshold = p));
            panel.Children.Add(ThresholdLine("Yellow from:", settings.YellowThreshold, p => settings.YellowThreshold = p));
            Content = panel;
        }

        private static UIElement ThresholdLine(string label, double value, Action<double> apply)
        {
            TextBox box = new TextBox { Text = value.ToString(), Width = 60 };
            box.TextChanged += (sender, e) =>
            {
                double parsed;
                // Text that does not parse under the current culture leaves the last parsed value
                // in place; typing 8 and then 8x keeps 8.
                if (double.TryParse(box.Text, out parsed))
                {
                    apply(parsed);
                }
            };
            StackPanel line = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
            line.Children.Add(new TextBlock { Text = label, Width = 100, VerticalAlignment = VerticalAlignment.Center });
            line.Children.Add(box);
            return line;
        }
    }
}
