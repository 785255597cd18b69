/*
 * Criteria holds one library criterion's settings: where its tasks come from, how its value is
 * scored and graded, flags for which parts are visible or editable, its plug-in parameters and the
 * criteria that must be met first. Identity rests on FilterId alone, so instances with different
 * names or settings still count as one in a dictionary or hash set when their keys match. The copy
 * constructor keeps that key, so a copy equals its source. PrerequisiteCriteriaItem points to
 * another criterion by the same FilterId and says which ScorecardColors value it must or must not
 * have.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SPACommon.Objects
{
    /// <summary>
    /// A criterion of the library. FilterId is its key: two criteria are equal when their
    /// FilterIds are.
    /// </summary>
    [Serializable]
    public class Criteria
    {
        /// <summary>
        /// Text properties start empty rather than null, but FilterId, CriteriaId and
        /// CriteriaInputs stay null. Unset enums take their first member: Grading is HigherIsBetter
        /// and ScoreType is Count. Weight and the three scoring values start at 0.
        /// </summary>
        public Criteria()
        {
            Name = "";
            Description = "";
            Rationale = "";
            FixRecommendation = "";
            Formula = "";
            FilterName = "";
            AllFilterName = "";
            CustomFilterID = "";
            AllCustomFilterID = "";
            JustificationField = "Text1";
            ScoringSource = ScoringSource.SPACriteria;
            ScoreColorCount = 3;
            // A new criterion always has a list, but the setter or deserialization can still leave
            // it null. The copy constructor allows for that.
            PrerequisiteCriteria = new List<PrerequisiteCriteriaItem>();
            DescriptionVisible = true;
            ScoringVisible = true;
            GradingVisible = true;
            PrerequisitesVisible = true;
            CoachVisible = true;
            JustificationVisible = true;
            OverallScoreVisible = true;
            RemovableFromManager = true;
            DescriptionEditable = true;
        }

        /// <summary>
        /// A deep copy: prerequisites and inputs are copied too.
        /// </summary>
        public Criteria(Criteria source)
        {
            // Strings and value types are assigned directly. Because FilterId is carried over, the
            // copy is Equal to its source and has the same hash code.
            Name = source.Name;
            Description = source.Description;
            Rationale = source.Rationale;
            FixRecommendation = source.FixRecommendation;
            Formula = source.Formula;
            FilterId = source.FilterId;
            CriteriaId = source.CriteriaId;
            FilterName = source.FilterName;
            AllFilterName = source.AllFilterName;
            CustomFilterID = source.CustomFilterID;
            AllCustomFilterID = source.AllCustomFilterID;
            JustificationField = source.JustificationField;
            Weighted = source.Weighted;
            Weight = source.Weight;
            AllowsJustification = source.AllowsJustification;
            JustificationAffectsScoring = source.JustificationAffectsScoring;
            ReadOnly = source.ReadOnly;
            CountOnly = source.CountOnly;
            LeftValue = source.LeftValue;
            MiddleValue = source.MiddleValue;
            EndValue = source.EndValue;
            ScoreColorCount = source.ScoreColorCount;
            ScoringSource = source.ScoringSource;
            ScoreType = source.ScoreType;
            Grading = source.Grading;
            DescriptionVisible = source.DescriptionVisible;
            ScoringVisible = source.ScoringVisible;
            GradingVisible = source.GradingVisible;
            PrerequisitesVisible = source.PrerequisitesVisible;
            CoachVisible = source.CoachVisible;
            JustificationVisible = source.JustificationVisible;
            OverallScoreVisible = source.OverallScoreVisible;
            RemovableFromManager = source.RemovableFromManager;
            DescriptionEditable = source.DescriptionEditable;
            // Each prerequisite is rebuilt field by field, so editing the copy's list or items
            // leaves the source unchanged. A null source list becomes an empty list here.
            PrerequisiteCriteria = source.PrerequisiteCriteria == null ? new List<PrerequisiteCriteriaItem>()
                : source.PrerequisiteCriteria.Select(p => new PrerequisiteCriteriaItem { FilterId = p.FilterId, IsEqual = p.IsEqual, ScoreCardColor = p.ScoreCardColor }).ToList();
            // Unlike the prerequisites, a null input list stays null. Clone copies each field
            // definition, but the InputValue object itself is shared with the source.
            CriteriaInputs = source.CriteriaInputs == null ? null : source.CriteriaInputs.Select(p => p.Clone()).ToList();
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Rationale { get; set; }

        public string FixRecommendation { get; set; }

        public string Formula { get; set; }

        /// <summary>
        /// The criterion's key (a GUID string).
        /// </summary>
        public string FilterId { get; set; }

        /// <summary>
        /// The criteria plug-in's id, when ScoringSource is SPACriteria.
        /// </summary>
        public string CriteriaId { get; set; }

        /// <summary>
        /// The project filter counted (ScoringSource Filters).
        /// </summary>
        public string FilterName { get; set; }

        /// <summary>
        /// The project filter the count is a percentage of.
        /// </summary>
        public string AllFilterName { get; set; }

        /// <summary>
        /// The custom filter counted (ScoringSource UserCriteria), as FilterItem.ID text.
        /// </summary>
        public string CustomFilterID { get; set; }

        public string AllCustomFilterID { get; set; }

        public string JustificationField { get; set; }

        public bool Weighted { get; set; }

        public double Weight { get; set; }

        public bool AllowsJustification { get; set; }

        public bool JustificationAffectsScoring { get; set; }

        public bool ReadOnly { get; set; }

        public bool CountOnly { get; set; }

        public double LeftValue { get; set; }

        public double MiddleValue { get; set; }

        public double EndValue { get; set; }

        public int ScoreColorCount { get; set; }

        public ScoringSource ScoringSource { get; set; }

        public ScoreType ScoreType { get; set; }

        public GradingType Grading { get; set; }

        public bool DescriptionVisible { get; set; }

        public bool ScoringVisible { get; set; }

        public bool GradingVisible { get; set; }

        public bool PrerequisitesVisible { get; set; }

        public bool CoachVisible { get; set; }

        public bool JustificationVisible { get; set; }

        public bool OverallScoreVisible { get; set; }

        public bool RemovableFromManager { get; set; }

        public bool DescriptionEditable { get; set; }

        public List<PrerequisiteCriteriaItem> PrerequisiteCriteria { get; set; }

        /// <summary>
        /// The plug-in's parameters; null until they are set.
        /// </summary>
        public List<CriteriaInput> CriteriaInputs { get; set; }

        /// <summary>
        /// Only FilterId is compared, so criteria with different names are equal when their keys
        /// match. Two criteria whose FilterId is still null are also equal, because null == null
        /// holds for strings.
        /// </summary>
        public override bool Equals(object obj)
        {
            Criteria other = obj as Criteria;
            return other != null && other.FilterId == FilterId;
        }

        public override int GetHashCode()
        {
            // A null key hashes as the empty string, so this never throws and stays consistent
            // with Equals for two null keys. A null key and an empty key share a hash without
            // being equal, which hashing allows.
            return (FilterId ?? "").GetHashCode();
        }

        public override string ToString()
        {
            // This gives null when Name has been set to null.
            return Name;
        }
    }

    /// <summary>
    /// A criterion that must be met before another is graded: met when the prerequisite's colour
    /// being ScoreCardColor is what IsEqual says.
    /// </summary>
    [Serializable]
    public class PrerequisiteCriteriaItem
    {
        public PrerequisiteCriteriaItem()
        {
            // With these defaults, a new prerequisite is met when the other criterion is Red. With
            // IsEqual false and Green, it would be met by any colour but Green.
            IsEqual = true;
            ScoreCardColor = ScorecardColors.Red;
        }

        public string FilterId { get; set; }

        public bool IsEqual { get; set; }

        public ScorecardColors ScoreCardColor { get; set; }
    }

    /// <summary>
    /// NotGraded is a value of its own. A prerequisite with IsEqual false on Red is therefore also
    /// met by a criterion that was not graded.
    /// </summary>
    public enum ScorecardColors
    {
        Green,
        Yellow,
        Red,
        NotGraded
    }

    /// <summary>
    /// Passed to a renderer's RenderOutput; the renderer records where its outputs went.
    /// </summary>
    public class FinalReportOutputInformation
    {
        public FinalReportOutputInformation()
        {
            // The list starts empty, so a renderer can add its files without a null check.
            OutputFiles = new List<string>();
        }

        public List<string> OutputFiles { get; set; }
    }
}
