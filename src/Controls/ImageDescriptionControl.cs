/*
 * Shows one of two images next to a description text block, depending on a bool Enabled property.
 * Each of the three string dependency properties has a change callback. That callback pushes the
 * new value into a named XAML element: textBlockDescription, imageDisabled or imageEnabled. The
 * Enabled callback switches which of the two images is visible. The constructor has to run
 * InitializeComponent before it touches those elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SPA.Controls
{
    // this is for display images and a description of the plugin.
    public partial class ImageDescriptionControl : UserControl
    {
        /// <summary>
        /// The default is an empty string, so the callback only runs once a value different from
        /// the current one is assigned, for example from XAML or a binding.
        /// </summary>
        public static readonly DependencyProperty ImageDisabledFileNameProperty =
                DependencyProperty.Register("ImageDisabledFileName",
                                            typeof(string),
                                            typeof(ImageDescriptionControl),
                new UIPropertyMetadata(string.Empty, new PropertyChangedCallback(ImageDescriptionControl.ChangeImageDisabledFileName)));

        public static readonly DependencyProperty ImageEnabledFileNameProperty =
                DependencyProperty.Register("ImageEnabledFileName",
                                            typeof(string),
                                            typeof(ImageDescriptionControl),
                new UIPropertyMetadata(string.Empty, new PropertyChangedCallback(ImageDescriptionControl.ChangeImageEnabledFileName)));

        public static readonly DependencyProperty DescriptionTextProperty =
                DependencyProperty.Register("DescriptionText",
                                            typeof(string),
                                            typeof(ImageDescriptionControl),
                new UIPropertyMetadata(string.Empty, new PropertyChangedCallback(ImageDescriptionControl.ChangeDescriptionText)));

        /// <summary>
        /// Change callbacks only fire when a value differs from the current one, so the constructor
        /// applies the default of false itself.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty =
                DependencyProperty.Register("Enabled",
                                            typeof(bool),
                                            typeof(ImageDescriptionControl),
                new FrameworkPropertyMetadata(false, 
                    new PropertyChangedCallback(ImageDescriptionControl.EnabledChanged)));
        public ImageDescriptionControl()
        {
            this.InitializeComponent();
            // This must come after InitializeComponent, because EnabledStateChange reads
            // imageDisabled and imageEnabled. With the default of false, it shows the disabled
            // image and collapses the enabled one.
            this.EnabledStateChange(this.Enabled);
        }

        public string ImageDisabledFileName
        {
            get
            {
                return (string)GetValue(ImageDisabledFileNameProperty);
            }

            set
            {
                SetValue(ImageDisabledFileNameProperty, value);
            }
        }

        public string ImageEnabledFileName
        {
            get
            {
                return (string)GetValue(ImageEnabledFileNameProperty);
            }

            set
            {
                SetValue(ImageEnabledFileNameProperty, value);
            }
        }

        public string DescriptionText
        {
            get
            {
                return (string)GetValue(DescriptionTextProperty);
            }

            set
            {
                SetValue(DescriptionTextProperty, value);
            }
        }

        public bool Enabled
        {
            get
            {
                return (bool)GetValue(EnabledProperty);
            }

            set
            {
                SetValue(EnabledProperty, value);
            }
        }

        private static void ChangeDescriptionText(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // Static callbacks receive the owner as a DependencyObject, so it is cast back to
            // reach the instance's named elements.
            ImageDescriptionControl idc = source as ImageDescriptionControl;
            idc.UpdateDescriptionText(e.NewValue.ToString());
        }

        private void UpdateDescriptionText(string newText)
        {
            textBlockDescription.Text = newText;
        }

        private static void ChangeImageDisabledFileName(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ImageDescriptionControl idc = source as ImageDescriptionControl;
            // The bool picks the target element: true sends the bitmap to imageDisabled, and false
            // (as in the enabled callback below) sends it to imageEnabled.
            idc.UpdateImageSource(e.NewValue.ToString(), true);
        }

        private static void ChangeImageEnabledFileName(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ImageDescriptionControl idc = source as ImageDescriptionControl;
            idc.UpdateImageSource(e.NewValue.ToString(), false);
        }

        private void UpdateImageSource(string fileName, bool disabled)
        {
            Image image = disabled ? imageDisabled : imageEnabled;
            // While the target element is null, the update is skipped, so the property keeps its
            // value but no image is shown.
            if (image != null)
            {
                // The file name is parsed with UriKind.Relative, so a string such as an absolute
                // drive path makes the Uri constructor throw a UriFormatException.
                BitmapImage bitmapImage = new BitmapImage(new System.Uri(fileName, UriKind.Relative));
                image.Source = bitmapImage;
            }
        }

        private static void EnabledChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ImageDescriptionControl idc = source as ImageDescriptionControl;
            // The boxed bool is turned into its string form, "True" or "False", and parsed back to
            // a bool.
            bool enabled = bool.Parse(e.NewValue.ToString());
            idc.EnabledStateChange(enabled);
        }

        private void EnabledStateChange(bool enabled)
        {
            // The two visibilities are always opposite: true shows imageEnabled and collapses
            // imageDisabled. Collapsed, rather than Hidden, means the unused image takes no layout
            // space.
            imageDisabled.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            imageEnabled.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
