/*
 * Tests the Microsoft Project task provider, the multi-file extractor and the project platform
 * helper against small Microsoft Project XML files. The constructor points the shared
 * Globals.AppDataPath at a new temporary folder, writes the two fixture projects into it, and
 * keeps their paths. Dispose deletes that folder. Saved field maps and filters also land in that
 * folder, so each test starts from an empty store. The helpers build the item, set and file-set
 * objects that the provider and the extractor take as input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FieldCommon;
using SPACommon;
using SPAInternal;
using SPAInternal.Objects;
using Tasks;
using Xunit;

namespace SPA.Tests
{
    /// <summary>
    /// The Microsoft Project provider and extraction, on Microsoft Project XML files written to a
    /// fresh Globals.AppDataPath (shared with the other tests of the "AppDataPath" collection).
    /// </summary>
    [Collection("AppDataPath")]
    public class TaskProviderTests : IDisposable
    {
        /// <summary>
        /// Task fixture for Plan.xml. UID 0 is the project summary, UID 1 a summary phase at 50%,
        /// UID 2 complete with zero slack, UID 3 unstarted with 4800 slack and a start-to-start
        /// link from UID 2 with 4800 lag, and UID 4 an unstarted milestone. UID 4 has a link with
        /// no Type, which should read as finish-to-start.
        /// </summary>
        private const string PlanTasks =
            "<Task><UID>0</UID><ID>0</ID><Name>Plan</Name><Summary>1</Summary></Task>" +
            "<Task><UID>1</UID><ID>1</ID><Name>Phase</Name><Summary>1</Summary><PercentComplete>50</PercentComplete></Task>" +
            "<Task><UID>2</UID><ID>2</ID><Name>Design</Name><Duration>PT16H0M0S</Duration><Work>PT24H0M0S</Work><PercentComplete>100</PercentComplete>" +
            "<TotalSlack>0</TotalSlack><ConstraintType>2</ConstraintType><Text1>ok</Text1><Number3>4</Number3>" +
            "<Baseline><Number>0</Number><Finish>2026-03-04T17:00:00</Finish></Baseline></Task>" +
            "<Task><UID>3</UID><ID>3</ID><Name>Build</Name><Duration>PT40H0M0S</Duration><PercentComplete>0</PercentComplete><TotalSlack>4800</TotalSlack>" +
            "<PredecessorLink><PredecessorUID>2</PredecessorUID><Type>3</Type><LinkLag>4800</LinkLag></PredecessorLink></Task>" +
            "<Task><UID>4</UID><ID>4</ID><Name>Done</Name><Milestone>1</Milestone><Duration>PT0H0M0S</Duration><PercentComplete>0</PercentComplete><TotalSlack>4800</TotalSlack>" +
            "<PredecessorLink><PredecessorUID>3</PredecessorUID></PredecessorLink></Task>";

        /// <summary>
        /// Assigns resource Ann to task UID 2 only, so only Design should report a resource name.
        /// </summary>
        private const string PlanResources =
            "<Resources><Resource><UID>1</UID><Name>Ann</Name></Resource></Resources>" +
            "<Assignments><Assignment><TaskUID>2</TaskUID><ResourceUID>1</ResourceUID></Assignment></Assignments>";

        /// <summary>
        /// Full path of Plan.xml, which has a status date, resources and the five tasks.
        /// </summary>
        private readonly string plan;

        /// <summary>
        /// Full path of Other.xml: two bare tasks with no status date, used as a second file and as
        /// the readable file next to failing ones.
        /// </summary>
        private readonly string other;

        public TaskProviderTests()
        {
            Globals.AppDataPath = Directory.CreateTempSubdirectory("spa-tasks-").FullName;
            plan = WriteProject("Plan.xml", "<StatusDate>2026-03-10T08:00:00</StatusDate><Tasks>" + PlanTasks + "</Tasks>" + PlanResources);
            other = WriteProject("Other.xml", "<Tasks><Task><UID>7</UID><ID>1</ID><Name>A</Name></Task><Task><UID>8</UID><ID>2</ID><Name>B</Name></Task></Tasks>");
        }

        public void Dispose()
        {
            Directory.Delete(Globals.AppDataPath, true);
        }

        private static string WriteProject(string name, string content)
        {
            string path = Path.Combine(Globals.AppDataPath, name);
            // Wraps the content in a Project root in the Microsoft Project XML namespace, so the
            // fixtures only need to give the inner elements.
            System.IO.File.WriteAllText(path, "<Project xmlns=\"http://schemas.microsoft.com/project\">" + content + "</Project>");
            return path;
        }

        /// <summary>
        /// ProjectData carries the full path and Name only the file name; RenderItemName is
        /// expected to return that Name.
        /// </summary>
        private static ProjectItemData Item(string path)
        {
            return new ProjectItemData { Name = Path.GetFileName(path), ProjectData = path };
        }

        private static ProjectSetItem Set(string providerId, params ProjectFileSet[] files)
        {
            ProjectSetItem set = new ProjectSetItem { Name = "Set", TaskProviderId = providerId };
            set.ProjectFiles.AddRange(files);
            return set;
        }

        private static ProjectFileSet FileSet(string path)
        {
            // Identifier holds the full path. The extractor's result keys are expected to carry it
            // back as ProjectItemData.ProjectData.
            return new ProjectFileSet { FileName = Path.GetFileName(path), Identifier = path };
        }

        [Fact]
        public void ProviderReadsFieldsLinksFiltersAndCustomFieldsFromTheFile()
        {
            MSProjectTaskProvider provider = new MSProjectTaskProvider();

            Assert.Equal(new[] { "All Tasks", "Critical", "Milestones", "Summary Tasks", "Completed Tasks", "Incomplete Tasks" }, provider.GetFilterList(Item(plan)));
            Assert.Equal(new[] { "Text1", "Number3" }, provider.GetCustomFields().Select(f => f.Name));
            List<IBelrovelTask> tasks = provider.GetTasks(Item(plan));

            // UID 0, the project summary task, is not returned, so list index 0 is the Phase task.
            Assert.Equal(new[] { 1, 2, 3, 4 }, tasks.Select(t => t.UniqueID));
            IBelrovelTask design = tasks[1], build = tasks[2], done = tasks[3];
            Assert.Equal(new DateTime(2026, 3, 10, 8, 0, 0), design.StatusDate);
            // Duration is in days: the 16-hour duration reads as 2.0, which implies 8 hours per
            // day. Work stays in hours (24.0).
            Assert.Equal(2.0, design.Duration);
            Assert.Equal(24.0, design.GetFieldValue("Work"));
            Assert.Equal("Must Start On", design.ConstraintType);
            Assert.Equal("Ann", design.ResourceNames);
            Assert.Equal(new DateTime(2026, 3, 4, 17, 0, 0), design.BaselineFinish);
            Assert.Equal("ok", design.GetFieldValue("Text1"));
            Assert.Equal(4.0, design.GetFieldValue("Number3"));
            // Design gets Critical because its TotalSlack is 0, and Completed Tasks because it is
            // 100% done.
            Assert.Equal(new[] { "All Tasks", "Critical", "Completed Tasks" }, design.Filters);
            Assert.Equal(new[] { "All Tasks", "Incomplete Tasks" }, build.Filters);
            // A slack of 4800 is expected to read as 1.0 day, the same ratio that turns the 4800
            // link lag into 1.0.
            Assert.Equal(1.0, build.TotalSlack);
            TaskLink link = Assert.Single(build.PredecessorLinks);
            // Link type 3 maps to "SS". The link without a Type, checked next, defaults to "FS".
            Assert.Equal((2, "SS", 1.0), (link.PredecessorUID, link.Type, link.Lag));
            Assert.Equal("FS", Assert.Single(done.PredecessorLinks).Type);
            Assert.Contains("Milestones", done.Filters);
            Assert.Contains("Summary Tasks", tasks[0].Filters);
            Assert.Equal(Item(other).Name, provider.RenderItemName(Item(other)));
            // Other.xml has no StatusDate element, so its tasks report null.
            Assert.Null(provider.GetTasks(Item(other)).First().StatusDate);
        }

        [Fact]
        public void PerformFilterOnTasksMarksFoundTasksAndListsUnknownIds()
        {
            MSProjectTaskProvider provider = new MSProjectTaskProvider();
            // With no active project set, filtering fails and leaves a message in LastError.
            Assert.False(provider.PerformFilterOnTasks(new List<string> { "2" }, true, ""));
            Assert.False(String.IsNullOrEmpty(provider.LastError));

            provider.SetActiveProject(Item(plan));
            Assert.True(provider.PerformFilterOnTasks(new List<string> { "2", "3", "99" }, true, "Text1"));

            Assert.Equal("99", Assert.Single(provider.ErrorTasks).Id);
            // Marked is read in UID order 1 to 4. Only UIDs 2 and 3 were listed and found; "99"
            // matched nothing and went to ErrorTasks instead.
            Assert.Equal(new[] { false, true, true, false }, provider.GetTasks(Item(plan)).Select(t => (bool)t.GetFieldValue("Marked")));
        }

        [Fact]
        public void ExtractTasksReadsEveryFileOfASetWithFieldMaps()
        {
            // Saves a map so that Text2 takes the value of Text1. The test then expects Design's
            // Text2 to hold "ok".
            new FieldMapItemManager().SaveItems(new List<FieldMap> { new FieldMap { FieldName = "Text2", MappedField = "Text1" } });
            Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> extracted = new Dictionary<ExtractedTaskInformation, List<IBelrovelTask>>();
            Dictionary<string, ProjectInformation> info = new Dictionary<string, ProjectInformation>();
            TaskAbstracter abstracter = new TaskAbstracter();
            List<string> events = new List<string>();
            // The checks run in this order, so an event with several flags set is labelled by the
            // first one that matches. "?" would show an event that fits none.
            abstracter.TaskExtractionEvent += (s, e) => events.Add(e.NewFile ? "new " + e.ProjectName : e.TaskCount > 0 ? "count " + e.TaskCount : e.TaskExtracted ? "task" : e.LastTask ? "last" : "?");

            Assert.True(abstracter.ExtractTasks(extracted, info, new List<ProjectSetItem> { Set(MSProjectTaskProvider.ProviderId, FileSet(plan), FileSet(other)) }, true));

            // The lookup uses a freshly built key, so it relies on ExtractedTaskInformation
            // matching keys by content rather than by reference.
            ExtractedTaskInformation planKey = new ExtractedTaskInformation { TaskProviderId = MSProjectTaskProvider.ProviderId, ProjectItemData = Item(plan) };
            Assert.Equal(new[] { 4, 2 }, extracted.Values.Select(v => v.Count));
            Assert.Equal("ok", extracted[planKey][1].GetFieldValue("Text2"));
            Assert.Equal(new DateTime(2026, 3, 10, 8, 0, 0), info[plan].StatusDate);
            Assert.Equal(2, info[other].TaskCount);
            // Each file raises one event that starts it, then its task count, then one event per
            // task, then a closing event, and files follow their order in the set.
            Assert.Equal(new[] { "new Plan.xml", "count 4", "task", "task", "task", "task", "last", "new Other.xml", "count 2", "task", "task", "last" }, events);
            Assert.Empty(abstracter.WarningList);
        }

        [Theory]
        [InlineData(false, "", "", "", "", "1 2 3 4", false)]
        [InlineData(true, "quick", "Duration", ">", "1", "2 3", false)]
        [InlineData(true, "quick", "Duration", "", "1", "1 2 3 4", true)]
        [InlineData(true, "custom", "", "", "Long", "3", false)]
        [InlineData(true, "custom", "", "", "Missing", "1 2 3 4", true)]
        [InlineData(true, "project", "", "", "Milestones", "4", false)]
        [InlineData(true, "project", "", "", "Late Tasks", "1 2 3 4", true)]
        public void EachPrefilterKindNarrowsTheTasks(bool using_, string kind, string field, string op, string value, string expected, bool warns)
        {
            // Saves one custom filter, "Long": Duration >= 5 days. Of the fixture tasks only
            // Build, at 40 hours or 5 days, passes it.
            new FilterItemManager().SaveFilterItems(new List<FilterItem>
            {
                new FilterItem { ID = Guid.NewGuid(), Name = "Long", Editable = true, Items = { new FilterItemDetails { FieldName = "Duration", Operator = ComparisonOperator.GreaterThanOrEqual, Value = "5" } } }
            });
            ProjectFileSet file = FileSet(plan);
            file.UsingPrefilter = using_;
            file.UseQuickFilter = kind == "quick";
            file.UseSPAFilter = kind == "custom";
            file.QuickFilterName = field;
            file.OperatorType = op;
            file.QuickFilterValue = value;
            // The same value goes into both name fields, so each filter kind finds its value
            // whichever field it reads. The project kind sets neither flag above.
            file.CustomFilterName = value;
            Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> extracted = new Dictionary<ExtractedTaskInformation, List<IBelrovelTask>>();
            TaskAbstracter abstracter = new TaskAbstracter();

            Assert.True(abstracter.ExtractTasks(extracted, new Dictionary<string, ProjectInformation>(), new List<ProjectSetItem> { Set(MSProjectTaskProvider.ProviderId, file) }, true));

            // Worked cases: "Duration > 1" keeps Design (2) and Build (5). An empty operator, an
            // unknown custom filter or a project filter the provider does not list all keep every
            // task, and each is expected to add one warning.
            Assert.Equal(expected, String.Join(" ", extracted.Single().Value.Select(t => t.UniqueID)));
            Assert.Equal(warns, abstracter.WarningList.Count == 1);
            extracted.Clear();
            // Passing false for the last argument turns prefilters off, so all four tasks come
            // back even though the file set still asks for a filter.
            new TaskAbstracter().ExtractTasks(extracted, new Dictionary<string, ProjectInformation>(), new List<ProjectSetItem> { Set(MSProjectTaskProvider.ProviderId, file) }, false);
            Assert.Equal(4, extracted.Single().Value.Count);
        }

        [Fact]
        public void UnreadableProjectsGoToErrorListAndTheRestIsRead()
        {
            string missing = Path.Combine(Globals.AppDataPath, "Missing.xml");
            Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> extracted = new Dictionary<ExtractedTaskInformation, List<IBelrovelTask>>();
            TaskAbstracter abstracter = new TaskAbstracter();

            // The first set has one missing file and one readable file. The second set names a
            // provider that cannot be found, so Plan.xml in it is never read.
            bool result = abstracter.ExtractTasks(extracted, new Dictionary<string, ProjectInformation>(),
                new List<ProjectSetItem> { Set(MSProjectTaskProvider.ProviderId, FileSet(missing), FileSet(other)), Set("no-such-provider", FileSet(plan)) }, true);

            // The result is false because errors occurred, yet the readable file's tasks are still
            // added.
            Assert.False(result);
            Assert.Equal(2, abstracter.ErrorList.Count);
            // Errors are listed in the order they occur, so the missing file comes first and the
            // unknown-provider error second.
            Assert.Contains("Missing.xml", abstracter.ErrorList[0]);
            Assert.Equal(Item(other).ProjectData, extracted.Single().Key.ProjectItemData.ProjectData);
        }

        [Fact]
        public void AddProjectsWithoutALoadableProviderReportsTheError()
        {
            ProjectPlatformHelper helper = new ProjectPlatformHelper();

            // A provider id that cannot be loaded makes AddProjects return null and record the
            // error on the helper.
            Assert.Null(helper.AddProjects(new List<string> { "no-such-provider" }));

            Assert.True(helper.HadError);
            Assert.NotNull(helper.LastError);
            Assert.True(ProjectUtils.IsRequiredProjectVersion());
        }
    }
}
