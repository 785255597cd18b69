using System;
using System.Windows.Controls;

namespace SPAInternal.Controls
{
    /// <summary>
    /// Expanders stacked so that the open ones share the height.
    /// </summary>
    public class Accordion : StackPanel
    {
        public void ResizeExpanders(Expander expander)
        {
            throw new NotImplementedException("#8");
        }
    }

    /// <summary>
    /// Shows one of its elements at a time.
    /// </summary>
    public class CarouselControl : Grid
    {
        public void SelectNextElement()
        {
            throw new NotImplementedException("#8");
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
