using System;
using System.Collections.Generic;
using SPAInternal;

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
        private const string FileName = "fieldmaps.xml";

        /// <summary>
        /// The saved maps; none when nothing is saved.
        /// </summary>
        public IEnumerable<FieldMap> LoadFieldMapItems()
        {
            return XmlStore.Load<List<FieldMap>>(XmlStore.PathOf(FileName));
        }

        public void SaveItems(List<FieldMap> items)
        {
            XmlStore.Save(XmlStore.PathOf(FileName), items);
        }
    }
}
