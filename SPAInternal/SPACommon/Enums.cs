namespace SPACommon
{
    /// <summary>
    /// How a criterion parameter is edited in the criteria settings window.
    /// </summary>
    public enum CriteriaInputType
    {
        StandardText,
        Numeric,
        Integer,
        Date,
        CheckBox,
        CriteriaOperatorBox,
        CustomField,
        Information
    }

    /// <summary>
    /// Inputs with the Between sub type are edited together as a low and a high value.
    /// </summary>
    public enum CriteriaSubType
    {
        None,
        Between
    }

    /// <summary>
    /// The operator a criterion parameter compares with.
    /// </summary>
    public enum CriteriaOperatorType
    {
        Equals,
        NotEquals,
        GreaterThan,
        GreaterThanOrEqualTo,
        LessThan,
        LessThanOrEqualTo
    }

    /// <summary>
    /// The operator of a custom filter row, in the order the filter builder offers them.
    /// </summary>
    public enum ComparisonOperator
    {
        Equals,
        NotEquals,
        LessThan,
        GreaterThan,
        LessThanOrEqual,
        GreaterThanOrEqual
    }

    /// <summary>
    /// Where a criterion takes its tasks from. CustomFilter is another name for UserCriteria:
    /// both mean the program's own custom filters.
    /// </summary>
    public enum ScoringSource
    {
        SPACriteria,
        Filters,
        UserCriteria,
        CustomFilter = UserCriteria
    }

    /// <summary>
    /// A criterion's value is a task count or a percentage of a second set of tasks.
    /// </summary>
    public enum ScoreType
    {
        Count,
        Percent
    }

    /// <summary>
    /// How a criterion's value is turned into a colour.
    /// </summary>
    public enum GradingType
    {
        HigherIsBetter,
        LowerIsBetter,
        Ideal,
        Compliant,
        NoGrade
    }
}
