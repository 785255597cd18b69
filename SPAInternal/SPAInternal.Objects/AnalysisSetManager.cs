using System.Collections.Generic;
using System.Linq;

namespace SPAInternal.Objects
{
    /// <summary>
    /// Keeps the scored combinations of project sets and report sets.
    /// </summary>
    public static class AnalysisSetManager
    {
        /// <summary>
        /// Adds the combination, named after its sets, unless a saved analysis set has the same
        /// sets (order ignored). Returns the added or the saved analysis set.
        /// </summary>
        public static AnalysisSetItem AddAnalysisSet(AnalysisSetItems analysisSets, List<ProjectSetItem> projectSets, List<ReportSetItem> reportSets)
        {
            List<string> projectSetIds = projectSets.Select(p => p.Id).ToList();
            List<string> reportSetIds = reportSets.Select(p => p.Id).ToList();

            AnalysisSetItem item = analysisSets.AnalysisSets.FirstOrDefault(p => SameIds(p.ProjectSetIds, projectSetIds) && SameIds(p.ReportSetIds, reportSetIds));
            if (item == null)
            {
                item = new AnalysisSetItem
                {
                    Name = string.Join(", ", projectSets.Select(p => p.Name)) + " - " + string.Join(", ", reportSets.Select(p => p.Name)),
                    ProjectSetIds = projectSetIds,
                    ReportSetIds = reportSetIds
                };
                analysisSets.AnalysisSets.Add(item);
            }
            return item;
        }

        private static bool SameIds(List<string> first, List<string> second)
        {
            return new HashSet<string>(first).SetEquals(second);
        }
    }
}
