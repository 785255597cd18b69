using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SPA.Controls
{
    /// <summary>
    /// A tutorial of the welcome page; clicking it raises TutorialStart.
    /// </summary>
    public class TutorialUserControl : UserControl
    {
        public static readonly RoutedEvent TutorialStartEvent = EventManager.RegisterRoutedEvent("TutorialStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TutorialUserControl));

        public static readonly DependencyProperty TutorialLinkProperty = DependencyProperty.Register("TutorialLink", typeof(string), typeof(TutorialUserControl), new UIPropertyMetadata(""));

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
