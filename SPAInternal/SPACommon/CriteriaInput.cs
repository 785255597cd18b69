using System;
using System.Xml.Serialization;

namespace SPACommon
{
    /// <summary>
    /// One parameter of a criteria plug-in. InputValue holds a string, double, int, DateTime, bool
    /// or CriteriaOperatorType and is written to the library file with its type.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(CriteriaOperatorType))]
    public class CriteriaInput
    {
        public string InputName { get; set; }

        public CriteriaInputType InputType { get; set; }

        public CriteriaSubType SubType { get; set; }

        public CriteriaFieldDefinition FieldDef { get; set; }

        public object InputValue { get; set; }

        /// <summary>
        /// A copy whose field definition is copied too, so editing one does not change the other.
        /// </summary>
        public CriteriaInput Clone()
        {
            CriteriaInput copy = (CriteriaInput)MemberwiseClone();
            if (FieldDef != null)
            {
                copy.FieldDef = new CriteriaFieldDefinition { Name = FieldDef.Name, FieldType = FieldDef.FieldType };
            }
            return copy;
        }
    }

    /// <summary>
    /// A task field by name; the name is a CriteriaFieldType member name.
    /// </summary>
    [Serializable]
    public class CriteriaFieldDefinition
    {
        public string Name { get; set; }

        public CriteriaFieldType FieldType { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The default scoring a criteria plug-in proposes for a new criterion.
    /// </summary>
    public class ScoringStructure
    {
        public double Left { get; set; }

        public double Middle { get; set; }

        public double Right { get; set; }

        public GradingType GradeType { get; set; }

        public int ColorCount { get; set; }
    }
}
