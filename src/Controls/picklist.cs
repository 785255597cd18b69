/*
 * Moves items between two lists supplied by the control template, and reorders the chosen list, in
 * response to six routed commands. OnInitialized binds each command to a handler. OnApplyTemplate
 * caches the two named template parts that every handler works on, so the handlers depend on the
 * template having been applied. Adding and removing snapshot either the selected items or all
 * items of one part's ItemsSource, append them to the other part's ItemsSource (creating that list
 * if it is missing), then remove them from the source list. Moving up or down reorders the
 * selected entry in the chosen part's ItemsSource when that source is an
 * ObservableCollection<Criteria>.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SPACommon.Objects;

namespace SPA.Controls
{
    /// <summary>
    /// Declares the two named parts that OnApplyTemplate looks up; a template that lacks either
    /// part, or supplies one that is not an ItemsControl, leaves the matching field null.
    /// </summary>
    [TemplatePart(Name = "PART_UnSelectedItemsListBox", Type = typeof(ItemsControl))]
    [TemplatePart(Name = "PART_SelectedItemsListBox", Type = typeof(ItemsControl))]
    public class PickList : ItemsControl
    {
        /// <summary>
        /// Cached template part holding the items not yet chosen; it is null until OnApplyTemplate
        /// finds it.
        /// </summary>
        private ItemsControl _nonUsedItemsListBox;
        /// <summary>
        /// Cached template part holding the chosen items; both the move and the reorder handlers
        /// read its ItemsSource.
        /// </summary>
        private ItemsControl _usedItemsListBox;
        private DataTemplate _unselectedItemsHeader;
        private DataTemplate _selectedItemsHeader;
        public static readonly DependencyProperty SelectedItemsHeaderTemplateProperty = DependencyProperty.Register("SelectedItemsHeaderTemplate", typeof(DataTemplate), typeof(PickList), new UIPropertyMetadata(null));
        public static readonly DependencyProperty UnSelectedItemsHeaderTemplateProperty = DependencyProperty.Register("UnSelectedItemsHeaderTemplate", typeof(DataTemplate), typeof(PickList), new UIPropertyMetadata(null));
        /// <summary>
        /// Typed as IList with default metadata, so the value is null until something sets it.
        /// </summary>
        public static readonly DependencyProperty ChosenItemsProperty = DependencyProperty.Register("ChosenItems", typeof(IList), typeof(PickList), new UIPropertyMetadata());

        /// <summary>
        /// Each command is handled by a CommandBinding added in OnInitialized: Add and Remove act
        /// on the current selection, the All variants act on every item, and MoveItemUp and
        /// MoveItemDown act on the chosen list's selected entry.
        /// </summary>
        public static RoutedCommand RemoveItemCommand = new RoutedCommand("RemoveItemCommand", typeof(PickList));
        public static RoutedCommand RemoveAllItemsCommand = new RoutedCommand("RemoveAllItemsCommand", typeof(PickList));
        public static RoutedCommand AddItemCommand = new RoutedCommand("AddItemCommand", typeof(PickList));
        public static RoutedCommand AddAllItemsCommand = new RoutedCommand("AddAllItemsCommand", typeof(PickList));
        public static RoutedCommand MoveItemUpCommand = new RoutedCommand("MoveItemUpCommand", typeof(PickList));
        public static RoutedCommand MoveItemDownCommand = new RoutedCommand("MoveItemDownCommand", typeof(PickList));

        [Bindable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList ChosenItems
        {
            get { return (IList)GetValue(ChosenItemsProperty); }
            set { SetValue(ChosenItemsProperty, value); }
        }
        public DataTemplate SelectedItemsHeaderTemplate
        {
            get { return (DataTemplate)GetValue(SelectedItemsHeaderTemplateProperty); }
            set { SetValue(SelectedItemsHeaderTemplateProperty, value); }
        }
        public DataTemplate UnSelectedItemsHeaderTemplate
        {
            get { return (DataTemplate)GetValue(UnSelectedItemsHeaderTemplateProperty); }
            set { SetValue(UnSelectedItemsHeaderTemplateProperty, value); }
        }

        static PickList()
        {
            // Overriding the default style key makes WPF look up the theme style keyed by the
            // PickList type rather than the ItemsControl type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PickList), new FrameworkPropertyMetadata(typeof(PickList)));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The bindings go into this control's own CommandBindings, so a command is handled
            // when it is raised from this control or from an element inside it.
            CommandBinding cb = new CommandBinding(PickList.RemoveItemCommand, new ExecutedRoutedEventHandler(removeItemButton_Click));
            CommandBindings.Add(cb);

            cb = new CommandBinding(PickList.AddItemCommand, new ExecutedRoutedEventHandler(addItemButton_Click));
            CommandBindings.Add(cb);

            cb = new CommandBinding(PickList.RemoveAllItemsCommand, new ExecutedRoutedEventHandler(removeAllItemsButton_Click));
            CommandBindings.Add(cb);

            cb = new CommandBinding(PickList.AddAllItemsCommand, new ExecutedRoutedEventHandler(addAllItemsButton_Click));
            CommandBindings.Add(cb);

            cb = new CommandBinding(PickList.MoveItemUpCommand, new ExecutedRoutedEventHandler(moveItemUp_Click));
            CommandBindings.Add(cb);

            cb = new CommandBinding(PickList.MoveItemDownCommand, new ExecutedRoutedEventHandler(moveItemDown_Click));
            CommandBindings.Add(cb);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // FindName resolves names within the applied template; 'as' yields null for a part
            // that is missing or is not an ItemsControl, and MoveItems and MoveAllItems guard
            // against that null.
            _nonUsedItemsListBox = Template.FindName("PART_UnSelectedItemsListBox", this) as ItemsControl;
            _usedItemsListBox = Template.FindName("PART_SelectedItemsListBox", this) as ItemsControl;
        }

        /// <summary>
        /// These virtual hooks sit between the command handlers and the list moves, so a derived
        /// class can replace or extend what each command does.
        /// </summary>
        protected virtual void OnAddItems()
        {
            MoveItems(_nonUsedItemsListBox, _usedItemsListBox);
        }

        protected virtual void OnRemoveItems()
        {
            MoveItems(_usedItemsListBox, _nonUsedItemsListBox);
        }

        protected virtual void OnAddAllItems()
        {
            MoveAllItems(_nonUsedItemsListBox, _usedItemsListBox);
        }

        protected virtual void OnRemoveAllItems()
        {

            MoveAllItems(_usedItemsListBox, _nonUsedItemsListBox);
        }

        private void addItemButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            OnAddItems();
        }

        private void removeItemButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            OnRemoveItems();
        }

        private void addAllItemsButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            OnAddAllItems();
        }

        private void removeAllItemsButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            OnRemoveAllItems();
        }

        private void moveItemUp_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // Reordering only takes effect when the chosen part's ItemsSource is an
            // ObservableCollection<Criteria>; any other source type, or an empty collection,
            // leaves the command without effect.
            ObservableCollection<Criteria> chosenCriteria = _usedItemsListBox.ItemsSource as ObservableCollection<Criteria>;
            if (chosenCriteria != null && chosenCriteria.Count != 0)
            {
                // get the selected item index
                int selectedIndex = (int)_usedItemsListBox.GetValue(ListBox.SelectedIndexProperty);
                // if the selected item is the first one, do nothing
                if (selectedIndex < 1) return;
                // move up - by moving the selected item to the previous index
                chosenCriteria.Move(selectedIndex, selectedIndex - 1);
                // After Move, the item that was at selectedIndex sits at selectedIndex - 1. For
                // example, selecting index 3 moves the item to index 2 and scrolls to index 2,
                // which keeps the moved item in view. Scrolling only happens when the part is a
                // ListBox.
                ListBox lb = _usedItemsListBox as ListBox;
                if (lb != null)
                {
                    lb.ScrollIntoView(chosenCriteria[selectedIndex - 1]);
                }
            }
        }

        private void moveItemDown_Click(object sender, ExecutedRoutedEventArgs e)
        {
            ObservableCollection<Criteria> chosenCriteria = _usedItemsListBox.ItemsSource as ObservableCollection<Criteria>;
            if (chosenCriteria != null && chosenCriteria.Count != 0)
            {
                // get the selected item index
                int selectedIndex = (int)_usedItemsListBox.GetValue(ListBox.SelectedIndexProperty);
                // if the item is last in the list, do nothing
                if (selectedIndex < 0 || selectedIndex >= chosenCriteria.Count - 1) 
                    return;

                // move down - by moving the selected item to the next index.
                chosenCriteria.Move(selectedIndex, selectedIndex + 1);
                // With 5 items, selecting index 4 (the last item) returns early above, while
                // selecting index 2 moves that item to index 3 and scrolls to it.
                ListBox lb = _usedItemsListBox as ListBox;
                if (lb != null)
                {
                    lb.ScrollIntoView(chosenCriteria[selectedIndex + 1]);
                }
            }
        }

        private void MoveAllItems(ItemsControl fromControl, ItemsControl toControl)
        {
            if (fromControl != null && toControl != null)
            {
                // Every item of the source's ItemsSource is moved; if that source is not an IList,
                // nothing happens.
                IList fromControlList = fromControl.ItemsSource as IList;
                if (fromControlList != null)
                {
                    // The items are copied into a separate ArrayList first because
                    // MoveItemsBetweenLists removes them from fromControlList, and iterating the
                    // copy avoids changing the collection being enumerated.
                    IList itemsToMove = new ArrayList();
                    foreach (var item in fromControlList)
                    {
                        itemsToMove.Add(item);
                    }
                    IList toControlList = toControl.ItemsSource as IList;
                    // If the destination has no ItemsSource, CreateToControlItemsSource gives it a
                    // new empty list of the source list's type.
                    toControlList = CreateToControlItemsSource(toControl, toControlList, fromControlList);
                    MoveItemsBetweenLists(itemsToMove, toControlList, fromControlList);
                }
            }
        }

        private void MoveItems(ItemsControl fromControl, ItemsControl toControl)
        {
            if (fromControl != null && toControl != null)
            {
                // SelectedItems is read through the ListBox dependency property, so
                // multi-selection works when the part is a ListBox; a null result means nothing is
                // moved.
                IEnumerable selectedItems = fromControl.GetValue(ListBox.SelectedItemsProperty) as IEnumerable;
                if (selectedItems != null)
                {
                    // Taking the snapshot before any list changes means later removals from the
                    // source list cannot alter the collection being iterated.
                    IList itemsToMove = new ArrayList();
                    foreach (var item in selectedItems)
                    {
                        itemsToMove.Add(item);
                    }
                    IList toControlList = toControl.ItemsSource as IList;
                    IList fromControlList = fromControl.ItemsSource as IList;
                    toControlList = CreateToControlItemsSource(toControl, toControlList, fromControlList);
                    MoveItemsBetweenLists(itemsToMove, toControlList, fromControlList);
                }
            }
        }

        private void MoveItemsBetweenLists(IList itemsToMove, IList toControlFullList, IList fromControlFullList)
        {
            // When there is no destination list, nothing is moved and nothing is removed from the
            // source, so items are never dropped.
            if (toControlFullList != null)
            {
                foreach (var item in itemsToMove)
                {
                    // An item already in the destination is not added a second time, but it is
                    // still removed from the source below.
                    if (!toControlFullList.Contains(item)) // when the list is not cloned, we don't need to move the item between lists
                        toControlFullList.Add(item);
                }
                if (fromControlFullList != null)
                {
                    // Removal only starts after every add has finished, so each item is in the
                    // destination before it leaves the source.
                    foreach (var item in itemsToMove)
                    {
                        fromControlFullList.Remove(item);
                    }
                }
            }
        }

        private IList CreateToControlItemsSource(ItemsControl toControl, IList toControlList, IList fromControlList)
        {
            if (fromControlList != null && toControlList == null)
            {
                // For example, if the source ItemsSource is an ObservableCollection<Criteria> and
                // the destination has none, a new empty ObservableCollection<Criteria> is built
                // through its parameterless constructor and assigned to the destination before
                // items are added. When both lists are null, the result is null and
                // MoveItemsBetweenLists does nothing.
                toControlList = (IList)Activator.CreateInstance(fromControlList.GetType());
                toControl.ItemsSource = toControlList;
            }
            return toControlList;
        }
    }
}
