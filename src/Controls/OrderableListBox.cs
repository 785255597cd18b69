using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SPA.Controls
{
    /// <summary>
    /// A list whose items the user can reorder and remove; the changes are made to its
    /// ItemsSource. Its context menu moves the selected item up or down or removes it; the
    /// Delete key removes it too.
    /// </summary>
    public class OrderableListBox : ListBox
    {
        public static readonly RoutedEvent ItemRemovedEvent = EventManager.RegisterRoutedEvent("ItemRemoved", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OrderableListBox));

        public OrderableListBox()
        {
            ContextMenu = new ContextMenu();
            AddMenuItem("Move Up", delegate { MoveSelected(-1); });
            AddMenuItem("Move Down", delegate { MoveSelected(1); });
            AddMenuItem("Remove", delegate { RemoveSelected(); });
        }

        public event RoutedEventHandler ItemRemoved
        {
            add { AddHandler(ItemRemovedEvent, value); }
            remove { RemoveHandler(ItemRemovedEvent, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                RemoveSelected();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        private void AddMenuItem(string header, RoutedEventHandler click)
        {
            MenuItem item = new MenuItem { Header = header };
            item.Click += click;
            ContextMenu.Items.Add(item);
        }

        /// <summary>
        /// Moves the selected item by offset places; at either end nothing moves.
        /// </summary>
        private void MoveSelected(int offset)
        {
            IList list = ItemsSource as IList;
            object item = SelectedItem;
            int index = (list == null || item == null) ? -1 : list.IndexOf(item);
            if (index < 0 || index + offset < 0 || index + offset >= list.Count)
            {
                return;
            }
            list.RemoveAt(index);
            list.Insert(index + offset, item);
            SelectedItem = item;
        }

        private void RemoveSelected()
        {
            IList list = ItemsSource as IList;
            if (list != null && SelectedItem != null)
            {
                list.Remove(SelectedItem);
                RaiseEvent(new RoutedEventArgs(ItemRemovedEvent, this));
            }
        }
    }
}
