/*
 * Checks ScheduleAnalysis on small January 2026 networks built with Task and Link. A link names
 * its predecessor by UniqueID and defaults to finish-to-start with no lag. The tests cover
 * circular links, the driving path back from the last task, and a comparison of two versions of a
 * task list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SPACommon;
using SPAInternal;
using Xunit;

namespace SPA.Tests
{
    public class ScheduleAnalysisTests
    {
        /// <summary>
        /// uid is used for both UniqueID and ID; start and finish are day numbers in January 2026.
        /// </summary>
        private static BelrovelTask Task(int uid, string name, int startDay = 1, int finishDay = 1, double duration = 1)
        {
            return new BelrovelTask { UniqueID = uid, ID = uid, Name = name, Start = new DateTime(2026, 1, startDay), Finish = new DateTime(2026, 1, finishDay), Duration = duration };
        }

        private static void Link(BelrovelTask task, int predecessorUid, string type = "FS", double lag = 0)
        {
            task.PredecessorLinks.Add(new TaskLink { PredecessorUID = predecessorUid, Type = type, Lag = lag });
        }

        private static string Names(IEnumerable<IBelrovelTask> tasks)
        {
            return String.Join(",", tasks.Select(t => t.Name));
        }

        [Theory]
        [InlineData(true, "B,C|E,G,F|H")]
        [InlineData(false, "")]
        public void CircularDependenciesAreTheLinkedLoops(bool withLoops, string expected)
        {
            // A -> B -> C -> D and E -> G -> F; the loops close C -> B, F -> E and H -> H.
            BelrovelTask a = Task(1, "A"), b = Task(2, "B"), c = Task(3, "C"), d = Task(4, "D");
            BelrovelTask e = Task(5, "E"), f = Task(6, "F"), g = Task(7, "G"), h = Task(8, "H");
            Link(b, 1);
            Link(c, 2);
            Link(d, 3);
            Link(g, 5);
            Link(f, 7);
            if (withLoops)
            {
                Link(b, 3);
                Link(e, 6);
                Link(h, 8);
            }
            List<IBelrovelTask> tasks = new List<IBelrovelTask> { h, g, f, e, d, c, b, a };

            List<List<IBelrovelTask>> loops = ScheduleAnalysis.FindCircularDependencies(tasks);

            // The list is given in reverse, yet the expected loops are B, E, H. Each loop starts
            // with its lowest UniqueID and follows successors (E -> G -> F). Tasks that only lead
            // into or out of a loop, A and D, are left out, and H, linked to itself, forms a loop
            // of one.
            Assert.Equal(expected, String.Join("|", loops.Select(Names)));
        }

        [Fact]
        public void LongestPathFollowsTheDrivingPredecessorsWithTheirLags()
        {
            BelrovelTask a = Task(1, "A", 1, 5), b = Task(2, "B", 1, 8), c = Task(3, "C", 12, 20), d = Task(4, "D", 14, 18), f = Task(6, "F", 24, 25);
            BelrovelTask summary = Task(5, "Summary", 1, 30);
            summary.Summary = true;
            Link(c, 1, "FS", 5);   // Jan 10 beats B's finish Jan 8
            Link(c, 2);
            Link(d, 3, "SS", 2);   // C's start Jan 12 + 2
            Link(f, 3);            // C's finish Jan 20
            Link(f, 4, "FF", 3);   // D's finish Jan 18 + 3 = Jan 21 drives
            Link(f, 2, "SS", 15);  // B's start Jan 1 + 15 = Jan 16
            // The summary task finishes on 30 January, later than D's 21 January, yet D still
            // drives F, so the summary is not taken as a driver.
            Link(f, 5);
            Link(a, 6);            // a loop back: the chain stops at the repeat

            // The path ends at F, the latest finish once the summary is set aside, and runs back
            // through each driver: F from D, D from C and C from A. A's link back to F would
            // repeat F, so the chain stops there.
            List<IBelrovelTask> path = ScheduleAnalysis.FindLongestPath(new List<IBelrovelTask> { summary, a, b, c, d, f });

            Assert.Equal("A,C,D,F", Names(path));
            // An empty task list gives an empty path.
            Assert.Empty(ScheduleAnalysis.FindLongestPath(new List<IBelrovelTask>()));
        }

        [Fact]
        public void CompareFindsAddedRemovedAndChangedTasks()
        {
            List<IBelrovelTask> oldTasks = new List<IBelrovelTask> { Task(1, "Same", 1, 2), Task(2, "Moved", 1, 2), Task(3, "Dropped"), Task(5, "Longer", 1, 2, 2) };
            List<IBelrovelTask> newTasks = new List<IBelrovelTask> { Task(1, "Same", 1, 2), Task(2, "Moved", 1, 3), Task(4, "New"), Task(5, "Longer", 1, 2, 3) };

            // Tasks are paired by UniqueID: 3 exists only in the old list and 4 only in the new.
            // Moved finishes a day later and Longer's duration goes from 2 to 3, while Same is
            // unchanged.
            ScheduleComparison comparison = ScheduleAnalysis.CompareSchedules(oldTasks, newTasks);

            Assert.Equal("New", Names(comparison.Added));
            Assert.Equal("Dropped", Names(comparison.Removed));
            Assert.Equal("Moved,Longer", Names(comparison.Changed));
            Assert.Equal("4 tasks in the old version, 4 in the new: 1 added, 1 removed and 2 changed (start, finish or duration).", comparison.Summary);
        }
    }
}
