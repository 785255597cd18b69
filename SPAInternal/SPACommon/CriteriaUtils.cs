using System;

namespace SPACommon
{
    public static class CriteriaUtils
    {
        /// <summary>
        /// The input's field definition; without one, the field named by its value, or Text1 when
        /// the value names no field. Never null.
        /// </summary>
        public static CriteriaFieldDefinition GetFieldDefinition(CriteriaInput input)
        {
            if (input.FieldDef != null)
            {
                return input.FieldDef;
            }
            CriteriaFieldType fieldType;
            if (input.InputValue == null || !Enum.TryParse(input.InputValue.ToString(), out fieldType))
            {
                fieldType = CriteriaFieldType.Text1;
            }
            return new CriteriaFieldDefinition { Name = fieldType.ToString(), FieldType = fieldType };
        }

        /// <summary>
        /// Compares a task's field with a value given as text, parsed to the field's type; text
        /// compares without case. When the task has no value for the field or the text does not
        /// parse, the two are unequal: only NotEquals is true.
        /// </summary>
        public static bool Compare(IBelrovelTask task, string fieldName, ComparisonOperator op, string value)
        {
            Type type = BelrovelTaskBase.GetFieldType(fieldName);
            object actual = task.GetFieldValue(fieldName);
            object expected = value == null ? null : BelrovelTaskBase.ParseValue(type, value);
            if (actual == null || expected == null)
            {
                return op == ComparisonOperator.NotEquals;
            }
            int order = type == typeof(string) ? String.Compare((string)actual, (string)expected, StringComparison.InvariantCultureIgnoreCase)
                : ((IComparable)actual).CompareTo(expected);
            switch (op)
            {
                case ComparisonOperator.Equals: return order == 0;
                case ComparisonOperator.NotEquals: return order != 0;
                case ComparisonOperator.LessThan: return order < 0;
                case ComparisonOperator.GreaterThan: return order > 0;
                case ComparisonOperator.LessThanOrEqual: return order <= 0;
                default: return order >= 0;
            }
        }

        /// <summary>
        /// A prefilter operator ("=", "&lt;&gt;", "&lt;", "&gt;", "&lt;=", "&gt;=") as a ComparisonOperator.
        /// </summary>
        public static ComparisonOperator ToComparisonOperator(string op)
        {
            int index = Array.IndexOf(new[] { "=", "<>", "<", ">", "<=", ">=" }, (op ?? "").Trim());
            if (index < 0)
            {
                throw new ArgumentException("Unknown operator: " + op, "op");
            }
            return (ComparisonOperator)index;
        }

        public static ComparisonOperator ToComparisonOperator(CriteriaOperatorType op)
        {
            switch (op)
            {
                case CriteriaOperatorType.Equals: return ComparisonOperator.Equals;
                case CriteriaOperatorType.NotEquals: return ComparisonOperator.NotEquals;
                case CriteriaOperatorType.GreaterThan: return ComparisonOperator.GreaterThan;
                case CriteriaOperatorType.GreaterThanOrEqualTo: return ComparisonOperator.GreaterThanOrEqual;
                case CriteriaOperatorType.LessThan: return ComparisonOperator.LessThan;
                default: return ComparisonOperator.LessThanOrEqual;
            }
        }
    }
}
