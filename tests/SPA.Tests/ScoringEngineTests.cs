/*
 * Runs ScoringEngine end to end and evaluates each DCMA-style check on a small fixed network.
 * Tasks carry the names of the project filters they belong to in Filters, so filter criteria count
 * tasks by name, while custom filters and plug-in criteria work from task fields. Run wraps the
 * usual sequence: a ScoringEngine on a BackgroundWorkerEx, then PerformScore, then the single
 * project's score map keyed by each criterion's FilterId. The class sets Globals.AppDataPath to a
 * temp folder per test, because one test saves custom filters to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;
using SPAInternal.Dcma;
using SPAInternal.Objects;
using Xunit;

namespace SPA.Tests
{
    [Collection("AppDataPath")]
    public class ScoringEngineTests : IDisposable
    {
        public ScoringEngineTests()
        {
            Globals.AppDataPath = Directory.CreateTempSubdirectory("spa-scoring-").FullName;
        }

        public void Dispose()
        {
            Directory.Delete(Globals.AppDataPath, true);
        }

        /// <summary>
        /// Filters holds the project filter names the task belongs to, and the task's name is T
        /// plus the uid.
        /// </summary>
        private static BelrovelTask Task(int uid, params string[] filters)
        {
            return new BelrovelTask { Name = "T" + uid, UniqueID = uid, Filters = filters.ToList() };
        }

        /// <summary>
        /// Without allFilter the criterion counts tasks in filter. With allFilter, ScoreType
        /// becomes Percent and allFilter names the denominator. Each call gets a new Guid as
        /// FilterId, which is the key of its score.
        /// </summary>
        private static Criteria Criterion(string name, string filter, string allFilter = null, GradingType grading = GradingType.NoGrade)
        {
            return new Criteria
            {
                FilterId = Guid.NewGuid().ToString(),
                Name = name,
                ScoringSource = ScoringSource.Filters,
                FilterName = filter,
                AllFilterName = allFilter ?? "",
                ScoreType = allFilter == null ? ScoreType.Count : ScoreType.Percent,
                Grading = grading
            };
        }

        private static ScoringInputItems Inputs(Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> projects, params Criteria[] criteria)
        {
            return new ScoringInputItems { ExtractedTasksByProject = projects, CriteriaList = criteria.ToList(), SPAFilters = new List<FilterItem>() };
        }

        private static Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> Project(params IBelrovelTask[] tasks)
        {
            return new Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> { { Key("P"), tasks.ToList() } };
        }

        private static ExtractedTaskInformation Key(string name)
        {
            return new ExtractedTaskInformation { TaskProviderId = "E42E8CE9-86BB-4E9A-9241-A5DA8D04CCD7", ProjectItemData = new ProjectItemData { Name = name } };
        }

        private static Dictionary<string, Score> Run(ScoringInputItems inputs, bool justification = false)
        {
            // LastError serves as the failure message, and Single requires the inputs to hold
            // exactly one project.
            ScoringEngine engine = new ScoringEngine(new BackgroundWorkerEx());
            engine.IsJustificationEnabled = justification;
            Assert.True(engine.PerformScore(inputs), engine.LastError);
            return engine.Scores.Values.Single();
        }

        [Fact]
        public void RunScoresEveryCriterionForEveryProjectWithProgress()
        {
            Criteria count = Criterion("Critical", "Critical");
            Criteria percent = Criterion("Critical share", "Critical", "Incomplete");
            ExtractedTaskInformation first = Key("A"), second = Key("B");
            Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> projects = new Dictionary<ExtractedTaskInformation, List<IBelrovelTask>>
            {
                { first, new List<IBelrovelTask> { Task(1, "Critical", "Incomplete"), Task(2, "Critical"), Task(3, "Incomplete"), Task(4) } },
                { second, new List<IBelrovelTask> { Task(5, "Incomplete") } }
            };
            BackgroundWorkerEx worker = new BackgroundWorkerEx { WorkerReportsProgress = true };
            List<string> progress = new List<string>();
            // Each report carries the name of the criterion being scored and the percentage done.
            worker.ProgressChanged += (s, e) => progress.Add(((ScoringProgress)e.UserState).TaskName + "@" + e.ProgressPercentage);
            ScoringEngine engine = new ScoringEngine(worker);

            // Tasks 1 and 2 are Critical, so the count is 2. For the share, tasks 1 and 3 are
            // Incomplete and form the denominator, and task 1 is also Critical, so 1 / 2 gives
            // 50%, matched by its UniqueID 1. Project B has no Critical task, so its count is 0.
            Assert.True(engine.PerformScore(Inputs(projects, count, percent)));

            Assert.False(engine.HadError);
            // Tasks gathers all five tasks of both projects, and the score maps keep the input's
            // project order with the same key instances.
            Assert.Equal(5, engine.Tasks.Count);
            Assert.Same(first, engine.Scores.Keys.First());
            Assert.Same(second, engine.ScoresByProject.Keys.Last());
            Score a = engine.Scores[first][count.FilterId], b = engine.Scores[first][percent.FilterId];
            Assert.Equal(new object[] { 2.0, 2, "2" }, new object[] { a.Value, a.Numerator, a.DisplayText });
            Assert.Equal(new object[] { 50.0, 1, 2, "50%" }, new object[] { b.Value, b.Numerator, b.Denominator, b.DisplayText });
            Assert.Equal(new[] { "1" }, b.MatchedIds);
            Assert.Equal(ScorecardColors.NotGraded, b.Color);
            Assert.Equal(0, engine.Scores[second][count.FilterId].Value);
            // There is one report before each criterion of each project: two criteria times two
            // projects, so the percentage rises in steps of 100 / 4 = 25, starting from 0.
            Assert.Equal(new[] { "Critical@0", "Critical share@25", "Critical@50", "Critical share@75" }, progress);
        }

        /// <summary>
        /// With three colours, HigherIsBetter gives Red below LeftValue, Yellow from LeftValue to
        /// MiddleValue inclusive, and Green above; LowerIsBetter mirrors this. With two colours
        /// LeftValue is ignored and MiddleValue alone splits: HigherIsBetter needs more than 3 for
        /// Green, LowerIsBetter less than 3. Ideal centres on LeftValue 5: 4 and 6 are Green, 2 and
        /// 8 Yellow and 9 Red, and with two colours 7 is already Red. Compliant is Green only at 0,
        /// and NoGrade shows the count.
        /// </summary>
        [Theory]
        [InlineData(GradingType.HigherIsBetter, 3, 2, 4, 0, 1, ScorecardColors.Red)]
        [InlineData(GradingType.HigherIsBetter, 3, 2, 4, 0, 2, ScorecardColors.Yellow)]
        [InlineData(GradingType.HigherIsBetter, 3, 2, 4, 0, 4, ScorecardColors.Yellow)]
        [InlineData(GradingType.HigherIsBetter, 3, 2, 4, 0, 5, ScorecardColors.Green)]
        [InlineData(GradingType.LowerIsBetter, 3, 2, 4, 0, 1, ScorecardColors.Green)]
        [InlineData(GradingType.LowerIsBetter, 3, 2, 4, 0, 2, ScorecardColors.Yellow)]
        [InlineData(GradingType.LowerIsBetter, 3, 2, 4, 0, 4, ScorecardColors.Yellow)]
        [InlineData(GradingType.LowerIsBetter, 3, 2, 4, 0, 5, ScorecardColors.Red)]
        [InlineData(GradingType.HigherIsBetter, 2, 9, 3, 0, 3, ScorecardColors.Red)]
        [InlineData(GradingType.HigherIsBetter, 2, 9, 3, 0, 4, ScorecardColors.Green)]
        [InlineData(GradingType.LowerIsBetter, 2, 0, 3, 0, 2, ScorecardColors.Green)]
        [InlineData(GradingType.LowerIsBetter, 2, 0, 3, 0, 3, ScorecardColors.Red)]
        [InlineData(GradingType.Ideal, 3, 5, 1, 2, 4, ScorecardColors.Green)]
        [InlineData(GradingType.Ideal, 3, 5, 1, 2, 6, ScorecardColors.Green)]
        [InlineData(GradingType.Ideal, 3, 5, 1, 2, 8, ScorecardColors.Yellow)]
        [InlineData(GradingType.Ideal, 3, 5, 1, 2, 2, ScorecardColors.Yellow)]
        [InlineData(GradingType.Ideal, 3, 5, 1, 2, 9, ScorecardColors.Red)]
        [InlineData(GradingType.Ideal, 2, 5, 1, 2, 7, ScorecardColors.Red)]
        [InlineData(GradingType.Compliant, 2, 0, 0, 0, 0, ScorecardColors.Green, "Compliant")]
        [InlineData(GradingType.Compliant, 2, 0, 0, 0, 1, ScorecardColors.Red, "Non Compliant")]
        [InlineData(GradingType.NoGrade, 3, 0, 1, 0, 5, ScorecardColors.NotGraded, "5")]
        public void GradingColoursAtAndAroundThresholds(GradingType grading, int colors, double left, double middle, double end, int count, ScorecardColors expected, string text = null)
        {
            Criteria criteria = Criterion("Graded", "F", null, grading);
            criteria.ScoreColorCount = colors;
            criteria.LeftValue = left;
            criteria.MiddleValue = middle;
            criteria.EndValue = end;
            // The extra task 99 is in no filter, so Value equals count.
            IBelrovelTask[] tasks = Enumerable.Range(1, count).Select(i => (IBelrovelTask)Task(i, "F")).Concat(new[] { Task(99) }).ToArray();

            Score score = Run(Inputs(Project(tasks), criteria))[criteria.FilterId];

            Assert.Equal(count, score.Value);
            Assert.Equal(expected, score.Color);
            if (text != null)
            {
                Assert.Equal(text, score.DisplayText);
            }
        }

        [Fact]
        public void EmptyDenominatorGivesZeroNotGraded()
        {
            // No task is in the filter None, so the denominator is 0. The value is 0 and the score
            // is NotGraded with a status text, even though the criterion has a grading.
            Criteria criteria = Criterion("Share", "F", "None", GradingType.HigherIsBetter);

            Score score = Run(Inputs(Project(Task(1, "F")), criteria))[criteria.FilterId];

            Assert.Equal(new object[] { 0.0, 0, ScorecardColors.NotGraded, "No tasks in the denominator" }, new object[] { score.Value, score.Denominator, score.Color, score.StatusText });
        }

        [Theory]
        [InlineData(false, ScorecardColors.Red, "")]
        [InlineData(true, ScorecardColors.NotGraded, "Prerequisite not met: Clean")]
        public void PrerequisiteIsScoredFirstAndGatesGrading(bool broken, ScorecardColors expected, string status)
        {
            Criteria prerequisite = Criterion("Clean", "Bad", null, GradingType.Compliant);
            Criteria dependent = Criterion("Dependent", "F", null, GradingType.Compliant);
            // The dependent requires its prerequisite's colour to equal Green. It is listed first,
            // and the key order asserted below shows that the score map still follows the input
            // order.
            dependent.PrerequisiteCriteria.Add(new PrerequisiteCriteriaItem { FilterId = prerequisite.FilterId, IsEqual = true, ScoreCardColor = ScorecardColors.Green });

            // Task 2 is Bad only in the broken case. Otherwise Clean counts 0 Bad tasks and is
            // Green, and the dependent is graded normally: its one task in F makes it Non
            // Compliant, so Red. When Clean is Red, the dependent is still counted as 1 but stays
            // NotGraded, with the prerequisite named in StatusText.
            Dictionary<string, Score> scores = Run(Inputs(Project(Task(1, "F"), Task(2, broken ? "Bad" : "Good")), dependent, prerequisite));

            Assert.Equal(new[] { dependent.FilterId, prerequisite.FilterId }, scores.Keys);
            Assert.Equal(expected, scores[dependent.FilterId].Color);
            Assert.Equal(status, scores[dependent.FilterId].StatusText);
            Assert.Equal(1, scores[dependent.FilterId].Value);
        }

        [Theory]
        [InlineData(true, true, 1, 1)]
        [InlineData(true, false, 2, 1)]
        [InlineData(false, true, 2, 0)]
        public void JustifiedTasksAreListedAndLeftOutWhenTheyAffectScoring(bool enabled, bool affects, int numerator, int justified)
        {
            // A percentage of F over F, with Text5 as the justification field; task 1 has a
            // justification and task 2 does not.
            Criteria criteria = Criterion("Justified", "F", "F");
            criteria.AllowsJustification = true;
            criteria.JustificationAffectsScoring = affects;
            criteria.JustificationField = "Text5";
            BelrovelTask explained = Task(1, "F");
            explained.SetFieldValue("Text5", "Approved by the owner");

            // With justification enabled and affecting scoring, task 1 leaves the numerator, so 1
            // of 2 gives 50. When justification does not affect scoring, the numerator stays 2 but
            // task 1 is still listed; when it is disabled, nothing is listed. Both tasks stay in
            // MatchedIds and the denominator stays 2, as the 50-per-task value shows.
            Score score = Run(Inputs(Project(explained, Task(2, "F")), criteria), enabled)[criteria.FilterId];

            Assert.Equal(numerator, score.Numerator);
            Assert.Equal(50.0 * numerator, score.Value);
            Assert.Equal(2, score.MatchedIds.Count);
            Assert.Equal(justified, score.JustifiedIds.Count);
        }

        /// <summary>
        /// Builds a criterion from a plug-in's default scoring, with pluginId as CriteriaId. An id
        /// that no plug-in has gives a criterion that cannot be resolved.
        /// </summary>
        private static Criteria FromPlugin(string pluginId, ISPACriteria plugin)
        {
            ScoringStructure defaults = plugin.GetDefaultScoring();
            return new Criteria
            {
                FilterId = Guid.NewGuid().ToString(),
                Name = plugin.CriteriaName(),
                CriteriaId = pluginId,
                Grading = defaults.GradeType,
                MiddleValue = defaults.Middle,
                ScoreColorCount = defaults.ColorCount,
                ScoreType = plugin.CriteriaScoreType()
            };
        }

        [Fact]
        public void SavedCustomFiltersAndPluginsScoreThroughTheEngine()
        {
            FilterItem longTasks = new FilterItem { ID = Guid.NewGuid(), Name = "Long", Editable = true };
            longTasks.Items.Add(new FilterItemDetails { FieldName = "Duration", Operator = ComparisonOperator.GreaterThan, Value = "12" });
            // Saved to the temp folder only. SPAFilters is set to null below, so the engine has to
            // find Long among the saved filters.
            new FilterItemManager().SaveFilterItems(new List<FilterItem> { longTasks });
            Criteria customCount = new Criteria { FilterId = "c1", Name = "Long", ScoringSource = ScoringSource.UserCriteria, CustomFilterID = longTasks.ID.ToString(), Grading = GradingType.NoGrade };
            // Copies customCount and turns it into a percentage over the AllTasks filter id also
            // used in FoundationTests.
            Criteria customPercent = new Criteria(customCount) { FilterId = "c2", ScoreType = ScoreType.Percent, AllCustomFilterID = "767fb41b-2aeb-4d03-a847-312ce46639a6" };
            Criteria logic = FromPlugin(new LogicCriteria().id(), new LogicCriteria());
            Criteria leads = FromPlugin(new LeadsCriteria().id(), new LeadsCriteria());
            Criteria duration = FromPlugin(new HighDurationCriteria().id(), new HighDurationCriteria());
            // Raises the plug-in's first input to 60, above every non-summary duration in the
            // network.
            duration.CriteriaInputs = new List<CriteriaInput> { new CriteriaInput { InputValue = 60.0 } };
            Criteria unknown = FromPlugin("no-such-plug-in", new LogicCriteria());
            ScoringInputItems inputs = Inputs(Project(Network().ToArray()), customCount, customPercent, logic, leads, duration, unknown);
            inputs.SPAFilters = null;

            Dictionary<string, Score> scores = Run(inputs);

            // The durations over 12 are 90, 15, 20 and 55, the summary included, giving 4. The
            // AllTasks denominator takes all six tasks, so c2 is 4 of 6.
            Assert.Equal(new object[] { 4.0, 4 }, new object[] { scores["c1"].Value, scores["c1"].Numerator });
            Assert.Equal(new object[] { 4, 6 }, new object[] { scores["c2"].Numerator, scores["c2"].Denominator });
            Assert.Equal(new object[] { 1, 3, ScorecardColors.Red, "5" }, new object[] { scores[logic.FilterId].Numerator, scores[logic.FilterId].Denominator, scores[logic.FilterId].Color, scores[logic.FilterId].MatchedIds.Single() });
            Assert.Equal(new object[] { 1.0, "Non Compliant" }, new object[] { scores[leads.FilterId].Value, scores[leads.FilterId].DisplayText });
            Assert.Equal(new object[] { 0.0, ScorecardColors.Green }, new object[] { scores[duration.FilterId].Value, scores[duration.FilterId].Color });
            // The unknown plug-in marks only its own score as failed, and Run has already asserted
            // that PerformScore succeeded overall.
            Assert.True(scores[unknown.FilterId].HadError);
            Assert.Equal("Criteria plug-in not found: no-such-plug-in", scores[unknown.FilterId].StatusText);
        }

        [Fact]
        public void CancellationPendingStopsTheRunAndTheWorkerCompletesCancelled()
        {
            BackgroundWorkerEx worker = new BackgroundWorkerEx { WorkerSupportsCancellation = true };
            ScoringEngine engine = new ScoringEngine(worker);
            bool returned = false;
            bool? cancelled = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            worker.DoWork += (s, e) =>
            {
                // Cancellation is requested before PerformScore starts. The engine scores neither
                // of its two criteria, yet still returns true, with no error and no scores.
                worker.CancelAsync();
                returned = engine.PerformScore(Inputs(Project(Task(1, "F")), Criterion("One", "F"), Criterion("Two", "F")));
            };
            // The DoWork handler never sets e.Cancel, so Cancelled being true shows that the
            // engine or BackgroundWorkerEx marks the run cancelled.
            worker.RunWorkerCompleted += (s, e) => { cancelled = e.Cancelled; done.Set(); };

            // RunWorkerAsync returns at once, so this Wait covers only starting the worker. The
            // test actually waits on done, which RunWorkerCompleted sets, for at most ten seconds.
            System.Threading.Tasks.Task.Run(() => worker.RunWorkerAsync()).Wait();

            Assert.True(done.Wait(10000));
            Assert.True(cancelled);
            Assert.True(returned);
            Assert.False(engine.HadError);
            Assert.Empty(engine.Scores);
        }

        /// <summary>
        /// A small network, status date 2 March 2026: T2 finished, T3 in progress and late, T4 and
        /// T5 not started, T6 finished after the status date; the summary must count nowhere.
        /// </summary>
        private static List<IBelrovelTask> Network()
        {
            DateTime statusDate = new DateTime(2026, 3, 2);
            // Returns DateTime? so the values fit the nullable date fields.
            Func<int, int, DateTime?> day = (m, d) => new DateTime(2026, m, d);
            List<BelrovelTask> tasks = new List<BelrovelTask>
            {
                new BelrovelTask { UniqueID = 1, Name = "Summary", Summary = true, Start = day(2, 1), BaselineFinish = day(2, 1), Duration = 90 },
                new BelrovelTask { UniqueID = 2, Name = "Done", ActualStart = day(2, 2), ActualFinish = day(2, 20), PercentComplete = 100, Start = day(2, 2), Finish = day(2, 20), BaselineFinish = day(2, 20), Duration = 15, ResourceNames = "Ann" },
                new BelrovelTask { UniqueID = 3, Name = "Late", ActualStart = day(2, 23), PercentComplete = 50, Start = day(2, 23), Finish = day(3, 20), BaselineFinish = day(2, 27), Duration = 20, TotalSlack = 50, ResourceNames = "Bob", ConstraintType = "As Soon As Possible" },
                new BelrovelTask { UniqueID = 4, Name = "Long", Start = day(3, 5), Finish = day(5, 20), BaselineFinish = day(4, 30), Duration = 55, TotalSlack = -2, ConstraintType = "Must Finish On" },
                new BelrovelTask { UniqueID = 5, Name = "End", Start = day(2, 25), Finish = day(3, 10), BaselineFinish = day(3, 1), Duration = 10, ResourceNames = "Cy", ConstraintType = "SNET" },
                new BelrovelTask { UniqueID = 6, Name = "Overrun", ActualStart = day(2, 20), ActualFinish = day(3, 4), PercentComplete = 100, Start = day(2, 20), Finish = day(3, 4), BaselineFinish = day(2, 25), Duration = 8, ResourceNames = "Di" }
            };
            // The list index is UniqueID minus 1. The links are: Done -> Late finish-to-start,
            // Late -> Long start-to-start with lag -1, Late -> End finish-to-start with lag 2,
            // Long -> End finish-to-finish, and Done -> Overrun.
            tasks[2].PredecessorLinks.Add(new TaskLink { PredecessorUID = 2, Type = "FS" });
            tasks[3].PredecessorLinks.Add(new TaskLink { PredecessorUID = 3, Type = "SS", Lag = -1 });
            tasks[4].PredecessorLinks.Add(new TaskLink { PredecessorUID = 3, Type = "FS", Lag = 2 });
            tasks[4].PredecessorLinks.Add(new TaskLink { PredecessorUID = 4, Type = "FF" });
            tasks[5].PredecessorLinks.Add(new TaskLink { PredecessorUID = 2, Type = "FS" });
            // Every task, the summary included, gets the same status date.
            tasks.ForEach(t => t.StatusDate = statusDate);
            return tasks.Cast<IBelrovelTask>().ToList();
        }

        /// <summary>
        /// Traced from Network: Long (4) has the negative lag, the slack of -2, Must Finish On, a
        /// 55-day duration and no resources. End (5) has the positive lag and, being unfinished, no
        /// successor. Late (3) has the total slack of 50. A limit of 60 leaves nothing over it. The
        /// string "20" is accepted, and since 55 is the only non-summary duration over 20, it still
        /// matches only Long.
        /// </summary>
        [Theory]
        [InlineData(typeof(LogicCriteria), null, 1, 3, "5")]
        [InlineData(typeof(LeadsCriteria), null, 1, 4, "4")]
        [InlineData(typeof(LagsCriteria), null, 1, 4, "5")]
        [InlineData(typeof(RelationshipTypesCriteria), null, 2, 4, "3,5")]
        [InlineData(typeof(HardConstraintsCriteria), null, 1, 3, "4")]
        [InlineData(typeof(HighFloatCriteria), null, 1, 3, "3")]
        [InlineData(typeof(HighFloatCriteria), 60.0, 0, 3, "")]
        [InlineData(typeof(NegativeFloatCriteria), null, 1, 3, "4")]
        [InlineData(typeof(HighDurationCriteria), null, 1, 3, "4")]
        [InlineData(typeof(HighDurationCriteria), "20", 1, 3, "4")]
        [InlineData(typeof(HighDurationCriteria), 60.0, 0, 3, "")]
        [InlineData(typeof(InvalidDatesCriteria), null, 2, 5, "5,6")]
        [InlineData(typeof(ResourcesCriteria), null, 1, 3, "4")]
        [InlineData(typeof(MissedTasksCriteria), null, 3, 4, "3,5,6")]
        [InlineData(typeof(BaselineExecutionIndexCriteria), null, 1, 4, "2")]
        public void DcmaCheckOnASmallNetwork(Type check, object limit, int numerator, int denominator, string matched)
        {
            ISPACriteria criteria = (ISPACriteria)Activator.CreateInstance(check);
            List<CriteriaInput> inputs = criteria.GetInputs();
            if (limit != null)
            {
                // limit is an object, so either a double or a string can replace the first input's
                // value.
                inputs[0].InputValue = limit;
            }

            // InvalidDates flags End, which is planned to start before the status date but has no
            // actual start, and Overrun, which finished after the status date. Of the four tasks
            // with a baseline finish by 2 March, Late, End and Overrun finished later, and only
            // Done counts for the baseline execution index.
            CriteriaResult result = criteria.Evaluate(Network(), inputs);

            Assert.Null(result.Error);
            Assert.Equal(numerator, result.Numerator);
            Assert.Equal(denominator, result.Denominator);
            Assert.Equal(matched, string.Join(",", result.MatchedTasks.Select(t => t.UniqueID)));
        }

        [Fact]
        public void StatusDateChecksReportAnErrorWithoutOne()
        {
            List<IBelrovelTask> tasks = Network();
            // Clearing the status date on every task makes the missed-tasks check return an error
            // instead of a result, even with null inputs.
            tasks.ForEach(t => ((BelrovelTask)t).StatusDate = null);

            Assert.Equal("The project has no status date", new MissedTasksCriteria().Evaluate(tasks, null).Error);
        }
    }
}
