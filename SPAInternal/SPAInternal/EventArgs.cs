using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SPACommon;
using SPAInternal.Objects;

namespace SPAInternal
{
    /// <summary>
    /// Carries the set a page selected or changed.
    /// </summary>
    public class SetItemEventArgs : RoutedEventArgs
    {
        public SetItemEventArgs(RoutedEvent routedEvent, SetBase setItem) : base(routedEvent)
        {
            SetItem = setItem;
        }

        public SetBase SetItem { get; private set; }
    }

    /// <summary>
    /// Carries the set the welcome page asks to navigate to.
    /// </summary>
    public class SetItemNavigateEventArgs : RoutedEventArgs
    {
        public SetItemNavigateEventArgs(RoutedEvent routedEvent, SetBase setItem) : base(routedEvent)
        {
            SetItem = setItem;
        }

        public SetBase SetItem { get; private set; }
    }

    /// <summary>
    /// The end of a scoring run: whether it ran to the end, and the report outputs it made (may be
    /// null).
    /// </summary>
    public class ScoringCompletedEventArgs : RoutedEventArgs
    {
        public ScoringCompletedEventArgs(RoutedEvent routedEvent, bool success, List<ReportOutput> outputs) : base(routedEvent)
        {
            Success = success;
            Outputs = outputs;
        }

        public bool Success { get; private set; }

        public List<ReportOutput> Outputs { get; private set; }
    }

    /// <summary>
    /// Carries a renderer's display control to the page that shows results.
    /// </summary>
    public class DisplayScoringResultsEventArgs : RoutedEventArgs
    {
        public DisplayScoringResultsEventArgs(RoutedEvent routedEvent, UserControl control) : base(routedEvent)
        {
            Control = control;
        }

        public UserControl Control { get; private set; }
    }

    /// <summary>
    /// The UserState of the scoring worker's progress reports.
    /// </summary>
    public class ScoringProgress
    {
        public string TaskName { get; set; }
    }

    /// <summary>
    /// Entry points other programs call; App.SPAAutomation implements them.
    /// </summary>
    public interface ISPAAutomation
    {
        bool Initialize();

        bool DoScore(string fileName);

        void RunLongestPath();

        void RunScheduleCompare();

        void RunCircularDependencyCheck();

        void RunDCMAAssessment();

        void Return();
    }

    /// <summary>
    /// A page a host can title and print.
    /// </summary>
    public interface ISPADocument
    {
        string PageTitle { get; }

        bool CanPrint { get; }

        void Print();
    }

    /// <summary>
    /// A page's content: a header on top, a footer at the bottom and the main area between.
    /// </summary>
    public class MasterPageContent : DockPanel
    {
        private readonly ContentControl header = new ContentControl();
        private readonly ContentControl footer = new ContentControl();
        private readonly ContentControl main = new ContentControl();

        public MasterPageContent()
        {
            SetDock(header, Dock.Top);
            SetDock(footer, Dock.Bottom);
            Children.Add(header);
            Children.Add(footer);
            Children.Add(main);
        }

        public object HeaderContentArea
        {
            get { return header.Content; }
            set { header.Content = value; }
        }

        public object MainContentArea
        {
            get { return main.Content; }
            set { main.Content = value; }
        }

        public object FooterContentArea
        {
            get { return footer.Content; }
            set { footer.Content = value; }
        }
    }
}
