using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SPACommon.Objects;

namespace SPAInternal.Controls
{
    /// <summary>
    /// The criteria library as a tree grouped by scoring source, with a check box per criterion.
    /// </summary>
    public class CriteriaCategoriesControl : UserControl
    {
        public static readonly RoutedEvent SingleSelectionChangedEvent = EventManager.RegisterRoutedEvent("SingleSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CriteriaCategoriesControl));

        /// <summary>
        /// Raised when the selected criterion changes.
        /// </summary>
        public event RoutedEventHandler SingleSelectionChanged
        {
            add { AddHandler(SingleSelectionChangedEvent, value); }
            remove { RemoveHandler(SingleSelectionChangedEvent, value); }
        }

        public IEnumerable<Criteria> CriteriaList
        {
            get { throw new NotImplementedException("#8"); }
        }

        public List<Criteria> CheckedCriteria
        {
            get { throw new NotImplementedException("#8"); }
        }

        public Criteria SelectedCriteria
        {
            get { throw new NotImplementedException("#8"); }
        }

        public void RebindCategoryTree()
        {
            throw new NotImplementedException("#8");
        }

        public void AddNewCriteria(Criteria criteria)
        {
            throw new NotImplementedException("#8");
        }

        public void SetSelection(Criteria criteria)
        {
            throw new NotImplementedException("#8");
        }

        public void DeleteCriteria(Criteria criteria)
        {
            throw new NotImplementedException("#8");
        }

        public void SaveCriteriaChanges()
        {
            throw new NotImplementedException("#8");
        }
    }
}
