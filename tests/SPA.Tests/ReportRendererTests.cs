/*
 * Renders hand-built ReportOutput objects to HTML and checks the fragments written, and also
 * checks the overall-score and scorecard reports. Each instance makes a unique temp folder and
 * points Globals.AppDataPath at it. The renderer's default output folder and the saved
 * overall-score thresholds therefore land there, and Dispose deletes them. RenderToDefaultFolder
 * runs the renderer as default settings, Initialize, RenderOutput, DoOutputFile, then reads the
 * file back from the Reports subfolder. Project, Report, Item, Grade and Matched build the inputs:
 * one key per project, and per item a criterion plus one Score per project key.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;
using SPAInternal.Reports;
using Xunit;

namespace SPA.Tests
{
    public class ReportRendererTests : System.IDisposable
    {
        /// <summary>
        /// A Guid in N format gives a dash-free name that no other instance shares. The constructor
        /// creates the folder and Dispose deletes it with its contents.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "spa-reports-" + System.Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The same two key instances serve throughout as the report's ProjectKeys and as the keys
        /// of each item's Score dictionary.
        /// </summary>
        private readonly ExtractedTaskInformation alpha = Project("Alpha");
        private readonly ExtractedTaskInformation beta = Project("Beta");

        public ReportRendererTests()
        {
            Directory.CreateDirectory(folder);
            Globals.AppDataPath = folder;
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void HtmlFileHoldsEachCriterionValuePerProject()
        {
            ReportOutput report = Report(ReportTypeIds.CriteriaListId, alpha, beta);
            report.OutputItems.Add(Item("Logic", 0, 0, (alpha, Grade(3, ScorecardColors.Green)), (beta, Grade(40, ScorecardColors.Red))));
            report.OutputItems.Add(Item("Leads", 0, 0, (alpha, new Score { DisplayText = "Compliant", Color = ScorecardColors.Green }),
                (beta, new Score { DisplayText = "Non Compliant", Color = ScorecardColors.Red, StatusText = "2 leads" })));
            // Leads was added second but gets a lower SortOrder than Logic, whose SortOrder is
            // left unchanged. Its row must therefore come before Logic in each project's section.
            report.OutputItems[1].SortOrder = -1;

            string html = RenderToDefaultFolder(report);

            // Splitting on <h2> leaves the text before the first heading at index 0. The sections
            // for Alpha and Beta are at 1 and 2, in ProjectKeys order.
            string[] projects = html.Split("<h2>");
            Assert.StartsWith("Alpha</h2>", projects[1]);
            int leads = projects[1].IndexOf("<tr><th>Leads</th><td class=\"Green\">Compliant</td><td class=\"NotGraded\"></td></tr>");
            // Each row holds the criterion name, a cell classed by colour with the display text or
            // value, and a NotGraded cell with the status text. InRange from 0 also fails if the
            // Leads row is missing, since IndexOf then returns -1.
            Assert.InRange(leads, 0, projects[1].IndexOf("<tr><th>Logic</th><td class=\"Green\">3</td>"));
            Assert.StartsWith("Beta</h2>", projects[2]);
            Assert.Contains("<td class=\"Red\">40</td>", projects[2]);
            // A status text also becomes the title of the score cell.
            Assert.Contains("<td class=\"Red\" title=\"2 leads\">Non Compliant</td><td class=\"NotGraded\">2 leads</td>", projects[2]);
        }

        [Fact]
        public void HtmlMatrixCellCountsTasksMatchingRowAndColumn()
        {
            ReportOutput report = Report(ReportTypeIds.MatrixId, alpha);
            // Row 0 items are the column headers ordered by ColumnNumber (High Float, then Lags),
            // and column 0 items are the row headers. A cell counts the task ids that both items
            // matched. Logic {1,2,3} and High Float {2,3,4} share 2 and 3, giving 2, while Lags
            // {9} shares none, giving 0.
            report.OutputItems.Add(Item("Logic", 1, 0, (alpha, Matched("1", "2", "3"))));
            report.OutputItems.Add(Item("Lags", 0, 2, (alpha, Matched("9"))));
            report.OutputItems.Add(Item("High Float", 0, 1, (alpha, Matched("2", "3", "4"))));

            string html = RenderToDefaultFolder(report);

            Assert.Contains("<tr><th></th><th>High Float</th><th>Lags</th></tr>", html);
            Assert.Contains("<tr><th>Logic</th><td class=\"NotGraded\">2</td><td class=\"NotGraded\">0</td></tr>", html);
        }

        [Fact]
        public void HtmlFileDefaultsToReportsFolderAndRefusesAMissingFolder()
        {
            HtmlFileRenderer renderer = new HtmlFileRenderer();
            Dictionary<string, string> defaults = renderer.GetDefaultSettings(ReportTypeIds.CriteriaListId);
            // The default settings send output to a Reports folder under Globals.AppDataPath, here
            // the test's temp folder.
            Assert.Equal(Path.Combine(folder, "Reports"), defaults[HtmlFileRenderer.OutputFolderKey]);

            string missing = Path.Combine(folder, "missing");
            renderer.Initialize(new Dictionary<string, string> { { HtmlFileRenderer.OutputFolderKey, missing } });
            // Rendering succeeds even with a missing output folder. Only writing the file fails:
            // LastError names the folder, and the folder is not created.
            Assert.True(renderer.RenderOutput(Report(ReportTypeIds.CriteriaListId, alpha), new FinalReportOutputInformation()));
            Assert.False(renderer.DoOutputFile(renderer.FinalOutputs[0]));
            Assert.Contains(missing, renderer.LastError);
            Assert.False(Directory.Exists(missing));
        }

        /// <summary>
        /// The rows fix the grade points. With weights, 3 Green and 2 Yellow give 80 and 3 Green
        /// and 1 Yellow give 87.5, so Green is 100 and Yellow is 50; (0 + 50) / 2 = 25 shows Red is
        /// 0. NotGraded items are left out, so the first row gives (100 + 50 + 0) / 3 = 50. Its
        /// weights are ignored because Weighted is false; otherwise the result would be 70. With
        /// default thresholds, exactly 80 stays Yellow while 87.5 is Green.
        /// </summary>
        [Theory]
        [InlineData("Green,Yellow,Red,NotGraded", "3,1,1,1", false, 50, ScorecardColors.Yellow)]
        [InlineData("Green,Yellow", "3,2", true, 80, ScorecardColors.Yellow)]
        [InlineData("Green,Yellow", "3,1", true, 87.5, ScorecardColors.Green)]
        [InlineData("Red,Yellow", "1,1", false, 25, ScorecardColors.Red)]
        [InlineData("NotGraded", "1", false, 0, ScorecardColors.NotGraded)]
        public void OverallScoreIsTheWeightedMeanOfGradePoints(string colours, string weights, bool weighted, double expected, ScorecardColors expectedColour)
        {
            ReportOutput report = Report(ReportTypeIds.OverallScoreId, alpha);
            string[] weightList = weights.Split(',');
            foreach (var (colour, i) in colours.Split(',').Select((p, i) => (p, i)))
            {
                // Every item has the value 1, so any difference in the result comes from colour
                // and weight alone.
                ReportOutputItem item = Item("C" + i, 0, 0, (alpha, Grade(1, System.Enum.Parse<ScorecardColors>(colour))));
                item.Criteria.Weighted = weighted;
                item.Criteria.Weight = double.Parse(weightList[i]);
                report.OutputItems.Add(item);
            }

            Score overall = new OverallScoreReport().GetOverallScore(report, alpha, new OverallScoreSettings());

            Assert.Equal(expected, overall.Value);
            Assert.Equal(expectedColour, overall.Color);
        }

        [Fact]
        public void OverallScoreThresholdsAreKeptPerReportItemAndColourItsOutput()
        {
            OverallScoreReport setup = new OverallScoreReport();
            // GetInitialSettings returns the object this report keeps for the item id. The test
            // edits that object, and SaveInitialSettings stores its values for item-A only: a
            // fresh report still gives item-B the default GreenThreshold of 80.
            OverallScoreSettings settings = (OverallScoreSettings)setup.GetInitialSettings("item-A");
            settings.GreenThreshold = 40;
            settings.YellowThreshold = 20;
            Assert.True(setup.SaveInitialSettings("item-A"));
            Assert.Equal(80, ((OverallScoreSettings)new OverallScoreReport().GetInitialSettings("item-B")).GreenThreshold);

            ReportOutput report = Report(ReportTypeIds.OverallScoreId, alpha);
            report.ReportItemId = "item-A";
            report.OutputItems.Add(Item("Logic", 0, 0, (alpha, Grade(7, ScorecardColors.Yellow))));
            // A report whose ReportItemId is item-A uses the saved thresholds. Its one Yellow item
            // scores 50, which is above the green threshold of 40, so the cell is Green.
            Assert.Contains("<tr><th>Overall Score</th><td class=\"Green\">50</td></tr>", RenderToDefaultFolder(report));

            settings.YellowThreshold = 60;
            // A yellow threshold above the green one is refused, with a message in LastError.
            Assert.False(setup.SaveInitialSettings("item-A"));
            Assert.Contains("yellow threshold", setup.LastError);
        }

        [Fact]
        public void ScorecardRunReportDefinesOneOutputPerRun()
        {
            ScorecardReport scorecard = new ScorecardReport();
            Dictionary<ExtractedTaskInformation, List<Score>> scores = new Dictionary<ExtractedTaskInformation, List<Score>>
            {
                { alpha, new List<Score> { new Score { FilterId = "f1", CriteriaName = "Logic", Value = 3, Color = ScorecardColors.Green } } },
                { beta, new List<Score> { new Score { FilterId = "f1", CriteriaName = "Logic", Value = 9, Color = ScorecardColors.Red } } }
            };

            // One output covers all projects, and its display name joins their names with a comma
            // in the score dictionary's order.
            Assert.True(scorecard.RunReport(null, scores, null));
            OutputDefinition output = Assert.Single(scorecard.FinalOutputs);
            Assert.Equal("Alpha, Beta", output.DisplayName);
            Assert.Equal("scorecard.png", output.SmallImageFile);

            // With no scores the run fails, the earlier output is cleared and LastError is set.
            Assert.False(scorecard.RunReport(null, new Dictionary<ExtractedTaskInformation, List<Score>>(), null));
            Assert.Empty(scorecard.FinalOutputs);
            Assert.NotEmpty(scorecard.LastError);
        }

        /// <summary>
        /// Renders as ScoringPage does (default settings, RenderOutput, DoOutputFile) and reads
        /// the file back.
        /// </summary>
        private string RenderToDefaultFolder(ReportOutput report)
        {
            HtmlFileRenderer renderer = new HtmlFileRenderer();
            renderer.Initialize(renderer.GetDefaultSettings(report.ReportTypeId));
            Assert.True(renderer.RenderOutput(report, new FinalReportOutputInformation()));
            OutputDefinition output = Assert.Single(renderer.FinalOutputs);
            Assert.True(renderer.DoOutputFile(output));
            // OutputFileName is relative to the Reports folder under the test's temp folder.
            return File.ReadAllText(Path.Combine(folder, "Reports", output.OutputFileName));
        }

        private static ExtractedTaskInformation Project(string name)
        {
            return new ExtractedTaskInformation { TaskProviderId = "P", ProjectItemData = new ProjectItemData { Name = name, ProjectData = name + ".xml" } };
        }

        private static ReportOutput Report(string reportTypeId, params ExtractedTaskInformation[] keys)
        {
            return new ReportOutput { ReportName = "Site/Plan", ReportTypeId = reportTypeId, ProjectKeys = keys.ToList(), RunDate = new System.DateTime(2026, 1, 2, 3, 4, 5) };
        }

        private static ReportOutputItem Item(string name, int row, int column, params (ExtractedTaskInformation key, Score score)[] scores)
        {
            // The criterion's FilterId repeats its name, so each item in a report has its own id.
            // ToDictionary throws if the same project key is given twice.
            return new ReportOutputItem
            {
                RowNumber = row,
                ColumnNumber = column,
                Criteria = new Criteria { Name = name, FilterId = name },
                Score = new SerializableDictionary<ExtractedTaskInformation, Score>(scores.ToDictionary(p => p.key, p => p.score))
            };
        }

        private static Score Grade(double value, ScorecardColors colour)
        {
            return new Score { Value = value, Color = colour };
        }

        private static Score Matched(params string[] ids)
        {
            // Fills both MatchedIds and MatchedTasks with the same ids.
            return new Score { MatchedIds = ids.ToList(), MatchedTasks = ids.Select(p => new TaskInformation { TaskId = p }).ToList() };
        }
    }
}
