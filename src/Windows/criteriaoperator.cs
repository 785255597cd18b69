/*
 * Pairs a CriteriaOperatorType with the symbol text shown for it, so a combo box can display the
 * one and select by the other.
 */
namespace SPA.Windows
{
    public class CriteriaOperator
    {
        public SPACommon.CriteriaOperatorType OperatorType { get; set; }

        public string CriteriaOperatorText { get; set; }

        public CriteriaOperator(SPACommon.CriteriaOperatorType opType, string text)
        {
            this.OperatorType = opType;
            this.CriteriaOperatorText = text;
        }
    }
}
