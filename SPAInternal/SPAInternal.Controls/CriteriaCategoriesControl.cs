using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SPACommon;
using SPACommon.Objects;
using SPAInternal.Objects;

namespace SPAInternal.Controls
{
    /// <summary>
    /// The criteria library as a tree grouped by scoring source, with a check box per criterion.
    /// The library is read when the control is made and again by RebindCategoryTree; additions
    /// and deletions stay in memory until SaveCriteriaChanges.
    /// </summary>
    public class CriteriaCategoriesControl : UserControl
    {
        public static readonly RoutedEvent SingleSelectionChangedEvent = EventManager.RegisterRoutedEvent("SingleSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CriteriaCategoriesControl));

        private static readonly string[] CategoryNames = { "Library criteria", "Project filters", "Custom filters" };

        private readonly TreeView tree = new TreeView();

        private List<Criteria> criteriaList = new List<Criteria>();

        /// <summary>
        /// FilterIds deleted since the last save; SaveCriteriaChanges takes them out of the saved
        /// report sets.
        /// </summary>
        private readonly List<string> deletedIds = new List<string>();

        public CriteriaCategoriesControl()
        {
            Content = tree;
            tree.SelectedItemChanged += delegate { RaiseEvent(new RoutedEventArgs(SingleSelectionChangedEvent, this)); };
            RebindCategoryTree();
        }

        /// <summary>
        /// Raised when the selected criterion changes.
        /// </summary>
        public event RoutedEventHandler SingleSelectionChanged
        {
            add { AddHandler(SingleSelectionChangedEvent, value); }
            remove { RemoveHandler(SingleSelectionChangedEvent, value); }
        }

        /// <summary>
        /// Every criterion of the library, including unsaved additions.
        /// </summary>
        public IEnumerable<Criteria> CriteriaList
        {
            get { return criteriaList; }
        }

        /// <summary>
        /// The ticked criteria, in tree order.
        /// </summary>
        public List<Criteria> CheckedCriteria
        {
            get
            {
                return Nodes.Where(n => ((CheckBox)n.Header).IsChecked == true).Select(n => (Criteria)n.Tag).ToList();
            }
        }

        /// <summary>
        /// The selected criterion; null when nothing or a category is selected.
        /// </summary>
        public Criteria SelectedCriteria
        {
            get
            {
                TreeViewItem node = tree.SelectedItem as TreeViewItem;
                return node == null ? null : node.Tag as Criteria;
            }
        }

        /// <summary>
        /// Re-reads the library file and rebuilds the tree; unsaved changes, ticks and the
        /// selection are dropped.
        /// </summary>
        public void RebindCategoryTree()
        {
            List<Criteria> list = new List<Criteria>();
            new CriteriaFileManager().Open(ref list, LibraryPath, false);
            criteriaList = list;
            deletedIds.Clear();
            tree.Items.Clear();
            foreach (string name in CategoryNames)
            {
                tree.Items.Add(new TreeViewItem { Header = name, IsExpanded = true });
            }
            foreach (Criteria criteria in criteriaList.OrderBy(c => c.Name))
            {
                AddNode(criteria);
            }
        }

        public void AddNewCriteria(Criteria criteria)
        {
            criteriaList.Add(criteria);
            AddNode(criteria);
        }

        public void SetSelection(Criteria criteria)
        {
            TreeViewItem node = FindNode(criteria);
            if (node != null)
            {
                ((TreeViewItem)node.Parent).IsExpanded = true;
                node.IsSelected = true;
                node.BringIntoView();
            }
        }

        /// <summary>
        /// Removes the criterion from the library; the next SaveCriteriaChanges also removes it
        /// from every report of the saved sets. A selected criterion passes the selection to its
        /// category.
        /// </summary>
        public void DeleteCriteria(Criteria criteria)
        {
            criteriaList.Remove(criteria);
            deletedIds.Add(criteria.FilterId);
            TreeViewItem node = FindNode(criteria);
            if (node != null)
            {
                TreeViewItem category = (TreeViewItem)node.Parent;
                if (node.IsSelected)
                {
                    category.IsSelected = true;
                }
                category.Items.Remove(node);
            }
        }

        /// <summary>
        /// Writes the library, takes deleted criteria out of the saved report sets and refreshes
        /// the names shown.
        /// </summary>
        public void SaveCriteriaChanges()
        {
            new CriteriaFileManager().Save(criteriaList, LibraryPath);
            if (deletedIds.Count > 0)
            {
                SetItemManager setManager = new SetItemManager();
                List<SetBase> sets = setManager.LoadSets();
                foreach (ReportItem reportItem in sets.OfType<ReportSetItem>().SelectMany(s => s.ReportItems))
                {
                    reportItem.ReportItems.RemoveAll(p => deletedIds.Contains(p.CriteriaId));
                }
                setManager.SaveSets(sets);
                deletedIds.Clear();
            }
            foreach (TreeViewItem node in Nodes)
            {
                ((CheckBox)node.Header).Content = ((Criteria)node.Tag).Name;
            }
        }

        private static string LibraryPath
        {
            get { return Path.Combine(Globals.AppDataPath, Globals.CriteriaLibraryFileName); }
        }

        private IEnumerable<TreeViewItem> Nodes
        {
            get { return tree.Items.Cast<TreeViewItem>().SelectMany(c => c.Items.Cast<TreeViewItem>()); }
        }

        private TreeViewItem FindNode(Criteria criteria)
        {
            return Nodes.FirstOrDefault(n => n.Tag.Equals(criteria));
        }

        /// <summary>
        /// Files the criterion under its scoring source; custom filters are UserCriteria.
        /// </summary>
        private void AddNode(Criteria criteria)
        {
            int category = criteria.ScoringSource == ScoringSource.SPACriteria ? 0 : (criteria.ScoringSource == ScoringSource.Filters ? 1 : 2);
            TreeViewItem node = new TreeViewItem { Header = new CheckBox { Content = criteria.Name }, Tag = criteria };
            ((TreeViewItem)tree.Items[category]).Items.Add(node);
        }
    }
}
