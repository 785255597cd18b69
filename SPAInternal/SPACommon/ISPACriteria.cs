using System.Collections.Generic;

namespace SPACommon
{
    /// <summary>
    /// A criteria plug-in: a check the library's criteria can be scored by.
    /// </summary>
    public interface ISPACriteria
    {
        string id();

        string CriteriaName();

        string Description();

        /// <summary>
        /// An absolute URI of the plug-in's help page, or empty.
        /// </summary>
        string GetHelpFile();

        bool HasInputs();

        /// <summary>
        /// A fresh list of the plug-in's parameters with their default values.
        /// </summary>
        List<CriteriaInput> GetInputs();

        ScoringStructure GetDefaultScoring();

        ScoreType CriteriaScoreType();

        /// <summary>
        /// Scores one project's prefiltered tasks with the criterion's inputs (positional, as
        /// GetInputs gives them).
        /// </summary>
        CriteriaResult Evaluate(List<IBelrovelTask> tasks, List<CriteriaInput> inputs);
    }

    /// <summary>
    /// What a criteria plug-in found: the tasks that match, the count they are a share of, and
    /// any error. Value, when set, is used as the criterion's value instead of the counts.
    /// </summary>
    public class CriteriaResult
    {
        public CriteriaResult()
        {
            MatchedTasks = new List<IBelrovelTask>();
        }

        public int Numerator { get; set; }

        public int Denominator { get; set; }

        public double? Value { get; set; }

        public List<IBelrovelTask> MatchedTasks { get; set; }

        public string Error { get; set; }
    }
}
