/*
 * Implements DCMA 14-point schedule checks as criteria plug-ins that score one project's task
 * list. Evaluate makes an empty result and hands it to the subclass's Check, which mostly picks
 * tasks or predecessor links and passes them to Count, so Denominator is every item tested and
 * Numerator those matching the check's test. The base class answers the plug-in's fixed facts from
 * constructor arguments and builds a default two-colour scoring from the grading type and
 * threshold each check supplies. Checks that compare dates with the status date leave the counts
 * at zero and set the result's Error when no task carries one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SPACommon;

namespace SPAInternal.Dcma
{
    /// <summary>
    /// The shared part of the built-in DCMA 14-point checks: the plug-in's fixed
    /// facts, its default two-colour scoring and the task tests the checks share.
    /// </summary>
    public abstract class DcmaCriteria : ISPACriteria
    {
        /// <summary>
        /// Each check supplies these once through its constructor; nothing changes them afterwards.
        /// </summary>
        private readonly string criteriaId;
        private readonly string name;
        private readonly string description;
        private readonly ScoreType scoreType;
        private readonly GradingType grading;
        private readonly double threshold;

        protected DcmaCriteria(string criteriaId, string name, string description, ScoreType scoreType, GradingType grading, double threshold)
        {
            this.criteriaId = criteriaId;
            this.name = name;
            this.description = description;
            this.scoreType = scoreType;
            this.grading = grading;
            this.threshold = threshold;
        }

        public string id()
        {
            return criteriaId;
        }

        public string CriteriaName()
        {
            return name;
        }

        public string Description()
        {
            return description;
        }

        public string GetHelpFile()
        {
            return "";
        }

        public virtual bool HasInputs()
        {
            return false;
        }

        public virtual List<CriteriaInput> GetInputs()
        {
            return new List<CriteriaInput>();
        }

        public ScoringStructure GetDefaultScoring()
        {
            // The threshold becomes the scoring's Middle: for example LogicCriteria passes 5 with
            // LowerIsBetter, so its two colours split at 5 percent.
            return new ScoringStructure { Middle = threshold, GradeType = grading, ColorCount = 2 };
        }

        public ScoreType CriteriaScoreType()
        {
            return scoreType;
        }

        public CriteriaResult Evaluate(List<IBelrovelTask> tasks, List<CriteriaInput> inputs)
        {
            // A new result starts with both counts at 0 and an empty MatchedTasks, which is what
            // is returned when a check stops early.
            CriteriaResult result = new CriteriaResult();
            Check(tasks, inputs, result);
            return result;
        }

        /// <summary>
        /// Fills the counts and matched tasks (a task once per item counted).
        /// </summary>
        protected abstract void Check(List<IBelrovelTask> tasks, List<CriteriaInput> inputs, CriteriaResult result);

        /// <summary>
        /// Every item counts in the denominator; those that match also in the numerator, with
        /// their task among the matched tasks.
        /// </summary>
        protected static void Count<T>(CriteriaResult result, IEnumerable<T> items, Func<T, bool> match, Func<T, IBelrovelTask> taskOf)
        {
            foreach (T item in items)
            {
                // The denominator grows before the test, so Numerator can never exceed it; items
                // are counted one by one, so a task with three matching links appears three times
                // in MatchedTasks.
                result.Denominator++;
                if (match(item))
                {
                    result.Numerator++;
                    result.MatchedTasks.Add(taskOf(item));
                }
            }
        }

        protected static List<TaskLink> LinksOf(IBelrovelTask task)
        {
            // A null link list counts as no links, so callers can count and iterate without null
            // checks.
            return task.PredecessorLinks ?? new List<TaskLink>();
        }

        /// <summary>
        /// The non-summary tasks not yet finished.
        /// </summary>
        protected static IEnumerable<IBelrovelTask> Incomplete(List<IBelrovelTask> tasks)
        {
            // A task is incomplete only when all three hold: not a summary, under 100 percent
            // complete and without an actual finish.
            return tasks.Where(t => !t.Summary && t.PercentComplete < 100 && !t.ActualFinish.HasValue);
        }

        /// <summary>
        /// The predecessor links of the incomplete tasks, each with the task it leads to.
        /// </summary>
        protected static IEnumerable<KeyValuePair<IBelrovelTask, TaskLink>> Links(List<IBelrovelTask> tasks)
        {
            // Each link is paired with the task whose predecessor list holds it, so link checks
            // report that task; links of finished or summary tasks are not included.
            return Incomplete(tasks).SelectMany(t => LinksOf(t).Select(l => new KeyValuePair<IBelrovelTask, TaskLink>(t, l)));
        }

        /// <summary>
        /// The day of the project's status date, or null (with the result's error set).
        /// </summary>
        protected static DateTime? StatusDate(List<IBelrovelTask> tasks, CriteriaResult result)
        {
            // Uses the first task that has a status date; the time of day is dropped so later
            // comparisons are by calendar day.
            DateTime? statusDate = tasks.Select(t => t.StatusDate).FirstOrDefault(d => d.HasValue);
            if (!statusDate.HasValue)
            {
                result.Error = "The project has no status date";
                return null;
            }
            return statusDate.Value.Date;
        }

        /// <summary>
        /// The input at index as a number, or the fallback when it is missing or unreadable.
        /// </summary>
        protected static double ReadNumber(List<CriteriaInput> inputs, int index, double fallback)
        {
            try
            {
                // InvariantCulture makes a text value of "1.5" read as 1.5 under any user locale;
                // null inputs, an index past the end or a null value give the fallback, as does
                // text that is not a number.
                return inputs != null && index < inputs.Count && inputs[index].InputValue != null ? Convert.ToDouble(inputs[index].InputValue, CultureInfo.InvariantCulture) : fallback;
            }
            catch (FormatException)
            {
                return fallback;
            }
        }

        protected static List<CriteriaInput> LimitInput(double days)
        {
            return new List<CriteriaInput> { new CriteriaInput { InputName = "Limit (working days)", InputType = CriteriaInputType.Numeric, InputValue = days } };
        }
    }

    public class LogicCriteria : DcmaCriteria
    {
        public LogicCriteria() : base("8CA4D690-5638-4E0C-A5AF-569547433598", "DCMA 01 Logic", "Incomplete tasks missing a predecessor or a successor.", ScoreType.Percent, GradingType.LowerIsBetter, 5)
        {
        }

        protected override void Check(List<IBelrovelTask> tasks, List<CriteriaInput> inputs, CriteriaResult result)
        {
            // Every UniqueID named as a predecessor by any task, complete or not, belongs to a
            // task that has a successor.
            HashSet<int> withSuccessor = new HashSet<int>(tasks.SelectMany(t => LinksOf(t)).Select(l => l.PredecessorUID));
            // Example: incomplete tasks A, B, C linked A to B to C; A has no predecessor links and
            // C's UniqueID is nobody's predecessor, so the result is 2 of 3.
            Count(result, Incomplete(tasks), t => LinksOf(t).Count == 0 || !withSuccessor.Contains(t.UniqueID), t => t);
        }
    }

    public class LeadsCriteria : DcmaCriteria
    {
        public LeadsCriteria() : base("9D9A1D43-D4A4-468B-9601-44BC0D40ABDF", "DCMA 02 Leads", "Links with a negative lag.", ScoreType.Count, GradingType.Compliant, 0)
        {
        }

        protected override void Check(List<IBelrovelTask> tasks, List<CriteriaInput> inputs, CriteriaResult result)
        {
            // Counted over the links of incomplete tasks; Count scoring is graded Compliant
            // against 0.
            Count(result, Links(tasks), l => l.Value.Lag < 0, l => l.Key);
        }
    }

    public class LagsCriteria : DcmaCriteria
    {
        public LagsCriteria() : base("C22F6EA6-EAEC-432D-B438-A596B937123D", "DCMA 03 Lags", "Links with a positive lag, as a share of all links.", ScoreType.Percent, GradingType.LowerIsBetter, 5)
        {
        }

        protected override void Check(List<IBelrovelTask> tasks, List<CriteriaInput> inputs, CriteriaResult result)
        {
            Count(result, Links(tasks), l => l.Value.Lag > 0, l => l.Key);
        }
    }

    public class RelationshipTypesCriteria : DcmaCriteria
    {
        public RelationshipTypesCriteria() : base("F757F616-E3A7-41E8-B3B4-ADAD06AE70C1", "DCMA 04 Relationship Types", "Finish-to-start links, as a share of all links.", ScoreType.Percent, GradingType.HigherIsBetter, 90)
        {
        }

        protected override void Check(List<IBelrovelTask> tasks, List<CriteriaInput> inputs, CriteriaResult result)
        {
            // Any type other than FS in any letter case, including null, is not counted, so the
            // numerator is the finish-to-start links and a higher share is better.
            Count(result, Links(tasks), l => String.Equals(l.Value.Type, "FS", StringComparison.OrdinalIgnoreCase), l => l.Key);
        }
    }

    public class HardConstraintsCriteria : DcmaCriteria
    {
        /// <summary>
        /// The lookup ignores case and is made after spaces are removed and any pj prefix is
        /// stripped by IsHard.
        /// </summary>
        private static readonly HashSet<string> hardConstraints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "MSO", "MFO", "SNLT", "FNLT", "MustStartOn", "MustFinishOn", "StartNoLaterThan", "FinishNoLaterThan", "2", "3", "5", "7"
        };

        public HardConstraintsCriteria() : base("B0841567-653C-4860-B2BC-605576450097", "DCMA 05 Hard Constraints", "Incomplete tasks with a must or no-later-than constraint.", ScoreType.Percent, GradingType.LowerIsBetter, 5)
        {
        }

        protected override void Check(List<IBelrovelTask> tasks, List<CriteriaInput> inputs, CriteriaResult result)
        {
            Count(result, Incomplete(tasks), t => IsHard(t.ConstraintType), t => t);
        }

        /// <summary>
        /// The constraint as a name ("Must Start On"), an abbreviation (MSO, pjMSO) or
        /// Microsoft Project's number.
        /// </summary>
        private static bool IsHard(string constraintType)
        {
            // Example: "Must Start On" becomes MustStartOn and "pjMSO" becomes MSO, both in the
            // set; a null constraint becomes an empty key, which is not.
            string key = (constraintType ?? "").Replace(" ", "");
            return hardConstraints.Contains(key.StartsWith("pj", StringComparison.OrdinalIgnoreCase) ? key.Substring(2) : key);
        }
    }

    /// <summary>
    /// A check of incomplete tasks whose measure is above a limit in working days, given as the
    /// check's one input (44 by default).
    /// </summary>
    public abstract class LimitCriteria : DcmaCriteria
    {
        /// <summary>
        /// Every limit check is a percentage, lower is better, with the default scoring split at 5.
        /// </summary>
        protected LimitCriteria(string criteriaId, string name, string description) : base(criteriaId, name, description, ScoreType.Percent, GradingType.LowerIsBetter, 5)
        {
        }

        public override bool HasInputs()
        {
            return true;
        }

        public override List<CriteriaInput> GetInputs()
        {
            return LimitInput(44);
        }

        protected abstract double Measure(IBelrovelTask task);

        protected override void Check(List<IBelrovelTask> tasks, List<CriteriaInput> inputs, CriteriaResult result)
        {
            // The limit is read from input 0 on each run and falls back to 44; the test is
            // strictly greater, so with limit 44 a measure of 50 counts and exactly 44 does not.
            double limit = ReadNumber(inputs, 0, 44);
            Count(result, Incomplete(tasks), t => Measure(t) > limit, t => t);
        }
    }

    public class HighFloatCriteria : LimitCriteria
    {
        public HighFloatCriteria() : base("C81BF851-5BEF-488D-BF4F-7853D482023B", "DCMA 06 High Float", "Incomplete tasks with total slack above the limit (44 working days).")
        {
        }

        protected override double Measure(IBelrovelTask task)
        {
            // Total slack is compared with the limit as it stands, with no unit conversion here.
            return task.TotalSlack;
        }
    }

    public class NegativeFloatCriteria : DcmaCriteria
    {
        public NegativeFloatCriteria() : base("2A3792F7-D806-41D3-81E2-BAC8D21C9376", "DCMA 07 Negative Float", "Incomplete tasks with negative total slack.", ScoreType.Count, GradingType.Compliant, 0)
        {
        }

        protected override void Check(List<IBelrovelTask> tasks, List<CriteriaInput> inputs, CriteriaResult result)
        {
            // Any incomplete task with total slack below zero counts, and zero slack does not.
            Count(result, Incomplete(tasks), t => t.TotalSlack < 0, t => t);
        }
    }

    public class HighDurationCriteria : LimitCriteria
    {
        public HighDurationCriteria() : base("0015B534-F860-4754-B61E-52FE8CFDD179", "DCMA 08 High Duration", "Incomplete tasks longer than the limit (44 working days).")
        {
        }

        protected override double Measure(IBelrovelTask task)
        {
            return task.Duration;
        }
    }

    public class InvalidDatesCriteria : DcmaCriteria
    {
        public InvalidDatesCriteria() : base("03374C81-543B-4731-B21B-A7AC77FE174E", "DCMA 09 Invalid Dates", "Tasks with actual dates after, or forecast dates before, the status date.", ScoreType.Count, GradingType.Compliant, 0)
        {
        }

        protected override void Check(List<IBelrovelTask> tasks, List<CriteriaInput> inputs, CriteriaResult result)
        {
            DateTime? statusDate = StatusDate(tasks, result);
            if (statusDate.HasValue)
            {
                DateTime day = statusDate.Value;
                // A non-summary task counts once if any of four holds: an actual start or finish
                // after the status day, or, while not started, a forecast start before it, or,
                // while not finished, a forecast finish before it; a missing date makes its
                // comparison false.
                Count(result, tasks.Where(t => !t.Summary), t => t.ActualStart?.Date > day || t.ActualFinish?.Date > day
                    || (!t.ActualStart.HasValue && t.Start?.Date < day) || (!t.ActualFinish.HasValue && t.Finish?.Date < day), t => t);
            }
        }
    }

    public class ResourcesCriteria : DcmaCriteria
    {
        public ResourcesCriteria() : base("6B50CB7D-8357-4509-B9EF-2157C24E37B0", "DCMA 10 Resources", "Incomplete tasks with work to do and no resource.", ScoreType.Count, GradingType.Compliant, 0)
        {
        }

        protected override void Check(List<IBelrovelTask> tasks, List<CriteriaInput> inputs, CriteriaResult result)
        {
            // Work to do means duration or remaining work above zero; resource names that are
            // null, empty or only spaces count as no resource.
            Count(result, Incomplete(tasks), t => (t.Duration > 0 || t.RemainingWork > 0) && String.IsNullOrWhiteSpace(t.ResourceNames), t => t);
        }
    }

    public class MissedTasksCriteria : DcmaCriteria
    {
        public MissedTasksCriteria() : base("3F318532-0759-4B1A-9D01-CE418CF258F8", "DCMA 11 Missed Tasks", "Tasks baselined to finish by the status date and not finished by then.", ScoreType.Percent, GradingType.LowerIsBetter, 5)
        {
        }

        protected override void Check(List<IBelrovelTask> tasks, List<CriteriaInput> inputs, CriteriaResult result)
        {
            DateTime? statusDate = StatusDate(tasks, result);
            if (statusDate.HasValue)
            {
                DateTime day = statusDate.Value;
                // Tasks without a baseline finish are left out, since the comparison with null is
                // false; the negated test counts a task with no actual finish, or one finished
                // after the day, as missed.
                Count(result, tasks.Where(t => !t.Summary && t.BaselineFinish?.Date <= day), t => !(t.ActualFinish?.Date <= day), t => t);
            }
        }
    }

    public class BaselineExecutionIndexCriteria : DcmaCriteria
    {
        public BaselineExecutionIndexCriteria() : base("E0020CEF-EF87-4DF0-A7BF-03EE602E8844", "DCMA 14 BEI", "Baseline execution index: tasks finished by the status date per task baselined to finish by then.", ScoreType.Percent, GradingType.HigherIsBetter, 95)
        {
        }

        protected override void Check(List<IBelrovelTask> tasks, List<CriteriaInput> inputs, CriteriaResult result)
        {
            DateTime? statusDate = StatusDate(tasks, result);
            if (statusDate.HasValue)
            {
                DateTime day = statusDate.Value;
                List<IBelrovelTask> work = tasks.Where(t => !t.Summary).ToList();
                // Numerator and denominator come from different sets: the denominator is tasks
                // baselined to finish by the day, while the numerator is every task finished by
                // then, baselined or not. Example: 10 tasks baselined by the day, 8 of them
                // finished, plus 1 finished that was baselined later, gives 9 of 10.
                result.Denominator = work.Count(t => t.BaselineFinish?.Date <= day);
                // This list replaces the one the result was created with, so the matched tasks are
                // exactly the finished ones.
                result.MatchedTasks = work.Where(t => t.ActualFinish?.Date <= day).ToList();
                result.Numerator = result.MatchedTasks.Count;
            }
        }
    }
}
