using System;
using System.Collections.Generic;
using SPACommon;

namespace SPAInternal.Objects
{
    /// <summary>
    /// A custom filter: rows of field comparisons joined by And/Or.
    /// </summary>
    [Serializable]
    public class FilterItem
    {
        public FilterItem()
        {
            Items = new List<FilterItemDetails>();
        }

        public Guid ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// False for the built-in filters.
        /// </summary>
        public bool Editable { get; set; }

        public List<FilterItemDetails> Items { get; set; }

        /// <summary>
        /// Whether the task passes the filter: the rows folded left to right.
        /// </summary>
        public bool Matches(IBelrovelTask task)
        {
            throw new NotImplementedException("#3");
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// One row of a custom filter.
    /// </summary>
    [Serializable]
    public class FilterItemDetails
    {
        /// <summary>
        /// " ", "And", "Or" or null: how this row joins the rows before it.
        /// </summary>
        public string AndOr { get; set; }

        public string FieldName { get; set; }

        public ComparisonOperator Operator { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// The custom filters: the built-in ones and the user's, kept in filters.xml.
    /// </summary>
    public class FilterItemManager
    {
        public List<FilterItem> GetFilterItems()
        {
            throw new NotImplementedException("#3");
        }

        public FilterItem GetFilterItem(Guid id)
        {
            throw new NotImplementedException("#3");
        }

        public void SaveFilterItems(List<FilterItem> filterItems)
        {
            throw new NotImplementedException("#3");
        }
    }
}
