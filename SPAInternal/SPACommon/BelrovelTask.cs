/*
 * BelrovelTaskBase keeps every field value as invariant-culture text keyed by field name. This
 * lets numbered fields such as Text5 or Flag3 share one dictionary that serializes to XML. The
 * typed properties are XmlIgnore and go through GetFieldValue and SetFieldValue, so only Values,
 * the status date, project name, filters and links are written. GetFieldType picks a field's type
 * from four name sets and from the name with its trailing digits removed; ParseValue turns text
 * back into that type. Convert rebuilds this task from any IBelrovelTask and then applies field
 * maps, and BelrovelTask.FromIBelrovelTask uses it with no maps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace SPACommon
{
    /// <summary>
    /// A task whose field values are kept by field name. The typed properties read and write the
    /// same values.
    /// </summary>
    public class BelrovelTaskBase : IBelrovelTask
    {
        /// <summary>
        /// These sets are checked by exact name before the numbered-prefix rules in GetFieldType. A
        /// name found in none of them and matching no prefix is read as a double.
        /// </summary>
        private static readonly HashSet<string> intFields = new HashSet<string> { "ID", "UniqueID", "OutlineLevel", "Priority" };

        private static readonly HashSet<string> boolFields = new HashSet<string> { "Summary", "Milestone", "Critical", "Active", "Manual", "EffortDriven", "Estimated", "Marked", "Subproject", "Overallocated", "HideBar", "Rollup", "Recurring", "IgnoreResourceCalendar", "LevelingCanSplit", "ExternalTask" };

        private static readonly HashSet<string> dateFields = new HashSet<string> { "Start", "Finish", "BaselineStart", "BaselineFinish", "ActualStart", "ActualFinish", "ConstraintDate", "Deadline", "EarlyStart", "EarlyFinish", "LateStart", "LateFinish", "Created", "Stop", "Resume", "PreleveledStart", "PreleveledFinish", "CompleteThrough" };

        private static readonly HashSet<string> textFields = new HashSet<string> { "Name", "WBS", "OutlineNumber", "ConstraintType", "Predecessors", "Successors", "ResourceNames", "ResourceInitials", "Notes", "Type", "Hyperlink", "HyperlinkAddress", "Contact", "Calendar", "Status", "EarnedValueMethod" };

        public BelrovelTaskBase()
        {
            Values = new SerializableDictionary<string, string>();
            Filters = new List<string>();
            PredecessorLinks = new List<TaskLink>();
        }

        /// <summary>
        /// The field values as invariant text, by field name.
        /// </summary>
        public SerializableDictionary<string, string> Values { get; set; }

        public DateTime? StatusDate { get; set; }

        public string ProjectName { get; set; }

        public List<string> Filters { get; set; }

        public List<TaskLink> PredecessorLinks { get; set; }

        #region Typed fields

        [XmlIgnore]
        public int ID { get { return (int)(GetFieldValue("ID") ?? 0); } set { SetFieldValue("ID", value); } }

        [XmlIgnore]
        public int UniqueID { get { return (int)(GetFieldValue("UniqueID") ?? 0); } set { SetFieldValue("UniqueID", value); } }

        [XmlIgnore]
        public string Name { get { return (string)GetFieldValue("Name"); } set { SetFieldValue("Name", value); } }

        [XmlIgnore]
        public bool Summary { get { return (bool)(GetFieldValue("Summary") ?? false); } set { SetFieldValue("Summary", value); } }

        [XmlIgnore]
        public bool Milestone { get { return (bool)(GetFieldValue("Milestone") ?? false); } set { SetFieldValue("Milestone", value); } }

        /// <summary>
        /// Start is in dateFields, so ParseValue returns a boxed DateTime. The cast to DateTime?
        /// unboxes it, or gives null when the field is missing.
        /// </summary>
        [XmlIgnore]
        public DateTime? Start { get { return (DateTime?)GetFieldValue("Start"); } set { SetFieldValue("Start", value); } }

        [XmlIgnore]
        public DateTime? Finish { get { return (DateTime?)GetFieldValue("Finish"); } set { SetFieldValue("Finish", value); } }

        /// <summary>
        /// Duration is in none of the name sets, so GetFieldType falls through to double.
        /// </summary>
        [XmlIgnore]
        public double Duration { get { return (double)(GetFieldValue("Duration") ?? 0.0); } set { SetFieldValue("Duration", value); } }

        [XmlIgnore]
        public DateTime? BaselineStart { get { return (DateTime?)GetFieldValue("BaselineStart"); } set { SetFieldValue("BaselineStart", value); } }

        [XmlIgnore]
        public DateTime? BaselineFinish { get { return (DateTime?)GetFieldValue("BaselineFinish"); } set { SetFieldValue("BaselineFinish", value); } }

        [XmlIgnore]
        public DateTime? ActualStart { get { return (DateTime?)GetFieldValue("ActualStart"); } set { SetFieldValue("ActualStart", value); } }

        [XmlIgnore]
        public DateTime? ActualFinish { get { return (DateTime?)GetFieldValue("ActualFinish"); } set { SetFieldValue("ActualFinish", value); } }

        [XmlIgnore]
        public double PercentComplete { get { return (double)(GetFieldValue("PercentComplete") ?? 0.0); } set { SetFieldValue("PercentComplete", value); } }

        [XmlIgnore]
        public double TotalSlack { get { return (double)(GetFieldValue("TotalSlack") ?? 0.0); } set { SetFieldValue("TotalSlack", value); } }

        [XmlIgnore]
        public string ConstraintType { get { return (string)GetFieldValue("ConstraintType"); } set { SetFieldValue("ConstraintType", value); } }

        [XmlIgnore]
        public string ResourceNames { get { return (string)GetFieldValue("ResourceNames"); } set { SetFieldValue("ResourceNames", value); } }

        [XmlIgnore]
        public double RemainingWork { get { return (double)(GetFieldValue("RemainingWork") ?? 0.0); } set { SetFieldValue("RemainingWork", value); } }

        #endregion

        /// <summary>
        /// The names of every field a task has, in CriteriaFieldType order.
        /// </summary>
        public static IEnumerable<string> GetFieldNames()
        {
            // The names come from the CriteriaFieldType enum, not from the name sets. Any enum
            // name that is in no set and matches no prefix is typed as a double.
            return Enum.GetNames(typeof(CriteriaFieldType));
        }

        /// <summary>
        /// The type of a field's values: string, int, bool, DateTime or double.
        /// </summary>
        public static Type GetFieldType(string fieldName)
        {
            // The trailing digits are stripped to get the base name. For example, "Text12" becomes
            // "Text" with numbered true. A bare "Flag" is not numbered and is not in boolFields,
            // so it falls through to double.
            string name = fieldName.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            bool numbered = name.Length < fieldName.Length;
            // The exact-name sets are checked before the prefix rules. "Start" is found in
            // dateFields directly, while "Start3" reaches the date type only through its stripped
            // name.
            if (intFields.Contains(fieldName))
            {
                return typeof(int);
            }
            if (boolFields.Contains(fieldName) || (numbered && name == "Flag"))
            {
                return typeof(bool);
            }
            if (dateFields.Contains(fieldName) || (numbered && (name == "Date" || name == "Start" || name == "Finish")))
            {
                return typeof(DateTime);
            }
            if (textFields.Contains(fieldName) || (numbered && (name == "Text" || name == "OutlineCode")))
            {
                return typeof(string);
            }
            // Anything unmatched is numeric. For example, "Number7" has the base "Number", which
            // no rule names, so it is read as a double.
            return typeof(double);
        }

        /// <summary>
        /// A field's value parsed to its type; null when the task has no value for it or the text
        /// does not parse.
        /// </summary>
        public object GetFieldValue(string fieldName)
        {
            string text;
            // A null name is caught before TryGetValue, which would throw for a null dictionary
            // key.
            if (fieldName == null || !Values.TryGetValue(fieldName, out text) || text == null)
            {
                return null;
            }
            // The type comes from the field name on each read, so stored text is always parsed as
            // its name's type. Text that does not parse yields null rather than throwing.
            return ParseValue(GetFieldType(fieldName), text);
        }

        public void SetFieldValue(string fieldName, object value)
        {
            // Removing the key makes GetFieldValue return null, so the typed getters fall back to
            // their defaults. For example, Start = null removes "Start".
            if (value == null)
            {
                Values.Remove(fieldName);
            }
            else
            {
                // DateTimes are written in the sortable "s" pattern, yyyy-MM-ddTHH:mm:ss, so
                // fractional seconds and zone are lost on a round trip. Doubles get a '.' decimal
                // point, and bools become "True" or "False", which ParseValue reads after
                // lowercasing.
                Values[fieldName] = System.Convert.ToString(value is DateTime ? ((DateTime)value).ToString("s") : value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Text parsed to the given field type (invariant culture; flags also take "Yes"/"No" and
        /// "1"/"0"); null when it does not parse.
        /// </summary>
        public static object ParseValue(Type type, string text)
        {
            // Strings are returned as stored. Every other type is trimmed before parsing.
            if (type == typeof(string))
            {
                return text;
            }
            text = text.Trim();
            if (type == typeof(bool))
            {
                // Lowercasing lets the "True" written by SetFieldValue, as well as "YES" or "0",
                // parse. Any other text, such as "y", gives null.
                switch (text.ToLowerInvariant())
                {
                    case "true": case "yes": case "1": return true;
                    case "false": case "no": case "0": return false;
                    default: return null;
                }
            }
            if (type == typeof(int))
            {
                int i;
                // NumberStyles.Integer accepts no decimal point or thousands separator, so "3.0"
                // stored under ID reads as null and the ID property gives 0.
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? (object)i : null;
            }
            if (type == typeof(DateTime))
            {
                DateTime d;
                // The invariant culture reads back the "s" text that SetFieldValue writes. With
                // DateTimeStyles.None, text without a zone keeps an Unspecified kind.
                return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? (object)d : null;
            }
            double n;
            // NumberStyles.Float accepts a decimal point and an exponent but no thousands
            // separator. For example, "1.5e2" gives 150, while "1,5" gives null.
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out n) ? (object)n : null;
        }

        /// <summary>
        /// Copies another task into this one. Each field map (program field name to the field
        /// that holds its data in the project) sets the program field from its mapped field.
        /// </summary>
        public void Convert(IBelrovelTask task, string projectName, Dictionary<string, string> fieldMaps)
        {
            BelrovelTaskBase source = task as BelrovelTaskBase;
            // Values is replaced first, so any field of this task that is not copied below is
            // dropped.
            Values = new SerializableDictionary<string, string>();
            foreach (string fieldName in GetFieldNames())
            {
                // Each value is read typed and written back as invariant text. Source text that
                // fails to parse becomes null, so that field is left out.
                SetFieldValue(fieldName, source != null ? source.GetFieldValue(fieldName) : task.GetFieldValue(fieldName));
            }
            if (fieldMaps != null)
            {
                foreach (KeyValuePair<string, string> map in fieldMaps)
                {
                    // Maps run after the plain copy, so they overwrite it, and an empty mapped
                    // field removes the program field. The value is read with the mapped field's
                    // type but re-read later under the key's type. For example, "Yes" copied from
                    // a text field into Flag1 reads back as true.
                    SetFieldValue(map.Key, task.GetFieldValue(map.Value));
                }
            }
            StatusDate = task.StatusDate;
            // An empty or null projectName keeps the source's own name when the source is a
            // BelrovelTaskBase. Otherwise the given value is used as it is.
            ProjectName = String.IsNullOrEmpty(projectName) && source != null ? source.ProjectName : projectName;
            // New lists are made so that adding to or removing from them does not touch the
            // source, but the TaskLink objects themselves are shared.
            Filters = task.Filters == null ? new List<string>() : task.Filters.ToList();
            PredecessorLinks = task.PredecessorLinks == null ? new List<TaskLink>() : task.PredecessorLinks.ToList();
        }
    }

    /// <summary>
    /// The task type the program passes around and writes into report outputs.
    /// </summary>
    public class BelrovelTask : BelrovelTaskBase
    {
        /// <summary>
        /// A BelrovelTask copy of any task.
        /// </summary>
        public static BelrovelTask FromIBelrovelTask(IBelrovelTask task)
        {
            // The empty project name keeps a BelrovelTaskBase source's ProjectName. With no maps,
            // only fields of the same name are copied.
            BelrovelTask copy = new BelrovelTask();
            copy.Convert(task, "", null);
            return copy;
        }
    }
}
