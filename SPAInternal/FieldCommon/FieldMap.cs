using System;
using System.Collections.Generic;

namespace FieldCommon
{
    /// <summary>
    /// Maps a task field to the field that holds its data in the projects.
    /// </summary>
    [Serializable]
    public class FieldMap
    {
        public string FieldName { get; set; }

        public string MappedField { get; set; }

        public override string ToString()
        {
            return FieldName + " -> " + MappedField;
        }
    }

    /// <summary>
    /// The saved field maps (fieldmaps.xml).
    /// </summary>
    public class FieldMapItemManager
    {
        public IEnumerable<FieldMap> LoadFieldMapItems()
        {
            throw new NotImplementedException("#3");
        }

        public void SaveItems(List<FieldMap> items)
        {
            throw new NotImplementedException("#3");
        }
    }
}
