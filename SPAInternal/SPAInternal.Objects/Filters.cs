using System;
using System.Collections.Generic;
using System.Linq;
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
        /// Whether the task passes the filter: the rows folded left to right. The first row's
        /// And/Or is ignored, a blank one means And; a filter without rows passes every task.
        /// </summary>
        public bool Matches(IBelrovelTask task)
        {
            bool result = true;
            for (int i = 0; i < Items.Count; i++)
            {
                FilterItemDetails row = Items[i];
                bool match = CriteriaUtils.Compare(task, row.FieldName, row.Operator, row.Value);
                if (i == 0)
                {
                    result = match;
                }
                else if (String.Equals((row.AndOr ?? "").Trim(), "Or", StringComparison.OrdinalIgnoreCase))
                {
                    result = result || match;
                }
                else
                {
                    result = result && match;
                }
            }
            return result;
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
        private const string FileName = "filters.xml";

        /// <summary>
        /// The built-in filters, then the saved ones.
        /// </summary>
        public List<FilterItem> GetFilterItems()
        {
            List<FilterItem> items = new List<FilterItem>
            {
                BuiltIn("767fb41b-2aeb-4d03-a847-312ce46639a6", "All Tasks"),
                BuiltIn("6758c72d-fc77-4a35-b426-51c3d18b1b17", "Non-Summary Tasks", "Summary", ComparisonOperator.NotEquals, "true"),
                BuiltIn("8b463424-175c-4b51-93ad-8237d5eec21f", "Incomplete Tasks", "PercentComplete", ComparisonOperator.NotEquals, "100"),
                BuiltIn("c67359a7-e7a2-4b73-824a-93121d2bacaa", "Completed Tasks", "PercentComplete", ComparisonOperator.Equals, "100"),
                BuiltIn("f62e576e-56f5-4d30-b2ab-03ecec9a2035", "Milestones", "Milestone", ComparisonOperator.Equals, "true")
            };
            items.AddRange(XmlStore.Load<List<FilterItem>>(XmlStore.PathOf(FileName)));
            return items;
        }

        /// <summary>
        /// The filter with the id; null when there is none.
        /// </summary>
        public FilterItem GetFilterItem(Guid id)
        {
            return GetFilterItems().FirstOrDefault(f => f.ID == id);
        }

        /// <summary>
        /// Saves the editable filters of the list; the built-in ones are kept as they are.
        /// </summary>
        public void SaveFilterItems(List<FilterItem> filterItems)
        {
            XmlStore.Save(XmlStore.PathOf(FileName), filterItems.Where(f => f.Editable).ToList());
        }

        private static FilterItem BuiltIn(string id, string name, string fieldName = null, ComparisonOperator op = ComparisonOperator.Equals, string value = null)
        {
            FilterItem item = new FilterItem { ID = new Guid(id), Name = name, Editable = false };
            if (fieldName != null)
            {
                item.Items.Add(new FilterItemDetails { FieldName = fieldName, Operator = op, Value = value });
            }
            return item;
        }
    }
}
