/*
 * Checks moving report sets between libraries and recording scored set combinations. CreatePackage
 * gathers a report set together with the library criteria its items name, including their
 * prerequisites. Write and Read carry the package through a file, and Import merges its sets and
 * criteria into the caller's lists. When a set or criterion is already present, Import calls the
 * supplied callback with the duplicates and follows its answer: true overwrites, false keeps the
 * existing ones and null cancels.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SPACommon.Objects;
using SPAInternal;
using SPAInternal.Objects;
using Xunit;

namespace SPA.Tests
{
    public class ReportSetExchangeTests
    {
        private static Criteria NewCriteria(string id, string name, params string[] prerequisiteIds)
        {
            Criteria criteria = new Criteria { FilterId = id, Name = name };
            criteria.PrerequisiteCriteria.AddRange(prerequisiteIds.Select(p => new PrerequisiteCriteriaItem { FilterId = p }));
            return criteria;
        }

        /// <summary>
        /// Builds one Scorecard item whose layout lists one ReportItemInformation per criterion id.
        /// </summary>
        private static ReportSetItem NewReportSet(string name, params string[] criteriaIds)
        {
            ReportItem item = new ReportItem { ReportId = "R1", ReportName = "Scorecard" };
            item.ReportItems.AddRange(criteriaIds.Select(p => new ReportItemInformation(p)));
            ReportSetItem set = new ReportSetItem { Name = name };
            set.ReportItems.Add(item);
            return set;
        }

        [Fact]
        public void ExportThenImportGivesTheReportSetBackWithItsCriteria()
        {
            Globals.AppDataPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string fileName = Path.Combine(Globals.AppDataPath, "set.spaexp");
            // Logic (A) needs Leads (B) as a prerequisite, and Lags (C) is unused; the set names
            // only A.
            List<Criteria> library = new List<Criteria> { NewCriteria("A", "Logic", "B"), NewCriteria("B", "Leads"), NewCriteria("C", "Lags") };
            ReportSetItem exported = NewReportSet("Weekly", "A");

            ReportSetExchange.Write(ReportSetExchange.CreatePackage(exported, library), fileName);
            List<SetBase> sets = new List<SetBase>();
            List<Criteria> target = new List<Criteria>();
            // Both target lists start empty, so the duplicate callback must never run; Assert.Fail
            // inside it would fail the test.
            bool imported = ReportSetExchange.Import(ReportSetExchange.Read(fileName), sets, target, (s, c) => { Assert.Fail("no duplicates"); return null; });

            Assert.True(imported);
            ReportSetItem set = Assert.IsType<ReportSetItem>(Assert.Single(sets));
            // The imported set keeps the exported Id rather than getting a new one.
            Assert.Equal(exported.Id, set.Id);
            Assert.Equal("Weekly", set.Name);
            Assert.Equal("R1", set.ReportItems[0].ReportId);
            Assert.Equal("A", Assert.Single(set.ReportItems[0].ReportItems).CriteriaId);
            // The package took A and its prerequisite B, in that order, and left out C, which no
            // item needs.
            Assert.Equal(new[] { "Logic", "Leads" }, target.Select(p => p.Name));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        [InlineData(null)]
        public void DuplicatesAreOverwrittenPreservedOrTheImportCancelled(bool? answer)
        {
            ReportSetItem existingSet = NewReportSet("Weekly", "A");
            // This project set shares the name Weekly but is never offered as a duplicate, so only
            // report sets are compared.
            ProjectSetItem projectSet = new ProjectSetItem { Name = "Weekly" };
            List<SetBase> sets = new List<SetBase> { projectSet, existingSet };
            List<Criteria> library = new List<Criteria> { NewCriteria("A", "Old logic") };
            // WEEKLY differs from the existing Weekly only in case, yet the callback still
            // receives it, so names match ignoring case. Criterion A repeats an existing id, while
            // N and Monthly are new.
            ReportSetExportPackage package = new ReportSetExportPackage();
            package.ReportSets.Add(NewReportSet("WEEKLY", "A", "N"));
            package.ReportSets.Add(NewReportSet("Monthly", "N"));
            package.Criteria.Add(NewCriteria("A", "New logic"));
            package.Criteria.Add(NewCriteria("N", "Leads"));
            List<ReportSetItem> shownSets = null;
            List<Criteria> shownCriteria = null;

            bool imported = ReportSetExchange.Import(package, sets, library, (s, c) => { shownSets = s; shownCriteria = c; return answer; });

            // Import returns false only when the callback cancels.
            Assert.Equal(answer != null, imported);
            Assert.Equal("WEEKLY", Assert.Single(shownSets).Name);
            Assert.Equal("New logic", Assert.Single(shownCriteria).Name);
            // Cancelling leaves both lists exactly as they were, so nothing is merged before the
            // answer comes back.
            if (answer == null)
            {
                Assert.Equal(new SetBase[] { projectSet, existingSet }, sets);
                Assert.Equal("Old logic", Assert.Single(library).Name);
                return;
            }
            // On true, the package's WEEKLY replaces the existing set in its place but keeps the
            // old Id; on false, the existing set stays. Either way Monthly is appended. Criteria
            // follow the same rule: A is replaced or kept in place, and N is added.
            Assert.Equal(new[] { "Weekly", answer.Value ? "WEEKLY" : "Weekly", "Monthly" }, sets.Select(p => p.Name));
            Assert.Equal(existingSet.Id, sets[1].Id);
            Assert.Equal(new[] { answer.Value ? "New logic" : "Old logic", "Leads" }, library.Select(p => p.Name));
        }

        [Fact]
        public void AScoredCombinationIsSavedOnceNamedAfterItsSets()
        {
            ProjectSetItem site = new ProjectSetItem { Name = "Site" };
            ProjectSetItem office = new ProjectSetItem { Name = "Office" };
            ReportSetItem weekly = new ReportSetItem { Name = "Weekly" };
            AnalysisSetItems saved = new AnalysisSetItems();

            // The order of the project sets does not matter. The second call, with office and site
            // swapped, returns the stored combination instead of adding another, while a different
            // selection adds a new one.
            AnalysisSetItem first = AnalysisSetManager.AddAnalysisSet(saved, new List<ProjectSetItem> { site, office }, new List<ReportSetItem> { weekly });
            AnalysisSetItem again = AnalysisSetManager.AddAnalysisSet(saved, new List<ProjectSetItem> { office, site }, new List<ReportSetItem> { weekly });
            AnalysisSetManager.AddAnalysisSet(saved, new List<ProjectSetItem> { site }, new List<ReportSetItem> { weekly });

            Assert.Same(first, again);
            // A name joins the project set names in the order first given, then a dash, then the
            // report set names. The stored ids keep that first order too.
            Assert.Equal(new[] { "Site, Office - Weekly", "Site - Weekly" }, saved.AnalysisSets.Select(p => p.Name));
            Assert.Equal(new[] { site.Id, office.Id }, first.ProjectSetIds);
            Assert.Equal(new[] { weekly.Id }, first.ReportSetIds);
        }
    }
}
