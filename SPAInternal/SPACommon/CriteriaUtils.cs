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
        /// compares without case.
        /// </summary>
        public static bool Compare(IBelrovelTask task, string fieldName, ComparisonOperator op, string value)
        {
            throw new NotImplementedException("#3");
        }

        /// <summary>
        /// A prefilter operator ("=", "&lt;&gt;", "&lt;", "&gt;", "&lt;=", "&gt;=") as a ComparisonOperator.
        /// </summary>
        public static ComparisonOperator ToComparisonOperator(string op)
        {
            throw new NotImplementedException("#3");
        }

        public static ComparisonOperator ToComparisonOperator(CriteriaOperatorType op)
        {
            throw new NotImplementedException("#3");
        }
    }
}
