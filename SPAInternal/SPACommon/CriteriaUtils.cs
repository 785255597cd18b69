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
    }
}
