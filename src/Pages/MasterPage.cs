/*
 * Abstract WPF page base that places its header, main and footer content in a MasterPageContent
 * container, which becomes the page's Content once the page is initialized. The constructor
 * subscribes one handler to value changes of the SetItem and TreeSetItem dependency properties.
 * Any change to either raises PropertyChanged for PageTitle, SetItem and TreeSetItem.
 * GetContentState saves SetItem and the title for the navigation journal. Dispose removes both
 * subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using SPAInternal;
using SPAInternal.Objects;
using System.ComponentModel;
using System.Windows.Markup;

namespace SPA.Pages
{
	/// <summary>
	/// Base class for all pages...
	/// </summary>
    [ContentProperty("MainContentArea")]
    public abstract class MasterPage : Page, INotifyPropertyChanged, IProvideCustomContentState, ISPADocument, IDisposable
	{

        /// <summary>
        /// Created in the constructor, not in OnInitialized, so the three content-area properties
        /// can already forward to it while XAML is loading the page.
        /// </summary>
        private MasterPageContent _masterPageContent ;
        
		#region Dependency Properties

		/// <summary>
		/// The Page Title
		/// </summary>
		/// <value>The page title.</value>
		[Bindable(true)]
		public abstract string PageTitle
		{
			get; set;
		}

		/// <summary>
		/// Allows pages to enable/disable printing
		/// </summary>
		public abstract bool CanPrint
		{
			get;
		}

		/// <summary>
		/// Prints the page
		/// </summary>
		public abstract void Print();

        /// <summary>
        /// Defines the Main Content Area
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Bindable(true)]
        public object MainContentArea
        {
            get
            {
                return _masterPageContent.MainContentArea;
            }
            set
            {
                _masterPageContent.MainContentArea = value;
            }
        }

        /// <summary>
        /// Defines the Header for the page
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Bindable(true)]
        public object HeaderContentArea
        {
            get { return _masterPageContent.HeaderContentArea; }
            set
            {
                _masterPageContent.HeaderContentArea = value;
            }
        }

        /// <summary>
        /// Defines the Footer for the page
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Bindable(true)]
        public object FooterContentArea
        {
            get { return _masterPageContent.FooterContentArea; }
            set
            {
                _masterPageContent.FooterContentArea = value;
            }
        }

		/// <summary>
		/// Registered with empty metadata and no change callback, so changes are picked up only by
		/// the descriptor subscription made in the constructor.
		/// </summary>
		public static readonly DependencyProperty SetItemProperty = DependencyProperty.Register("SetItem", typeof(SetBase), typeof(MasterPage), new FrameworkPropertyMetadata());
		/// <summary>
		/// Holds the active criteria.
		/// </summary>
		/// <value>The active criteria.</value>
        [Bindable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SetBase SetItem
		{
			get
			{
				return (SetBase)GetValue(SetItemProperty);
            
			}
			set
			{
				SetValue(SetItemProperty, value);
			}
		}

		/// <summary>
		/// All three names are raised whichever of the two properties changed, so bindings to
		/// PageTitle are re-read as well. Nothing is raised when there are no subscribers.
		/// </summary>
		protected virtual void OnSetItemChanged()
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs("PageTitle"));
				PropertyChanged(this, new PropertyChangedEventArgs("SetItem"));
				PropertyChanged(this, new PropertyChangedEventArgs("TreeSetItem"));
			}
		}


        public static readonly DependencyProperty TreeSetItemProperty = DependencyProperty.Register("TreeSetItem", typeof(TreeSetItem), typeof(MasterPage), new FrameworkPropertyMetadata());

		[Bindable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TreeSetItem TreeSetItem
		{
			get
			{
				return (TreeSetItem)GetValue(TreeSetItemProperty);
            
			}
			set
			{
				SetValue(TreeSetItemProperty, value);
			}
		}

		#endregion
        #region Constructor

        private DependencyPropertyDescriptor dpd;
        private DependencyPropertyDescriptor dpdTree;
        private bool disposing = false;
        private bool disposed = false;

		public MasterPage()
		{
			Globals.Log.WriteLogLine(LogType.Trace, "MasterPage constructor");
			// With KeepAlive off, the journal does not keep this instance after navigation, so
			// GetContentState supplies what is remembered instead.
			KeepAlive = false;
            _masterPageContent = new MasterPageContent();
            // The descriptors are looked up against the runtime derived type, not MasterPage.
            dpd = DependencyPropertyDescriptor.FromProperty(SetItemProperty, GetType());
            dpdTree = DependencyPropertyDescriptor.FromProperty(TreeSetItemProperty, GetType());
            // Both descriptors call the same handler. Each keeps a reference to this page until
            // RemoveValueChanged runs in Dispose.
            dpd.AddValueChanged(this, SetItemChangedEventHandler);
            dpdTree.AddValueChanged(this, SetItemChangedEventHandler);
		}
        #endregion

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
            // FindResource throws if the "ApplicationDefaultFont" key is not in any reachable
            // resource dictionary.
            FontFamily = (System.Windows.Media.FontFamily)FindResource("ApplicationDefaultFont");
            // Nothing placed as page content is lost here, because the ContentProperty attribute
            // sends XAML child content to MainContentArea, not to Content.
            Content = _masterPageContent;
			Globals.Log.WriteLogLine(LogType.Trace, "MasterPage Initialized");
		}

		private void SetItemChangedEventHandler(object sender, EventArgs e)
		{
			OnSetItemChanged();
		}

        public virtual void UpdateSetData()
        {

        }

		public virtual void NavigateAway()
		{

		}

        public string PageID { get; set; }

		/// <summary>
		/// Called through IProvideCustomContentState when the page is recorded in the journal. It
		/// captures the current SetItem, which may be null, together with the title.
		/// </summary>
		public virtual CustomContentState GetContentState()
		{
			string title = PageTitle;

			return new MasterPageState(SetItem, title);
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

        #region IDisposable Members

        public virtual void Dispose()
        {
            dpd.RemoveValueChanged(this, SetItemChangedEventHandler);
            dpdTree.RemoveValueChanged(this, SetItemChangedEventHandler);
            disposed = true;
        }

        #endregion
    }
}
