using System;
using System.Windows;
using System.Windows.Controls;

namespace SPA.Controls
{
    /// <summary>
    /// A list whose items the user can reorder and remove; the changes are made to its
    /// ItemsSource.
    /// </summary>
    public class OrderableListBox : ListBox
    {
        public static readonly RoutedEvent ItemRemovedEvent = EventManager.RegisterRoutedEvent("ItemRemoved", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OrderableListBox));

        public event RoutedEventHandler ItemRemoved
        {
            add { AddHandler(ItemRemovedEvent, value); }
            remove { RemoveHandler(ItemRemovedEvent, value); }
        }
    }
}
