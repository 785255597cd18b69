/*
 * Scores each criterion of a run against each extracted project. PerformScore orders the criteria
 * so that prerequisites come first, then for each project runs ScoreCriteria on each criterion. A
 * criterion's counts come from a plug-in, a task filter list or a custom filter. They are adjusted
 * for justification, turned into a value, graded into a colour by Grade, and then checked against
 * prerequisites already scored for that project. Tasks, Scores, HadError and LastError hold the
 * results of the latest PerformScore call and are replaced at its start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SPACommon;
using SPACommon.Objects;
using SPAInternal.Objects;

namespace SPAInternal
{
    /// <summary>
    /// Scores every criterion of a run for every extracted project.
    /// </summary>
    public class ScoringEngine
    {
        /// <summary>
        /// May be null. Every use checks for null first, so the engine can run without cancellation
        /// or progress reports.
        /// </summary>
        private readonly BackgroundWorkerEx worker;

        public ScoringEngine(BackgroundWorkerEx worker)
        {
            this.worker = worker;
            Tasks = new List<IBelrovelTask>();
            Scores = new Dictionary<ExtractedTaskInformation, Dictionary<string, Score>>();
            LastError = "";
        }

        public bool IsJustificationEnabled { get; set; }

        public bool HadError { get; private set; }

        public string LastError { get; private set; }

        /// <summary>
        /// Every scored task of every project.
        /// </summary>
        public List<IBelrovelTask> Tasks { get; private set; }

        /// <summary>
        /// The scores by project, then by criterion FilterId.
        /// </summary>
        public Dictionary<ExtractedTaskInformation, Dictionary<string, Score>> Scores { get; private set; }

        /// <summary>
        /// Builds a new dictionary on each read. Changing its lists does not change Scores.
        /// </summary>
        public Dictionary<ExtractedTaskInformation, List<Score>> ScoresByProject
        {
            get
            {
                Dictionary<ExtractedTaskInformation, List<Score>> byProject = new Dictionary<ExtractedTaskInformation, List<Score>>();
                foreach (KeyValuePair<ExtractedTaskInformation, Dictionary<string, Score>> pair in Scores)
                {
                    byProject.Add(pair.Key, new List<Score>(pair.Value.Values));
                }
                return byProject;
            }
        }

        /// <summary>
        /// Scores every criterion for every project. False only on a fatal error (HadError,
        /// LastError); a criterion's own problem goes into its Score. A cancelled run stops
        /// between criteria and returns true.
        /// </summary>
        public bool PerformScore(ScoringInputItems inputs)
        {
            // Clears the previous run's results so that a reused engine never mixes two runs.
            HadError = false;
            LastError = "";
            Tasks = new List<IBelrovelTask>();
            Scores = new Dictionary<ExtractedTaskInformation, Dictionary<string, Score>>();
            try
            {
                Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> projects = inputs.ExtractedTasksByProject ?? new Dictionary<ExtractedTaskInformation, List<IBelrovelTask>>();
                List<Criteria> criteriaList = inputs.CriteriaList ?? new List<Criteria>();
                foreach (List<IBelrovelTask> projectTasks in projects.Values)
                {
                    Tasks.AddRange(projectTasks ?? new List<IBelrovelTask>());
                }

                Dictionary<string, Criteria> byId = new Dictionary<string, Criteria>();
                // A repeated or null FilterId throws here. The catch below turns that into a false
                // return with LastError set.
                criteriaList.ForEach(c => byId.Add(c.FilterId, c));
                List<Criteria> ordered = new List<Criteria>();
                HashSet<string> visited = new HashSet<string>();
                // Each criterion appears once in ordered, after its prerequisites.
                // ApplyPrerequisites can then find a prerequisite's Score already in scored.
                criteriaList.ForEach(c => AddInPrerequisiteOrder(c, byId, visited, ordered));

                Dictionary<string, ISPACriteria> plugins = new Dictionary<string, ISPACriteria>();
                // Plug-ins are only loaded when some criterion needs one. The first plug-in found
                // for an id is kept.
                if (criteriaList.Any(c => c.ScoringSource == ScoringSource.SPACriteria))
                {
                    foreach (ISPACriteria plugin in SPAPluginLoader.Instance.GetPluginList<ISPACriteria>(typeof(ISPACriteria)))
                    {
                        if (!plugins.ContainsKey(plugin.id()))
                        {
                            plugins.Add(plugin.id(), plugin);
                        }
                    }
                }
                List<FilterItem> filters = inputs.SPAFilters;
                // The stored custom filters are only read when the caller supplied none and a
                // UserCriteria criterion needs them.
                if (filters == null && criteriaList.Any(c => c.ScoringSource == ScoringSource.UserCriteria))
                {
                    filters = new FilterItemManager().GetFilterItems();
                }

                // Math.Max keeps the divisor at one or more when there are no projects or
                // criteria. Progress is reported before done is increased. With 2 projects and 5
                // criteria, total is 10 and the reports run from 0 to 90.
                int total = Math.Max(1, projects.Count * ordered.Count);
                int done = 0;
                foreach (KeyValuePair<ExtractedTaskInformation, List<IBelrovelTask>> project in projects)
                {
                    Dictionary<string, Score> scored = new Dictionary<string, Score>();
                    foreach (Criteria criteria in ordered)
                    {
                        if (worker != null && worker.CancellationPending)
                        {
                            // Projects already finished stay in Scores. The partly scored current
                            // project is dropped.
                            return true;
                        }
                        if (worker != null && worker.WorkerReportsProgress)
                        {
                            worker.ReportProgress(done * 100 / total, new ScoringProgress { TaskName = criteria.Name });
                        }
                        done++;
                        Score score = ScoreCriteria(criteria, project.Value ?? new List<IBelrovelTask>(), plugins, filters);
                        ApplyPrerequisites(criteria, score, scored, byId);
                        scored.Add(criteria.FilterId, score);
                    }
                    // Stores the scores in the caller's criteria order rather than the
                    // prerequisite order. Every FilterId is present because ordered holds every
                    // criterion.
                    Scores.Add(project.Key, criteriaList.ToDictionary(c => c.FilterId, c => scored[c.FilterId]));
                }
                return true;
            }
            catch (Exception ex)
            {
                HadError = true;
                LastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Adds a criterion after its prerequisites (each once; a cycle is cut where it closes).
        /// </summary>
        private static void AddInPrerequisiteOrder(Criteria criteria, Dictionary<string, Criteria> byId, HashSet<string> visited, List<Criteria> ordered)
        {
            // The criterion is marked before its prerequisites are visited, so a cycle stops where
            // it closes. If A requires B and B requires A, starting from A gives B then A.
            if (!visited.Add(criteria.FilterId))
            {
                return;
            }
            foreach (PrerequisiteCriteriaItem item in criteria.PrerequisiteCriteria ?? new List<PrerequisiteCriteriaItem>())
            {
                Criteria prerequisite;
                // Prerequisites not in the run's criteria list are ignored here.
                // ApplyPrerequisites later treats them as not met.
                if (item.FilterId != null && byId.TryGetValue(item.FilterId, out prerequisite))
                {
                    AddInPrerequisiteOrder(prerequisite, byId, visited, ordered);
                }
            }
            ordered.Add(criteria);
        }

        /// <summary>
        /// One criterion on one project's tasks: counts by source, justification, value,
        /// zero denominator and grading.
        /// </summary>
        private Score ScoreCriteria(Criteria criteria, List<IBelrovelTask> tasks, Dictionary<string, ISPACriteria> plugins, List<FilterItem> filters)
        {
            Score score = new Score { FilterId = criteria.FilterId, CriteriaName = criteria.Name, StatusText = "", DisplayText = "" };
            List<IBelrovelTask> matched;
            int numerator;
            int denominator = 0;
            double? pluginValue = null;
            ScoreType scoreType = criteria.ScoreType;
            try
            {
                if (criteria.ScoringSource == ScoringSource.SPACriteria)
                {
                    ISPACriteria plugin;
                    if (criteria.CriteriaId == null || !plugins.TryGetValue(criteria.CriteriaId, out plugin))
                    {
                        // A missing plug-in becomes an error Score for this criterion only.
                        // Scoring of the other criteria goes on.
                        return Failed(score, "Criteria plug-in not found: " + criteria.CriteriaId);
                    }
                    // The criterion's own inputs are used when it has any. Otherwise the plug-in's
                    // defaults are used.
                    List<CriteriaInput> criteriaInputs = criteria.CriteriaInputs != null && criteria.CriteriaInputs.Count > 0 ? criteria.CriteriaInputs : plugin.GetInputs();
                    CriteriaResult result = plugin.Evaluate(tasks, criteriaInputs);
                    if (!String.IsNullOrEmpty(result.Error))
                    {
                        return Failed(score, result.Error);
                    }
                    // The plug-in's score type replaces the criterion's. It decides the value and
                    // format below.
                    scoreType = plugin.CriteriaScoreType();
                    matched = result.MatchedTasks ?? new List<IBelrovelTask>();
                    numerator = result.Numerator;
                    denominator = result.Denominator;
                    pluginValue = result.Value;
                }
                else
                {
                    Func<IBelrovelTask, bool> inNumerator = SourceFilter(criteria, filters, false);
                    matched = tasks.Where(inNumerator).ToList();
                    if (scoreType == ScoreType.Percent)
                    {
                        Func<IBelrovelTask, bool> inDenominator = SourceFilter(criteria, filters, true);
                        // For a percentage, the numerator keeps only tasks that also pass the
                        // denominator filter. With 10 tasks in the denominator and 3 of them in
                        // the numerator filter, the value becomes 30.
                        matched = matched.Where(inDenominator).ToList();
                        denominator = tasks.Count(inDenominator);
                    }
                    numerator = matched.Count;
                }
            }
            catch (Exception ex)
            {
                // Also catches the missing custom filter thrown by SourceFilter, which then shows
                // as an error Score.
                return Failed(score, ex.Message);
            }

            // Distinct drops repeated task entries from the listed tasks. The numerator still
            // counts them.
            foreach (IBelrovelTask task in matched.Distinct())
            {
                TaskInformation information = Information(task);
                score.MatchedTasks.Add(information);
                score.MatchedIds.Add(information.TaskId);
            }
            if (IsJustificationEnabled && criteria.AllowsJustification)
            {
                // A matched task counts as justified when its justification field, read as
                // invariant text, is not blank.
                List<IBelrovelTask> justified = matched.Where(t => !String.IsNullOrWhiteSpace(Convert.ToString(t.GetFieldValue(criteria.JustificationField), CultureInfo.InvariantCulture))).ToList();
                foreach (IBelrovelTask task in justified.Distinct())
                {
                    TaskInformation information = Information(task);
                    score.JustifiedTasks.Add(information);
                    score.JustifiedIds.Add(information.TaskId);
                }
                if (criteria.JustificationAffectsScoring)
                {
                    // Subtracts every justified entry and never goes below zero. A numerator of 5
                    // with 2 justified tasks becomes 3. When the plug-in supplies its own Value,
                    // only Numerator reflects this.
                    numerator = Math.Max(0, numerator - justified.Count);
                }
            }

            score.Numerator = numerator;
            score.Denominator = denominator;
            if (pluginValue.HasValue)
            {
                score.Value = pluginValue.Value;
            }
            else if (scoreType == ScoreType.Percent)
            {
                // With no denominator tasks the Score shows 0% and returns before Grade. Its
                // colour stays as the Score was created.
                if (denominator == 0)
                {
                    score.DisplayText = FormatValue(0, scoreType);
                    score.StatusText = "No tasks in the denominator";
                    return score;
                }
                score.Value = 100.0 * numerator / denominator;
            }
            else
            {
                score.Value = numerator;
            }

            score.Color = Grade(criteria, score.Value);
            score.DisplayText = FormatValue(score.Value, scoreType);
            // NotGraded only comes from a grading type that Grade does not handle.
            if (score.Color == ScorecardColors.NotGraded)
            {
                score.StatusText = "Not graded";
            }
            else if (criteria.Grading == GradingType.Compliant)
            {
                // Compliant grading shows a word instead of the number.
                score.DisplayText = score.Color == ScorecardColors.Green ? "Compliant" : "Non Compliant";
            }
            return score;
        }

        /// <summary>
        /// The task test of a Filters or UserCriteria criterion: its numerator filter, or with
        /// denominator true the filter the count is a percentage of.
        /// </summary>
        private static Func<IBelrovelTask, bool> SourceFilter(Criteria criteria, List<FilterItem> filters, bool denominator)
        {
            if (criteria.ScoringSource == ScoringSource.Filters)
            {
                string name = denominator ? criteria.AllFilterName : criteria.FilterName;
                // The criterion's filter name must be among the names in the task's own Filters
                // list.
                return t => t.Filters != null && t.Filters.Contains(name);
            }
            string id = denominator ? criteria.AllCustomFilterID : criteria.CustomFilterID;
            // UserCriteria filters are found by comparing the FilterItem ID as text with the
            // stored id.
            FilterItem filter = (filters ?? new List<FilterItem>()).FirstOrDefault(f => f.ID.ToString() == id);
            if (filter == null)
            {
                // Thrown rather than returning a filter that matches nothing. ScoreCriteria
                // catches it and reports it in the Score.
                throw new InvalidOperationException("Custom filter not found: " + id);
            }
            return filter.Matches;
        }

        /// <summary>
        /// Marks a Score not graded when a prerequisite is not met; a criterion's own error
        /// stays as it is.
        /// </summary>
        private static void ApplyPrerequisites(Criteria criteria, Score score, Dictionary<string, Score> scored, Dictionary<string, Criteria> byId)
        {
            // An error Score keeps its error text and colour. A prerequisite failure does not
            // overwrite them.
            if (score.HadError)
            {
                return;
            }
            foreach (PrerequisiteCriteriaItem item in criteria.PrerequisiteCriteria ?? new List<PrerequisiteCriteriaItem>())
            {
                // An empty id and the literal "NullFilterId" are skipped, so they never block
                // grading.
                if (String.IsNullOrEmpty(item.FilterId) || item.FilterId == "NullFilterId")
                {
                    continue;
                }
                Score prerequisite;
                // With IsEqual true, the prerequisite must have exactly ScoreCardColor. With
                // IsEqual false, it must have any other colour. A prerequisite with no Score for
                // this project counts as not met.
                bool met = scored.TryGetValue(item.FilterId, out prerequisite) && (prerequisite.Color == item.ScoreCardColor) == item.IsEqual;
                if (!met)
                {
                    Criteria named;
                    score.Color = ScorecardColors.NotGraded;
                    score.StatusText = "Prerequisite not met: " + (byId.TryGetValue(item.FilterId, out named) ? named.Name : item.FilterId);
                    if (criteria.Grading == GradingType.Compliant)
                    {
                        // Replaces the Compliant or Non Compliant text set by ScoreCriteria with
                        // the plain count.
                        score.DisplayText = FormatValue(score.Value, ScoreType.Count);
                    }
                    // Only the first unmet prerequisite is named in StatusText.
                    return;
                }
            }
        }

        /// <summary>
        /// The colour of a value by the criterion's grading.
        /// </summary>
        private static ScorecardColors Grade(Criteria criteria, double value)
        {
            // Any count of three or more gives three colours. Fewer gives two.
            bool threeColors = criteria.ScoreColorCount >= 3;
            switch (criteria.Grading)
            {
                case GradingType.HigherIsBetter:
                    if (threeColors)
                    {
                        // With LeftValue 50 and MiddleValue 80, a value of 45 is red, 80 is yellow
                        // and 81 is green.
                        return value < criteria.LeftValue ? ScorecardColors.Red : value <= criteria.MiddleValue ? ScorecardColors.Yellow : ScorecardColors.Green;
                    }
                    // Two colours use only MiddleValue. A value equal to it is red.
                    return value > criteria.MiddleValue ? ScorecardColors.Green : ScorecardColors.Red;
                case GradingType.LowerIsBetter:
                    if (threeColors)
                    {
                        // The mirror of HigherIsBetter: below LeftValue is green, up to
                        // MiddleValue is yellow, and above it is red.
                        return value < criteria.LeftValue ? ScorecardColors.Green : value <= criteria.MiddleValue ? ScorecardColors.Yellow : ScorecardColors.Red;
                    }
                    return value < criteria.MiddleValue ? ScorecardColors.Green : ScorecardColors.Red;
                case GradingType.Ideal:
                    // LeftValue is the target, MiddleValue the green tolerance and EndValue the
                    // extra yellow band. With target 10, tolerance 2 and band 3, a value of 11 is
                    // green, 14 is yellow and 16 is red.
                    double distance = Math.Abs(value - criteria.LeftValue);
                    if (distance <= criteria.MiddleValue)
                    {
                        return ScorecardColors.Green;
                    }
                    return threeColors && distance <= criteria.MiddleValue + criteria.EndValue ? ScorecardColors.Yellow : ScorecardColors.Red;
                case GradingType.Compliant:
                    // Any matched count above zero means non-compliant.
                    return value > 0 ? ScorecardColors.Red : ScorecardColors.Green;
                default:
                    return ScorecardColors.NotGraded;
            }
        }

        private static Score Failed(Score score, string error)
        {
            // HadError makes ApplyPrerequisites leave this Score untouched.
            score.HadError = true;
            score.StatusText = error;
            score.DisplayText = "Error";
            score.Color = ScorecardColors.NotGraded;
            return score;
        }

        private static TaskInformation Information(IBelrovelTask task)
        {
            // The id text is formatted the same way on any culture, so it can be compared with
            // other ids.
            return new TaskInformation { TaskId = task.UniqueID.ToString(CultureInfo.InvariantCulture), TaskName = task.Name };
        }

        private static string FormatValue(double value, ScoreType scoreType)
        {
            // Percentages keep one decimal (33.333 gives "33.3%") and counts keep two (2.5 gives
            // "2.5"). The current culture picks the decimal separator.
            return scoreType == ScoreType.Percent ? value.ToString("0.#") + "%" : value.ToString("0.##");
        }
    }
}
