using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SPA.Controls
{
    /// <summary>
    /// A tutorial of the welcome page; clicking it raises TutorialStart.
    /// </summary>
    public class TutorialUserControl : UserControl
    {
        public static readonly RoutedEvent TutorialStartEvent = EventManager.RegisterRoutedEvent("TutorialStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TutorialUserControl));

        public static readonly DependencyProperty TutorialLinkProperty = DependencyProperty.Register("TutorialLink", typeof(string), typeof(TutorialUserControl), new UIPropertyMetadata(""));

        /// <summary>
        /// Shows a small bordered caption; content set in XAML replaces it.
        /// </summary>
        public TutorialUserControl()
        {
            Cursor = Cursors.Hand;
            Content = new Border
            {
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(8, 4, 8, 4),
                Child = new TextBlock { Text = "Getting started tutorial" }
            };
        }

        public event RoutedEventHandler TutorialStart
        {
            add { AddHandler(TutorialStartEvent, value); }
            remove { RemoveHandler(TutorialStartEvent, value); }
        }

        /// <summary>
        /// The tutorial's page, relative to the help's Tutorials folder.
        /// </summary>
        public string TutorialLink
        {
            get { return (string)GetValue(TutorialLinkProperty); }
            set { SetValue(TutorialLinkProperty, value); }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            RaiseEvent(new RoutedEventArgs(TutorialStartEvent, this));
        }
    }
}
