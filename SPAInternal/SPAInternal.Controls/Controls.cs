/*
 * Provides small WPF layout pieces: a panel that stacks expanders and shares the spare height
 * among the open ones, a grid that shows one child at a time, and an always-indeterminate progress
 * bar. The panel's measure and arrange passes both get the open share from OpenShare, so the
 * height each open child is arranged at is the height it was last measured at.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SPAInternal.Controls
{
    /// <summary>
    /// Expanders stacked so that the open ones share the height: closed ones take their header
    /// height and the open ones split the rest equally.
    /// </summary>
    public class Accordion : Panel
    {
        /// <summary>
        /// Shares the height again after the expander was opened or closed.
        /// </summary>
        public void ResizeExpanders(Expander expander)
        {
            // Invalidating measure makes WPF run MeasureOverride and then ArrangeOverride again,
            // which recomputes which children are open and what each one's share is.
            InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double width = 0;
            double fixedHeight = 0;
            double openHeight = 0;
            foreach (UIElement child in InternalChildren)
            {
                // Each child is first measured with unlimited height to learn its natural size;
                // closed children keep that height when arranged.
                child.Measure(new Size(availableSize.Width, double.PositiveInfinity));
                width = Math.Max(width, child.DesiredSize.Width);
                if (IsOpen(child))
                {
                    openHeight += child.DesiredSize.Height;
                }
                else
                {
                    fixedHeight += child.DesiredSize.Height;
                }
            }
            // With unbounded height there is no spare height to share, so the panel asks for every
            // child's natural height stacked.
            if (double.IsInfinity(availableSize.Height))
            {
                return new Size(width, fixedHeight + openHeight);
            }
            double share = OpenShare(availableSize.Height, fixedHeight);
            foreach (UIElement child in InternalChildren)
            {
                if (IsOpen(child))
                {
                    // Open children are measured a second time at their share so their content is
                    // laid out for the height arrange will give them.
                    child.Measure(new Size(availableSize.Width, share));
                }
            }
            return new Size(width, availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double fixedHeight = InternalChildren.Cast<UIElement>().Where(c => !IsOpen(c)).Sum(c => c.DesiredSize.Height);
            double share = OpenShare(finalSize.Height, fixedHeight);
            double top = 0;
            foreach (UIElement child in InternalChildren)
            {
                double height = IsOpen(child) ? share : child.DesiredSize.Height;
                child.Arrange(new Rect(0, top, finalSize.Width, height));
                top += height;
            }
            return finalSize;
        }

        private static bool IsOpen(UIElement child)
        {
            Expander expander = child as Expander;
            return (expander != null) && expander.IsExpanded;
        }

        private double OpenShare(double height, double fixedHeight)
        {
            int open = InternalChildren.Cast<UIElement>().Count(IsOpen);
            // Example: 400 high, two closed headers of 30 each and three open expanders give (400
            // - 60) / 3 = 113.33 each; when the headers alone are taller than the panel the share
            // is clamped to 0, and with nothing open it is 0.
            return open == 0 ? 0 : Math.Max(0, (height - fixedHeight) / open);
        }
    }

    /// <summary>
    /// Shows one of its elements at a time.
    /// </summary>
    public class CarouselControl : Grid
    {
        private int selectedIndex;

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Called here so that children added before initialization start with only the one at
            // index 0 visible.
            ShowSelected();
        }

        /// <summary>
        /// Shows the next element, after the last the first.
        /// </summary>
        public void SelectNextElement()
        {
            if (Children.Count > 0)
            {
                // The modulo wraps the index: with 3 children, index 2 moves back to 0.
                selectedIndex = (selectedIndex + 1) % Children.Count;
                ShowSelected();
            }
        }

        private void ShowSelected()
        {
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].Visibility = (i == selectedIndex) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// A busy indicator.
    /// </summary>
    public class WaitIndicator : ProgressBar
    {
        public WaitIndicator()
        {
            IsIndeterminate = true;
        }
    }
}
