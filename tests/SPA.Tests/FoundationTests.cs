/*
 * Checks the criteria library file, filter evaluation, saved sets and plug-in discovery against
 * real files in a throwaway folder. The constructor points the static Globals.AppDataPath at a new
 * temporary subdirectory, and Dispose deletes it. CriteriaFileManager, FilterItemManager and
 * SetItemManager therefore each start from an empty folder, and their files are gone after each
 * test. Most tests save through a manager, read the data back with a fresh call and compare
 * fields. The rest feed crafted inputs to a static helper and check the message, boolean or
 * ordering it returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;
using SPAInternal.Objects;
using Xunit;

namespace SPA.Tests
{
    /// <summary>
    /// Criteria library, custom filters, sets and plug-in loading. Tests that set
    /// Globals.AppDataPath share the "AppDataPath" collection so they do not run at once.
    /// </summary>
    [Collection("AppDataPath")]
    public class FoundationTests : IDisposable
    {
        /// <summary>
        /// ValidateCriteria accepts this as an existing custom filter id. Only the customFilter
        /// case replaces it with a random Guid, to provoke the missing-filter message.
        /// </summary>
        private static readonly Guid AllTasks = new Guid("767fb41b-2aeb-4d03-a847-312ce46639a6");

        public FoundationTests()
        {
            // xUnit builds a new instance for every test, so each test gets its own uniquely named
            // folder and never sees files saved by another test.
            Globals.AppDataPath = Directory.CreateTempSubdirectory("spa-foundation-").FullName;
        }

        public void Dispose()
        {
            // Reads the static path again instead of keeping a copy, so it deletes whatever folder
            // Globals.AppDataPath names when the test ends. The recursive flag removes the saved
            // files along with the folder.
            Directory.Delete(Globals.AppDataPath, true);
        }

        /// <summary>
        /// Computed on each read, so it follows the current Globals.AppDataPath rather than a value
        /// fixed earlier.
        /// </summary>
        private static string LibraryPath
        {
            get { return Path.Combine(Globals.AppDataPath, Globals.CriteriaLibraryFileName); }
        }

        #region Criteria library

        [Fact]
        public void LibraryRoundTripsTypedInputsAndRenewsRepeatedIds()
        {
            // The inputs cover bool, double, int, DateTime, string and an enum, and Assert.Equal
            // compares them as objects. The file therefore has to restore each CLR type: 7 coming
            // back as 7.0, or the date coming back as text, would fail.
            DateTime date = new DateTime(2026, 5, 17, 8, 30, 0);
            object[] values = { true, 2.5, 7, date, "Text3", CriteriaOperatorType.GreaterThanOrEqualTo };
            Criteria first = new Criteria { Name = "Logic", FilterId = "id-1", CriteriaInputs = values.Select(v => new CriteriaInput { InputName = "p", InputValue = v }).ToList() };
            // Both criteria carry the FilterId id-1, which is the repeated-id case that Open has
            // to repair.
            Criteria second = new Criteria { Name = "Leads", FilterId = "id-1" };
            CriteriaFileManager manager = new CriteriaFileManager();
            manager.Save(new List<Criteria> { first, second }, LibraryPath);

            List<Criteria> readOnly = new List<Criteria>();
            // With true, Open keeps the first id-1 and gives only the second criterion a new id,
            // in memory.
            manager.Open(ref readOnly, LibraryPath, true);
            Assert.Equal(values, readOnly[0].CriteriaInputs.Select(i => i.InputValue));
            Assert.Equal("id-1", readOnly[0].FilterId);
            Assert.NotEqual("id-1", readOnly[1].FilterId);
            // Split on id-1 yields one more piece than there are matches, so a result of 2 means
            // the open with true wrote nothing back to the file.
            Assert.Equal(2, File.ReadAllText(LibraryPath).Split("id-1").Length - 1);

            List<Criteria> repaired = new List<Criteria>();
            // Opening with false also renews the repeated id. The test takes equal ids on the
            // following read with true as proof that this open saved the renewed id to the file.
            manager.Open(ref repaired, LibraryPath, false);
            List<Criteria> reread = new List<Criteria>();
            manager.Open(ref reread, LibraryPath, true);
            Assert.Equal(repaired.Select(c => c.FilterId), reread.Select(c => c.FilterId));

            // Open takes the list by ref. For a missing file it leaves the list empty, rather than
            // keeping the entry already in it or throwing.
            List<Criteria> none = new List<Criteria> { first };
            manager.Open(ref none, Path.Combine(Globals.AppDataPath, "missing.xml"), false);
            Assert.Empty(none);
        }

        [Theory]
        [InlineData("none", null)]
        [InlineData("noId", "has no id")]
        [InlineData("sameId", "same id as 'A'")]
        [InlineData("plugin", "plug-in (no-such-plugin) is not loaded")]
        [InlineData("filterName", "no project filter to count")]
        [InlineData("allFilterName", "project filter to take the percentage of")]
        [InlineData("customFilter", "custom filter to count does not exist")]
        [InlineData("allCustomFilter", "custom filter to take the percentage of does not exist")]
        [InlineData("weight", "weight that is not a number")]
        [InlineData("self", "its own prerequisite")]
        [InlineData("missingPrerequisite", "prerequisite nope does not exist")]
        [InlineData("cycle", "'A' -> 'B' -> 'A' form a cycle")]
        public void ValidateCriteriaGivesOneMessagePerFault(string fault, string message)
        {
            // a counts tasks in the project filter Critical, and b counts tasks in the AllTasks
            // custom filter. Together they are valid, as the none row confirms with no errors, so
            // each other row breaks exactly one rule.
            Criteria a = new Criteria { Name = "A", FilterId = "a", ScoringSource = ScoringSource.Filters, FilterName = "Critical" };
            Criteria b = new Criteria { Name = "B", FilterId = "b", ScoringSource = ScoringSource.UserCriteria, CustomFilterID = AllTasks.ToString() };
            // Each case changes one property, and Assert.Single below demands exactly one message,
            // so validation must not report a problem twice. The cycle case, for instance, gives
            // one message naming 'A' -> 'B' -> 'A' rather than one message per member.
            switch (fault)
            {
                case "noId": a.FilterId = ""; break;
                case "sameId": b.FilterId = "a"; break;
                // Plug-in scoring with a CriteriaId that no loaded plug-in has.
                case "plugin": a.ScoringSource = ScoringSource.SPACriteria; a.CriteriaId = "no-such-plugin"; break;
                case "filterName": a.FilterName = ""; break;
                // Switching to Percent without an AllFilterName leaves no filter for the
                // denominator. The allCustomFilter case does the same for b through
                // AllCustomFilterID.
                case "allFilterName": a.ScoreType = ScoreType.Percent; break;
                case "customFilter": b.CustomFilterID = Guid.NewGuid().ToString(); break;
                case "allCustomFilter": b.ScoreType = ScoreType.Percent; break;
                // A weighted criterion whose Weight is NaN is reported as having a weight that is
                // not a number.
                case "weight": a.Weighted = true; a.Weight = double.NaN; break;
                // A prerequisite pointing at the criterion's own id gets its own message, separate
                // from the cycle case, which needs two criteria.
                case "self": a.PrerequisiteCriteria.Add(new PrerequisiteCriteriaItem { FilterId = "a" }); break;
                case "missingPrerequisite": a.PrerequisiteCriteria.Add(new PrerequisiteCriteriaItem { FilterId = "nope" }); break;
                case "cycle":
                    a.PrerequisiteCriteria.Add(new PrerequisiteCriteriaItem { FilterId = "b" });
                    b.PrerequisiteCriteria.Add(new PrerequisiteCriteriaItem { FilterId = "a" });
                    break;
            }

            List<string> errors = CriteriaFileManager.ValidateCriteria(new List<Criteria> { a, b });

            if (message == null)
            {
                Assert.Empty(errors);
            }
            else
            {
                // Assert.Single returns the one message, and Contains matches a substring, so a
                // message may wrap the expected fragment in more text.
                Assert.Contains(message, Assert.Single(errors));
            }
        }

        #endregion

        #region Custom filters

        /// <summary>
        /// A finished, non-summary milestone: PercentComplete 100, Text1 Alpha, Number1 5, Flag1
        /// true and Date1 15 January 2026. Number2 is never set, which the Compare rows rely on.
        /// </summary>
        private static BelrovelTask SampleTask()
        {
            BelrovelTask task = new BelrovelTask { Name = "Pour slab", Summary = false, Milestone = true, PercentComplete = 100 };
            task.SetFieldValue("Text1", "Alpha");
            task.SetFieldValue("Number1", 5.0);
            task.SetFieldValue("Flag1", true);
            task.SetFieldValue("Date1", new DateTime(2026, 1, 15));
            return task;
        }

        /// <summary>
        /// The rows show how Compare reads the text value. Equality on text ignores case (ALPHA
        /// equals Alpha), yes is read as true for a flag, and an ISO date string is compared as a
        /// date. A value that cannot be parsed as a number makes = false and &lt;&gt; true. The
        /// unset Number2 does not equal 0, so &lt;&gt; 0 is true.
        /// </summary>
        [Theory]
        [InlineData("Number1", ">", "10", false)]
        [InlineData("Number1", "<=", "5", true)]
        [InlineData("Text1", "=", "ALPHA", true)]
        [InlineData("Text1", "<", "beta", true)]
        [InlineData("Date1", "<", "2026-02-01", true)]
        [InlineData("Flag1", "=", "yes", true)]
        [InlineData("Number1", "=", "abc", false)]
        [InlineData("Number1", "<>", "abc", true)]
        [InlineData("Number2", "=", "0", false)]
        [InlineData("Number2", "<>", "0", true)]
        public void CompareParsesTheValueToTheFieldType(string field, string op, string value, bool expected)
        {
            Assert.Equal(expected, CriteriaUtils.Compare(SampleTask(), field, CriteriaUtils.ToComparisonOperator(op), value));
        }

        [Fact]
        public void CriteriaOperatorsMapToTheSameComparison()
        {
            foreach (CriteriaOperatorType op in Enum.GetValues(typeof(CriteriaOperatorType)))
            {
                // Replace removes every To in the name, so GreaterThanOrEqualTo must map to a
                // ComparisonOperator named GreaterThanOrEqual. A new enum member without a
                // matching name fails here.
                Assert.Equal(op.ToString().Replace("To", ""), CriteriaUtils.ToComparisonOperator(op).ToString());
            }
        }

        /// <summary>
        /// andOr joins this row to the combined result of the rows before it.
        /// </summary>
        private static FilterItemDetails Row(string andOr, string field, ComparisonOperator op, string value)
        {
            return new FilterItemDetails { AndOr = andOr, FieldName = field, Operator = op, Value = value };
        }

        [Fact]
        public void FilterRowsFoldLeftToRight()
        {
            FilterItemDetails yes = Row("Or", "Text1", ComparisonOperator.Equals, "alpha");
            FilterItemDetails orYes = Row("Or", "Flag1", ComparisonOperator.Equals, "true");
            FilterItemDetails andNo = Row("And", "Number1", ComparisonOperator.GreaterThan, "10");
            FilterItemDetails blankNo = Row(" ", "Number1", ComparisonOperator.GreaterThan, "10");
            FilterItemDetails nullNo = Row(null, "Number1", ComparisonOperator.GreaterThan, "10");
            FilterItemDetails orNo = Row("Or", "Number1", ComparisonOperator.GreaterThan, "10");
            // Each call builds a new filter from the given rows and tests it against a fresh
            // SampleTask.
            Func<FilterItemDetails[], bool> matches = rows => new FilterItem { Items = rows.ToList() }.Matches(SampleTask());

            // No rows match every task. A single failing row still fails even though its joiner is
            // Or, because a first row is judged alone.
            Assert.True(matches(new FilterItemDetails[0]));
            Assert.False(matches(new[] { orNo }));
            // Rows fold left to right with no And-before-Or precedence. Here (yes Or yes) And no
            // is false, whereas precedence would give yes Or (yes And no), which is true. The next
            // case, (yes And no) Or yes, is true either way.
            Assert.False(matches(new[] { yes, orYes, andNo }));
            Assert.True(matches(new[] { yes, andNo, orYes }));
            // A blank or null joiner acts as And: yes followed by a failing row gives false, where
            // Or would give true.
            Assert.False(matches(new[] { yes, blankNo }));
            Assert.False(matches(new[] { yes, nullNo }));
        }

        [Fact]
        public void BuiltInFiltersAreKeptOnSave()
        {
            FilterItemManager manager = new FilterItemManager();
            // Called on the empty temp folder, this returns only the built-in filters, which the
            // later assertions list as five.
            List<FilterItem> builtIns = manager.GetFilterItems();
            FilterItem mine = new FilterItem { ID = Guid.NewGuid(), Name = "Mine", Editable = true };
            mine.Items.Add(Row(null, "Text1", ComparisonOperator.Equals, "Alpha"));

            // The first save includes the built-ins and the second omits them. Yet the names read
            // back list the five built-ins once each, first and in a fixed order, followed by the
            // saved custom filter.
            manager.SaveFilterItems(builtIns.Concat(new[] { mine }).ToList());
            manager.SaveFilterItems(new List<FilterItem> { mine });
            List<FilterItem> saved = manager.GetFilterItems();

            Assert.Equal(new[] { "All Tasks", "Non-Summary Tasks", "Incomplete Tasks", "Completed Tasks", "Milestones", "Mine" }, saved.Select(f => f.Name));
            Assert.All(builtIns, f => Assert.False(f.Editable));
            // A saved custom filter is found by ID and still evaluates its rows; an unknown ID
            // gives null.
            Assert.True(manager.GetFilterItem(mine.ID).Matches(SampleTask()));
            Assert.Null(manager.GetFilterItem(Guid.NewGuid()));
            BelrovelTask summary = new BelrovelTask { Summary = true, PercentComplete = 50 };
            // SampleTask is a completed, non-summary milestone, so it passes All Tasks,
            // Non-Summary Tasks, Completed Tasks and Milestones, but not Incomplete Tasks. The
            // half-done summary task passes only All Tasks and Incomplete Tasks.
            Assert.Equal(new[] { true, true, false, true, true }, builtIns.Select(f => f.Matches(SampleTask())));
            Assert.Equal(new[] { true, false, true, false, false }, builtIns.Select(f => f.Matches(summary)));
        }

        #endregion

        #region Sets and plug-ins

        [Fact]
        public void SetsRoundTrip()
        {
            SetItemManager manager = new SetItemManager();
            // A fresh folder holds no saved sets.
            Assert.Empty(manager.LoadSets());
            ProjectSetItem projects = new ProjectSetItem { Name = "Site", TaskProviderId = "E42E8CE9-86BB-4E9A-9241-A5DA8D04CCD7" };
            projects.ProjectFiles.Add(new ProjectFileSet { FileName = "a.xml", Identifier = "C:\\a.xml", UsingPrefilter = true, UseQuickFilter = true, QuickFilterName = "Text1", OperatorType = "<>", QuickFilterValue = "x" });
            ReportSetItem reports = new ReportSetItem { Name = "Weekly" };
            ReportItem report = new ReportItem { ReportId = ReportTypeIds.MatrixId, ReportName = "Matrix" };
            report.ReportItems.Add(new ReportItemInformation("a") { RowNumber = 2 });
            report.TargetOutputs.Add(new TargetOutputItem { RendererId = "html", RendererSettings = new SerializableDictionary<string, string> { { "Folder", "C:\\out" } } });
            reports.ReportItems.Add(report);

            // Both set kinds go in one list and come back in the same order as their own
            // subclasses, so the storage has to record which type each entry is.
            manager.SaveSets(new List<SetBase> { projects, reports });
            List<SetBase> loaded = manager.LoadSets();

            ProjectSetItem p = Assert.IsType<ProjectSetItem>(loaded[0]);
            ReportSetItem r = Assert.IsType<ReportSetItem>(loaded[1]);
            // Each object comes back with the Id it had before saving, and the nested project
            // files, report items, layout rows and renderer settings survive the round trip
            // unchanged.
            Assert.Equal(new[] { projects.Id, "Site", projects.TaskProviderId }, new[] { p.Id, p.Name, p.TaskProviderId });
            ProjectFileSet file = Assert.Single(p.ProjectFiles);
            Assert.Equal(new object[] { "C:\\a.xml", true, true, "Text1", "<>", "x" }, new object[] { file.Identifier, file.UsingPrefilter, file.UseQuickFilter, file.QuickFilterName, file.OperatorType, file.QuickFilterValue });
            ReportItem item = Assert.Single(r.ReportItems);
            Assert.Equal(new[] { report.ReportItemId, ReportTypeIds.MatrixId }, new[] { item.ReportItemId, item.ReportId });
            Assert.Equal(2, Assert.Single(item.ReportItems).RowNumber);
            Assert.Equal("C:\\out", Assert.Single(item.TargetOutputs).RendererSettings["Folder"]);
        }

        [Fact]
        public void PluginLoaderGivesNewInstancesOfSPAInternalImplementations()
        {
            // BelrovelTask and BelrovelTaskBase are the SPAInternal classes that surely implement
            // an interface whatever plug-ins the other issues add.
            List<IBelrovelTask> first = SPAPluginLoader.Instance.GetPluginList<IBelrovelTask>(typeof(IBelrovelTask));
            List<IBelrovelTask> second = SPAPluginLoader.Instance.GetPluginList<IBelrovelTask>(typeof(IBelrovelTask));

            // The loader is called twice. It must give the same implementation types in the same
            // order, but new objects each time, which NotSame checks pair by pair.
            List<Type> types = first.Select(t => t.GetType()).ToList();
            // IndexOf returns -1 for an absent type, so this assertion also fails if
            // BelrovelTaskBase is missing, not only if it comes before BelrovelTask.
            Assert.True(types.IndexOf(typeof(BelrovelTask)) < types.IndexOf(typeof(BelrovelTaskBase)));
            Assert.Contains(typeof(BelrovelTask), types);
            Assert.Equal(types, second.Select(t => t.GetType()));
            Assert.All(first.Zip(second), pair => Assert.NotSame(pair.First, pair.Second));
        }

        #endregion
    }
}
