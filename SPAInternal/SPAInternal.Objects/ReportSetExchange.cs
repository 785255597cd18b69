using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SPACommon.Objects;

namespace SPAInternal.Objects
{
    /// <summary>
    /// The content of a .spaexp file: report sets and the criteria their reports use.
    /// </summary>
    [Serializable]
    public class ReportSetExportPackage
    {
        public ReportSetExportPackage()
        {
            ReportSets = new List<ReportSetItem>();
            Criteria = new List<Criteria>();
        }

        public List<ReportSetItem> ReportSets { get; set; }

        public List<Criteria> Criteria { get; set; }
    }

    /// <summary>
    /// Export and import of report sets in .spaexp files.
    /// </summary>
    public static class ReportSetExchange
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ReportSetExportPackage));

        /// <summary>
        /// The report set with the library criteria its reports use, and their prerequisites.
        /// </summary>
        public static ReportSetExportPackage CreatePackage(ReportSetItem reportSet, List<Criteria> library)
        {
            HashSet<string> ids = new HashSet<string>(reportSet.ReportItems.SelectMany(p => p.ReportItems).Select(p => p.CriteriaId));
            int count;
            do
            {
                count = ids.Count;
                foreach (Criteria criteria in library.Where(p => ids.Contains(p.FilterId)).ToList())
                {
                    ids.UnionWith(criteria.PrerequisiteCriteria.Select(p => p.FilterId));
                }
            }
            while (ids.Count != count);

            ReportSetExportPackage package = new ReportSetExportPackage();
            package.ReportSets.Add(reportSet);
            package.Criteria.AddRange(library.Where(p => ids.Contains(p.FilterId)));
            return package;
        }

        public static void Write(ReportSetExportPackage package, string fileName)
        {
            using (FileStream stream = File.Create(fileName))
            {
                serializer.Serialize(stream, package);
            }
        }

        public static ReportSetExportPackage Read(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                return (ReportSetExportPackage)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Adds the package's report sets to sets and its criteria to library. Report sets whose
        /// name (case ignored) and criteria whose FilterId exist already are duplicates: when there
        /// are any, chooseOverwrite gets them and answers true to overwrite the existing ones,
        /// false to preserve them, or null to cancel. Returns false when cancelled, with nothing
        /// changed.
        /// </summary>
        public static bool Import(ReportSetExportPackage package, List<SetBase> sets, List<Criteria> library, Func<List<ReportSetItem>, List<Criteria>, bool?> chooseOverwrite)
        {
            List<ReportSetItem> duplicateSets = package.ReportSets.Where(p => FindReportSet(sets, p.Name) != null).ToList();
            List<Criteria> duplicateCriteria = package.Criteria.Where(p => library.Contains(p)).ToList();

            bool overwrite = false;
            if (duplicateSets.Count > 0 || duplicateCriteria.Count > 0)
            {
                bool? answer = chooseOverwrite(duplicateSets, duplicateCriteria);
                if (answer == null)
                {
                    return false;
                }
                overwrite = answer.Value;
            }

            foreach (ReportSetItem reportSet in package.ReportSets)
            {
                ReportSetItem existing = FindReportSet(sets, reportSet.Name);
                if (existing == null)
                {
                    sets.Add(reportSet);
                }
                else if (overwrite)
                {
                    // The existing id is kept so that analysis sets still find the set.
                    reportSet.Id = existing.Id;
                    sets[sets.IndexOf(existing)] = reportSet;
                }
            }

            foreach (Criteria criteria in package.Criteria)
            {
                int index = library.IndexOf(criteria);
                if (index < 0)
                {
                    library.Add(criteria);
                }
                else if (overwrite)
                {
                    library[index] = criteria;
                }
            }
            return true;
        }

        private static ReportSetItem FindReportSet(List<SetBase> sets, string name)
        {
            return sets.OfType<ReportSetItem>().FirstOrDefault(p => String.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
