using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace SPA.Controls
{
    public partial class TargetOutputControl : UserControl
    {
        public static readonly DependencyProperty ImageFileNameProperty =
            DependencyProperty.Register("ImageFileName", typeof(string), typeof(TargetOutputControl),
                new UIPropertyMetadata(string.Empty, ChangeImageSource));
        public static readonly DependencyProperty LinkTextProperty =
            DependencyProperty.Register("LinkText", typeof(string), typeof(TargetOutputControl),
                new UIPropertyMetadata(string.Empty, ChangeLinkText));
        public static readonly DependencyProperty NavigationUrlProperty =
            DependencyProperty.Register("NavigationUrl", typeof(string), typeof(TargetOutputControl),
                new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty ErrorTextProperty =
            DependencyProperty.Register("ErrorText", typeof(string), typeof(TargetOutputControl),
                new UIPropertyMetadata(string.Empty, ChangeErrorText));
        /// <summary>
        /// Bubbling lets one handler on a containing element serve many of these controls; the
        /// handler can read NavigationUrl or the report properties from the source control.
        /// </summary>
        public static readonly RoutedEvent HyperlinkClickedEvent = EventManager.RegisterRoutedEvent(
            "HyperlinkClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TargetOutputControl));

        public event RoutedEventHandler HyperlinkClicked
        {
            add { AddHandler(HyperlinkClickedEvent, value); }
            remove { RemoveHandler(HyperlinkClickedEvent, value); }
        }

        /// <summary>
        /// Gets or sets the image file name to display.
        /// </summary>
        public string ImageFileName
        {
            get { return (string)GetValue(ImageFileNameProperty); }
            set { SetValue(ImageFileNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text to display for the report link.
        /// </summary>
        public string LinkText
        {
            get { return (string)GetValue(LinkTextProperty); }
            set { SetValue(LinkTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the navigation url for the report link.
        /// </summary>
        public string NavigationUrl
        {
            get { return (string)GetValue(NavigationUrlProperty); }
            set { SetValue(NavigationUrlProperty, value); }
        }

        /// <summary>
        /// Gets or sets the error text that should be displayed if an error occurs.
        /// </summary>
        public string ErrorText
        {
            get { return (string)GetValue(ErrorTextProperty); }
            set { SetValue(ErrorTextProperty, value); }
        }

        /// <summary>
        /// Gets the renderer.
        /// </summary>
        public SPACommon.IOutputRenderer Renderer { get; private set; }

        /// <summary>
        /// Gets or sets the report item.
        /// </summary>
        public SPAInternal.Objects.ReportItem ReportItem { get; set; }

        /// <summary>
        /// Gets or sets the target output item.
        /// </summary>
        public SPAInternal.Objects.TargetOutputItem TargetOutputItem { get; set; }

        /// <summary>
        /// Gets or sets the final report information.
        /// </summary>
        public SPACommon.Objects.FinalReportOutputInformation FinalReportInformation { get; set; }
        
        /// <summary>
        /// Initialises a new instance of a <see cref="TargetOutputControl"/> class.
        /// </summary>
        /// <param name="renderer">The output renderer.</param>
        /// <param name="reportItem">The report item.</param>
        /// <param name="targetItem">The target output item.</param>
        /// <param name="finalOutputInfo">The final report output information.</param>
        public TargetOutputControl(SPACommon.IOutputRenderer renderer, SPAInternal.Objects.ReportItem reportItem,
            SPAInternal.Objects.TargetOutputItem targetItem, SPACommon.Objects.FinalReportOutputInformation finalOutputInfo)
        {
            this.Renderer = renderer;
            this.ReportItem = reportItem;
            this.TargetOutputItem = targetItem;
            this.FinalReportInformation = finalOutputInfo;
            InitializeComponent();
        }

        /// <summary>
        /// Handles the Click event of the Hyperlink control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The hyperlink does not navigate by itself; the click is raised again as
            // HyperlinkClicked with this control as the source.
            RoutedEventArgs eventArgs = new RoutedEventArgs(HyperlinkClickedEvent);
            this.RaiseEvent(eventArgs);
        }

        private static void ChangeLinkText(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            TargetOutputControl causeInstance = source as TargetOutputControl;
            // The callback is registered only on this type, so the cast always succeeds. LinkText
            // must not be set to null, because NewValue is dereferenced here.
            causeInstance.UpdateLinkText(e.NewValue.ToString());
        }
        private static void ChangeImageSource(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            TargetOutputControl causeInstance = source as TargetOutputControl;
            // ImageFileName must not be null for the same reason. The empty default never reaches
            // this callback, which runs only when the value changes.
            causeInstance.UpdateImageSource(e.NewValue.ToString());
        }

        private void UpdateLinkText(string newText)
        {
            this.BindableRunLinkText.BoundText = newText;
        }
        private void UpdateImageSource(string newImageSource)
        {
            // Named elements are null until InitializeComponent has run; an image set before then
            // is skipped and is not applied afterwards.
            if (this.OutputImage != null)
            {
                // The path is parsed as a relative URI, so an absolute path or URL throws
                // UriFormatException here.
                BitmapImage newimage = new BitmapImage(new Uri(newImageSource, UriKind.Relative));
                this.OutputImage.Source = newimage;
            }
        }

        private static void ChangeErrorText(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            TargetOutputControl causeInstance = source as TargetOutputControl;
            // ErrorText must not be null either, since NewValue is dereferenced.
            causeInstance.UpdateErrorText(e.NewValue.ToString());
        }

        private void UpdateErrorText(string newText)
        {
            // Any change of ErrorText shows the Error button, whatever the new text is, and
            // nothing in this control collapses it again.
            this.buttonError.Visibility = Visibility.Visible;
        }

        private void buttonError_Click(object sender, RoutedEventArgs e)
        {
            // ErrorText is read at click time, so the window shows the latest text.
            var error = new Windows.ErrorWindow()
            {
                ErrorText = this.ErrorText
            };
            error.ShowDialogHandlingRPC();
        }
    }
}
