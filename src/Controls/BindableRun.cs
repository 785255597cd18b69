/*
 * Copies each new BoundText value into the Run's Text, so a binding on BoundText sets what the run
 * shows; setting Text directly does not change BoundText.
 */
using System.Windows;
using System.Windows.Documents;

namespace SPA.Controls
{
    /// <summary>
    /// A Run whose text can be bound.
    /// </summary>
    public class BindableRun : Run
    {
        public static readonly DependencyProperty BoundTextProperty = DependencyProperty.Register("BoundText", typeof(string), typeof(BindableRun), new PropertyMetadata(null, OnBoundTextChanged));

        public string BoundText
        {
            get { return (string)GetValue(BoundTextProperty); }
            set { SetValue(BoundTextProperty, value); }
        }

        /// <summary>
        /// Called only when the BoundText value changes.
        /// </summary>
        private static void OnBoundTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Run)d).Text = (string)e.NewValue;
        }
    }
}
