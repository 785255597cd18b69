using System;
using System.Collections.Generic;
using System.Linq;
using SPACommon;

namespace SPAInternal
{
    /// <summary>
    /// Analyses of one project's tasks for the automation calls: loops in the predecessor links,
    /// the longest path of driving predecessors, and the comparison of two versions.
    /// </summary>
    public static class ScheduleAnalysis
    {
        /// <summary>
        /// The loops in the predecessor links. A loop is a strongly connected component of the link
        /// network with more than one task, or a task linked to itself; summary tasks count as they
        /// are linked. Each loop lists its tasks from its smallest UniqueID on, following the links
        /// from predecessor to successor; the loops are ordered by their smallest UniqueID. Links to
        /// tasks not in the list are ignored.
        /// </summary>
        public static List<List<IBelrovelTask>> FindCircularDependencies(List<IBelrovelTask> tasks)
        {
            Dictionary<int, IBelrovelTask> byUid = IndexByUniqueID(tasks);
            Dictionary<int, List<int>> successors = byUid.Keys.ToDictionary(uid => uid, uid => new List<int>());
            foreach (IBelrovelTask task in byUid.Values)
            {
                foreach (TaskLink link in task.PredecessorLinks ?? new List<TaskLink>())
                {
                    if (successors.ContainsKey(link.PredecessorUID))
                    {
                        successors[link.PredecessorUID].Add(task.UniqueID);
                    }
                }
            }
            foreach (List<int> next in successors.Values)
            {
                next.Sort();
            }

            List<List<IBelrovelTask>> loops = new List<List<IBelrovelTask>>();
            foreach (List<int> component in StronglyConnectedComponents(successors))
            {
                int first = component.Min();
                if (component.Count > 1 || successors[first].Contains(first))
                {
                    loops.Add(OrderLoop(first, new HashSet<int>(component), successors).Select(uid => byUid[uid]).ToList());
                }
            }
            return loops.OrderBy(loop => loop[0].UniqueID).ToList();
        }

        /// <summary>
        /// The longest path: from the non-summary task that finishes last (the smallest UniqueID on
        /// a tie), back through its driving predecessors, returned from the first task of the chain
        /// to that last task. Only non-summary tasks with a start and finish take part. The driving
        /// predecessor is the one whose relevant date plus lag is latest (the smallest UniqueID on a
        /// tie): its Finish for FS and FF links, its Start for SS and SF links; the lag's working
        /// days are added as calendar days. The chain stops when a task would repeat (a loop).
        /// </summary>
        public static List<IBelrovelTask> FindLongestPath(List<IBelrovelTask> tasks)
        {
            Dictionary<int, IBelrovelTask> byUid = IndexByUniqueID(tasks.Where(t => !t.Summary && t.Start.HasValue && t.Finish.HasValue));
            List<IBelrovelTask> path = new List<IBelrovelTask>();
            IBelrovelTask current = byUid.Values.OrderByDescending(t => t.Finish.Value).ThenBy(t => t.UniqueID).FirstOrDefault();
            HashSet<int> seen = new HashSet<int>();
            while (current != null && seen.Add(current.UniqueID))
            {
                path.Insert(0, current);
                IBelrovelTask driving = null;
                DateTime latest = DateTime.MinValue;
                foreach (TaskLink link in current.PredecessorLinks ?? new List<TaskLink>())
                {
                    IBelrovelTask predecessor;
                    if (!byUid.TryGetValue(link.PredecessorUID, out predecessor))
                    {
                        continue;
                    }
                    bool fromStart = link.Type == "SS" || link.Type == "SF";
                    DateTime date = (fromStart ? predecessor.Start.Value : predecessor.Finish.Value).AddDays(link.Lag);
                    if (driving == null || date > latest || (date == latest && predecessor.UniqueID < driving.UniqueID))
                    {
                        driving = predecessor;
                        latest = date;
                    }
                }
                current = driving;
            }
            return path;
        }

        /// <summary>
        /// Two versions of a project compared task by task by UniqueID.
        /// </summary>
        public static ScheduleComparison CompareSchedules(List<IBelrovelTask> oldTasks, List<IBelrovelTask> newTasks)
        {
            Dictionary<int, IBelrovelTask> oldByUid = IndexByUniqueID(oldTasks);
            Dictionary<int, IBelrovelTask> newByUid = IndexByUniqueID(newTasks);
            ScheduleComparison comparison = new ScheduleComparison();
            foreach (IBelrovelTask task in newByUid.Values)
            {
                IBelrovelTask old;
                if (!oldByUid.TryGetValue(task.UniqueID, out old))
                {
                    comparison.Added.Add(task);
                }
                else if (old.Start != task.Start || old.Finish != task.Finish || old.Duration != task.Duration)
                {
                    comparison.Changed.Add(task);
                }
            }
            comparison.Removed.AddRange(oldByUid.Values.Where(t => !newByUid.ContainsKey(t.UniqueID)));
            comparison.Summary = String.Format("{0} tasks in the old version, {1} in the new: {2} added, {3} removed and {4} changed (start, finish or duration).",
                oldByUid.Count, newByUid.Count, comparison.Added.Count, comparison.Removed.Count, comparison.Changed.Count);
            return comparison;
        }

        /// <summary>
        /// The tasks by UniqueID, in their order; the first of a repeated UniqueID is kept.
        /// </summary>
        private static Dictionary<int, IBelrovelTask> IndexByUniqueID(IEnumerable<IBelrovelTask> tasks)
        {
            Dictionary<int, IBelrovelTask> byUid = new Dictionary<int, IBelrovelTask>();
            foreach (IBelrovelTask task in tasks)
            {
                if (!byUid.ContainsKey(task.UniqueID))
                {
                    byUid.Add(task.UniqueID, task);
                }
            }
            return byUid;
        }

        /// <summary>
        /// Tarjan's strongly connected components, without recursion so long chains cannot
        /// overflow the stack.
        /// </summary>
        private static List<List<int>> StronglyConnectedComponents(Dictionary<int, List<int>> successors)
        {
            Dictionary<int, int> index = new Dictionary<int, int>();
            Dictionary<int, int> low = new Dictionary<int, int>();
            Stack<int> open = new Stack<int>();
            HashSet<int> onStack = new HashSet<int>();
            List<List<int>> components = new List<List<int>>();
            foreach (int root in successors.Keys)
            {
                if (index.ContainsKey(root))
                {
                    continue;
                }
                Stack<KeyValuePair<int, int>> work = new Stack<KeyValuePair<int, int>>();
                work.Push(new KeyValuePair<int, int>(root, 0));
                while (work.Count > 0)
                {
                    KeyValuePair<int, int> frame = work.Pop();
                    int v = frame.Key;
                    int i = frame.Value;
                    if (i == 0)
                    {
                        low[v] = index.Count;
                        index[v] = low[v];
                        open.Push(v);
                        onStack.Add(v);
                    }
                    bool descended = false;
                    for (; i < successors[v].Count && !descended; i++)
                    {
                        int w = successors[v][i];
                        if (!index.ContainsKey(w))
                        {
                            work.Push(new KeyValuePair<int, int>(v, i + 1));
                            work.Push(new KeyValuePair<int, int>(w, 0));
                            descended = true;
                        }
                        else if (onStack.Contains(w))
                        {
                            low[v] = Math.Min(low[v], index[w]);
                        }
                    }
                    if (descended)
                    {
                        continue;
                    }
                    if (low[v] == index[v])
                    {
                        List<int> component = new List<int>();
                        int w;
                        do
                        {
                            w = open.Pop();
                            onStack.Remove(w);
                            component.Add(w);
                        }
                        while (w != v);
                        components.Add(component);
                    }
                    if (work.Count > 0)
                    {
                        int parent = work.Peek().Key;
                        low[parent] = Math.Min(low[parent], low[v]);
                    }
                }
            }
            return components;
        }

        /// <summary>
        /// A loop's tasks from the first one, each followed by the successors it leads to
        /// (depth first, smallest UniqueID first), so a simple loop comes out in link order.
        /// </summary>
        private static List<int> OrderLoop(int first, HashSet<int> members, Dictionary<int, List<int>> successors)
        {
            List<int> order = new List<int>();
            Stack<int> pending = new Stack<int>();
            pending.Push(first);
            while (pending.Count > 0)
            {
                int uid = pending.Pop();
                if (order.Contains(uid))
                {
                    continue;
                }
                order.Add(uid);
                foreach (int next in Enumerable.Reverse(successors[uid]).Where(members.Contains))
                {
                    pending.Push(next);
                }
            }
            return order;
        }
    }

    /// <summary>
    /// Two versions of a project compared: the tasks added (from the new version), removed (from
    /// the old) and changed in start, finish or duration (from the new), with a summary of counts.
    /// </summary>
    public class ScheduleComparison
    {
        public ScheduleComparison()
        {
            Added = new List<IBelrovelTask>();
            Removed = new List<IBelrovelTask>();
            Changed = new List<IBelrovelTask>();
        }

        public List<IBelrovelTask> Added { get; private set; }

        public List<IBelrovelTask> Removed { get; private set; }

        public List<IBelrovelTask> Changed { get; private set; }

        public string Summary { get; set; }
    }
}
