/*
 * Code-behind for a welcome page that opens help HTML files and tutorials through the shell, moves
 * a carousel forward and sizes accordion expanders when it loads. Help paths are built from
 * Win32Helper.GetSPAHelpLocation() plus a relative path and passed to Process.Start, which opens
 * them with the system's default handler. The page declares a bubbling navigation routed event but
 * does not raise it itself, and it reports that it cannot print.
 */
namespace SPA.Pages {
  using System;
  using System.Diagnostics;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media.Animation;
  using System.Windows.Shapes;
  using SPAInternal;
  using SPAInternal.Tools;
  using SPAInternal.Controls;
  using SPA.Controls;

  /// <summary>
  /// Interaction logic for DefaultPage.xaml
  /// </summary>
  public partial class DefaultPage : MasterPage {

    #region Events

    /// <summary>
    /// Registered as bubbling, so a handler attached on any ancestor element receives it with
    /// SetItemNavigateEventArgs.
    /// </summary>
    public static readonly RoutedEvent DefaultPageNavigateEvent = EventManager.RegisterRoutedEvent("DefaultPageNavigate", RoutingStrategy.Bubble, typeof(DefaultPageNavigateEventHandler), typeof(DefaultPage));
    public delegate void DefaultPageNavigateEventHandler(object sender, SetItemNavigateEventArgs e);
    public event DefaultPageNavigateEventHandler DefaultPageNavigate {
      add { AddHandler(DefaultPageNavigateEvent, value); }
      remove { RemoveHandler(DefaultPageNavigateEvent, value); }
    }

    #endregion

    #region Constructors

    public DefaultPage() {
      // DataContext is set to the page before InitializeComponent so that XAML bindings resolve
      // against the page's own properties.
      this.DataContext = this;
      InitializeComponent();
    }

    #endregion

    #region Event Handlers

    private void hyperlinkNewUsers_Click(object sender, RoutedEventArgs e) {
      string fileName = System.IO.Path.Combine(Win32Helper.GetSPAHelpLocation(), "Introduction\\NewUsers.html");
      Process.Start(fileName);
    }

    private void hyperlinkUpgraders_Click(object sender, RoutedEventArgs e) {
      string fileName = System.IO.Path.Combine(Win32Helper.GetSPAHelpLocation(), "Introduction\\UpgradeUsers.html");
      Process.Start(fileName);
    }

    #endregion

    #region Overrides

    public override string PageTitle {
      get {
        return "Welcome Page";
      }
      set {
      }
    }

    public override bool CanPrint {
      get {
        return false;
      }
    }

    public override void Print() {
    }

    private void MasterPage_Loaded(object sender, RoutedEventArgs e) {
      accordion.ResizeExpanders(expanderGettingStarted);
      accordion.ResizeExpanders(tutorialExpander);
      // The tutorial expander is collapsed only after the accordion has resized both expanders.
      this.tutorialExpander.IsExpanded = false;
    }

    private void MediaElement_Loaded(object sender, RoutedEventArgs e) {
      MediaElement mediaElement = sender as MediaElement;
      if(mediaElement != null) {
        // Play followed at once by Pause makes the media load and then stop, so the element sits
        // paused instead of playing on load.
        mediaElement.Play();
        mediaElement.Pause();
      }
    }

    private void buttonCarouselForward_Click(object sender, RoutedEventArgs e) {
      carouselControl.SelectNextElement();
    }

    private void TutorialUserControl_TutorialStart(object sender, RoutedEventArgs e) {
      TutorialUserControl tutorial = sender as TutorialUserControl;
      if (tutorial != null) {
        if (!String.IsNullOrEmpty(tutorial.TutorialLink)) {
          string tutorialPath = System.IO.Path.Combine(Win32Helper.GetSPAHelpLocation(), "Tutorials");
          // TutorialLink is appended with a backslash rather than through Path.Combine, so a link
          // of "Intro\Start.html" becomes <help>\Tutorials\Intro\Start.html; a null or empty link
          // opens nothing.
          tutorialPath = tutorialPath + @"\" + tutorial.TutorialLink;
          Process.Start(tutorialPath);
        }
      }
    }

    private void MasterPage_SizeChanged(object sender, SizeChangedEventArgs e) {

    }

    #endregion
  }
}
