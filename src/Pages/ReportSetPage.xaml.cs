/*
 * Lets the user design one report item: which library criteria it includes and in what order, and
 * which output renderers it targets with their settings. InitializeReport must run first, because
 * it sets reportItem and wires the handlers that every later step relies on. The library is loaded
 * from disk into criteriaList and criteriaMap. InitializeReportBuilder then syncs
 * SelectedCriteriaItems with reportItem.ReportItems, and SelectedCriteriaItems_CollectionChanged
 * writes each later list edit back through reportFields. Each edit to criteria, outputs, renderer
 * settings or the matrix preview raises the bubbling ReportItemChanged event.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;
using System.Collections.Specialized;
using SPAInternal.Objects;
using System.Windows.Controls.Primitives;
using SPAInternal;
using SPACommon.Objects;
using SPACommon;
using System.Windows.Media;
using System.Data;
using SPA.Windows;


namespace SPA.Pages
{
	public partial class ReportSetPage : MasterPage
	{
		public delegate void ReportItemChangedEventHandler(object sender, RoutedEventArgs e);

		/// <summary>
		/// Bubbling routed event raised after any change this page makes to reportItem, so ancestor
		/// elements can react, for example by marking the item as modified.
		/// </summary>
		public static readonly RoutedEvent ReportItemChangedEvent = EventManager.RegisterRoutedEvent("ReportItemChanged", RoutingStrategy.Bubble, typeof(ReportItemChangedEventHandler), typeof(ReportSetPage));

		/// <summary>
		/// Collection shown in listBoxDisplayedItems; its order is the report's field order, and
		/// every add, move, remove or clear on it is mirrored into reportItem.ReportItems.
		/// </summary>
		public static readonly DependencyProperty SelectedCriteriaItemsProperty = DependencyProperty.Register("SelectedCriteriaItems", 
																													typeof(ObservableCollection<Criteria>), 
																													typeof(ReportSetPage),
																													new UIPropertyMetadata(null));

		public ObservableCollection<Criteria> SelectedCriteriaItems
		{
			get { return (ObservableCollection<Criteria>)GetValue(SelectedCriteriaItemsProperty); }
			set { SetValue(SelectedCriteriaItemsProperty, value); }
		}

		public event ReportItemChangedEventHandler ReportItemChanged
		{
			add { AddHandler(ReportItemChangedEvent, value); }
			remove { RemoveHandler(ReportItemChangedEvent, value); }
		}

		private ObservableCollection<Criteria> criteriaList = new ObservableCollection<Criteria>();
		/// <summary>
		/// Library criteria keyed by FilterId. It is used to turn saved CriteriaIds and
		/// prerequisite FilterIds back into Criteria instances.
		/// </summary>
		private Dictionary<string, Criteria> criteriaMap = new Dictionary<string, Criteria>();
		/// <summary>
		/// CriteriaId to ReportItemInformation for the fields currently in reportItem.ReportItems.
		/// It lets the collection-changed handler find the field that belongs to a Criteria.
		/// </summary>
		private Dictionary<string, ReportItemInformation> reportFields = new Dictionary<string, ReportItemInformation>();
		private ReportItem reportItem;
		/// <summary>
		/// Renderer settings keyed by renderer Id, kept even while a renderer is unselected, so
		/// they are restored when it is selected again.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> rendererSettings = new Dictionary<string, Dictionary<string, string>>();
		private List<IOutputRenderer> availableRenderers;
		/// <summary>
		/// While false, listBoxConfiguredOutputs_SelectionChanged ignores selection changes. This
		/// stops the initial selection from rebuilding TargetOutputs.
		/// </summary>
		private bool reportOutputsInitialized;


		public ReportSetPage()
		{
			InitializeComponent();
		}

		public void InitializeReport(ReportItem reportItem, bool readOnly, List<Criteria> embeddedCriteria)
		{
			// The collection is created only once; later calls reuse it and keep the list box
			// bound to it.
			if (SelectedCriteriaItems == null)
			{
				SelectedCriteriaItems = new ObservableCollection<Criteria>();
				listBoxDisplayedItems.ItemsSource = null;
				listBoxDisplayedItems.ItemsSource = SelectedCriteriaItems;
			}
            // Removing before adding keeps the handler subscribed exactly once when
            // InitializeReport is called again.
            SelectedCriteriaItems.CollectionChanged -= this.SelectedCriteriaItems_CollectionChanged;
            SelectedCriteriaItems.CollectionChanged += this.SelectedCriteriaItems_CollectionChanged;
            this.reportItem = reportItem;
            
            // The library must be loaded before InitializeReportBuilder, which looks saved fields
            // up in criteriaMap.
            BuildCriteriaList();
			InitializeReportBuilder();

            bool embeddedCriteriaUsed = embeddedCriteria != null && embeddedCriteria.Count > 0;
			//Outputs are read only for embedded criteria
			tabItemOutputTo.Visibility = readOnly || embeddedCriteriaUsed ? Visibility.Hidden : Visibility.Visible;

			SetupReportPanel(reportItem.ReportId, embeddedCriteriaUsed);


			// setup the report outputs panel.

			var outputRenderers = OutputRendererPluginManager.Instance.GetOutputRendererList();
			// ToDictionary throws if two renderers share an Id.
			var renderersById = outputRenderers.ToDictionary(p => p.Id);

			var report = ReportPluginManager.Instance.GetReport(reportItem.ReportId);

			// filter out all the renderers that are not compatible with the report
			availableRenderers = outputRenderers.Where(p => report.SupportedRenderers.Contains(p.Id)).ToList();
			listBoxConfiguredOutputs.ItemsSource = availableRenderers;

			// Cleared so that the SelectedItems.Add calls below, which raise SelectionChanged, do
			// not rebuild TargetOutputs and replace their TargetNameIds.
			reportOutputsInitialized = false;

			rendererSettings.Clear();
			foreach (TargetOutputItem item in reportItem.TargetOutputs)
			{
				// Throws KeyNotFoundException when a saved output names a renderer missing from
				// the renderer list. rendererSettings.Add throws if two saved outputs share a
				// RendererId.
				listBoxConfiguredOutputs.SelectedItems.Add(renderersById[item.RendererId]);
				rendererSettings.Add(item.RendererId, item.RendererSettings);
			}

			listBoxConfiguredOutputs.IsEnabled = true;

			if (availableRenderers.Count == 1)
			{
				// if we only have one renderer, it needs to be selected and the user shouldn't be able to unselect it
				listBoxConfiguredOutputs.SelectAll();

				//If the only available report render is the built in renderer
				//it needs to be selected and the user shouldn't be able to unselect it
				if (report.BuiltInRenderer)
				{
					listBoxConfiguredOutputs.IsEnabled = false;
				}

				//If the reportitem is brand new,
				//populate target outputs with availableRenderers renderer
				if (reportItem.TargetOutputs.Count == 0)
				{
					// since the autoselect logic doesn't get run when initializing the report
					// we have to do it manually when this happens.
					TargetOutputItem output = new TargetOutputItem
					{
						TargetName = availableRenderers[0].RendererName,
						RendererId = availableRenderers[0].Id,
						TargetNameId = Guid.NewGuid().ToString()
					};
					// Example: a new item whose report supports one renderer gets a single
					// TargetOutputItem with that renderer's name and Id and a fresh GUID.
					reportItem.TargetOutputs.Add(output);
				}
			}

			reportOutputsInitialized = true;

			//Used to update criteria in Report
			MasterWindow masterWin = App.AppWindow as MasterWindow;
			// App.AppWindow may not be a MasterWindow; in that case the page gets no
			// criteria-change updates.
			if (masterWin != null)
			{
				masterWin.CriteriaChanged -= masterWindow_CriteriaChanged;
				masterWin.CriteriaChanged += masterWindow_CriteriaChanged;
			}

			this.IsEnabled = !readOnly;


			// build the criteria list from previously saved embedded criteria info

			if (embeddedCriteriaUsed)
			{
				// This local list hides the criteriaList field. It follows the stored order of
				// ReportItems, not SortOrder, and a CriteriaId with no match in embeddedCriteria
				// adds a null entry.
				List<Criteria> criteriaList = new List<Criteria>();
				foreach (var info in reportItem.ReportItems)
				{
					criteriaList.Add(embeddedCriteria.Where(p => p.FilterId == info.CriteriaId).FirstOrDefault());
				}

				listBoxEmbeddedCriteriaItems.ItemsSource = criteriaList;
			}
		}

		

		/// <summary>
		/// Keeps reportItem.ReportItems and reportFields in step with SelectedCriteriaItems, then
		/// raises ReportItemChanged for every action, including ones it does not handle.
		/// </summary>
		void SelectedCriteriaItems_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				// Only the first new item is used; ObservableCollection.Add and Insert report one
				// item at a time.
				var criteria = e.NewItems[0] as Criteria;
				var reportField = new ReportItemInformation(criteria.FilterId);

				if (!reportFields.ContainsKey(criteria.FilterId))
				{
					reportFields.Add(criteria.FilterId, reportField);

					// The new field takes its list position as SortOrder. Example: adding to a
					// list of three gives index 3.
					reportField.SortOrder = e.NewStartingIndex;
					reportItem.ReportItems.Add(reportField);
				}

			}

			// A move swaps two SortOrders, assuming SortOrder matches list position. Example:
			// moving the item at 2 up to 1 sets its field to 1 and the field that had 1 to 2.
			if (e.Action == NotifyCollectionChangedAction.Move)
			{
				var thisCriteria = e.NewItems[0] as Criteria;
				// The indexer throws KeyNotFoundException if the moved criteria has no entry in
				// reportFields.
				var firstReportField = reportFields[thisCriteria.FilterId];

				var secondReportField = reportFields.Select(p => p.Value).Where(p => p.SortOrder == e.NewStartingIndex).FirstOrDefault();

				if (firstReportField != null)
				{
					firstReportField.SortOrder = e.NewStartingIndex;
					if (secondReportField != null)
					{
						secondReportField.SortOrder = e.OldStartingIndex;
					}
				}
			}

			// A removal leaves a gap in SortOrder, so ReSortReportInfo closes it.
			if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				var criteria = e.OldItems[0] as Criteria;
				var reportField = reportFields[criteria.FilterId];

				reportItem.ReportItems.Remove(reportField);
				reportFields.Remove(criteria.FilterId);

				ReSortReportInfo();
			}


			// Reset comes from Clear, for example Remove All, and empties the report's fields as
			// well.
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				reportItem.ReportItems.Clear();
				reportFields.Clear();
			}

			this.RaiseEvent(new RoutedEventArgs(ReportItemChangedEvent));

		}

		#region MasterWindow
		/// <summary>
		/// Raised by the main window when the criteria library changes: reload it, re-sync the
		/// selected list and refresh the dependent views.
		/// </summary>
		void masterWindow_CriteriaChanged(object sender, RoutedEventArgs e)
		{
			BuildCriteriaList();
			InitializeReportBuilder();

			RebindCriteriaCategories();

		}

		/// <summary>
		/// The matrix preview is rebuilt only while it is visible, so a hidden preview keeps its
		/// old layout.
		/// </summary>
		private void RebindCriteriaCategories()
		{
			if (matrixPreviewControl != null && matrixPreviewControl.IsVisible)
			{
				matrixPreviewControl.Initialize(reportItem);
			}

			criteriaCategoriesControl.RebindCategoryTree();
		}
		#endregion


		[System.ComponentModel.Bindable(true)]
		public override string PageTitle
		{
			get
			{
				// Stays null until InitializeReport has assigned reportItem; the setter discards
				// any value.
				string result = null;

				if (reportItem != null)
				{
					result = "Report Designer";
				}

				return result;
			}
			set { }
		}

		/// <summary>
		/// Renumbers the remaining fields 0, 1, 2… in their current SortOrder order. Example:
		/// orders 0, 2, 5 become 0, 1, 2. Nothing happens when reportFields is null or empty.
		/// </summary>
		private void ReSortReportInfo()
		{
			if (!this.reportFields.IsNullOrEmpty())
			{
				int sortIndex = 0;

				List<ReportItemInformation> sortedFields = this.reportItem.ReportItems.OrderBy(p => p.SortOrder).ToList();

				foreach (var field in sortedFields)
				{
					field.SortOrder = sortIndex++;
				}
			}
		}

		/// <summary>
		/// Rebuilds SelectedCriteriaItems from the saved report fields. The handler is detached
		/// first so that Clear, which raises Reset, does not wipe reportItem.ReportItems, and so
		/// the Adds below do not create duplicate fields.
		/// </summary>
		private void InitializeReportBuilder()
		{
			this.SelectedCriteriaItems.CollectionChanged -= this.SelectedCriteriaItems_CollectionChanged;
			this.SelectedCriteriaItems.Clear();
			this.reportFields.Clear();

			// More than one SortOrder of 0 means the orders are not set. Fields are then numbered
			// by stored position; for example three fields all at 0 become 0, 1, 2.
			int zeroIndexCount = this.reportItem.ReportItems.Count(p => p.SortOrder == 0);

			if (zeroIndexCount > 1)
			{
				int sortIndex = 0;
				foreach (var field in this.reportItem.ReportItems)
				{
					field.SortOrder = sortIndex++;
				}
			}

			foreach (ReportItemInformation info in reportItem.ReportItems.OrderBy(p => p.SortOrder))
			{
				// A repeated CriteriaId is skipped after its first occurrence.
				if (!this.reportFields.ContainsKey(info.CriteriaId))
				{
					this.reportFields.Add(info.CriteriaId, info);

					// Fields whose CriteriaId is not in the library stay in reportItem.ReportItems
					// and reportFields but are not listed.
					if (this.criteriaMap.ContainsKey(info.CriteriaId))
					{	
						var criteria = this.criteriaMap[info.CriteriaId];
						if (criteria != null)
						{
							// we are directly manipulating the report fields collection, so don't let the report fields collection changed event fire here.
							this.SelectedCriteriaItems.Add(criteria);
						}
					}
				}
			}

			this.SelectedCriteriaItems.CollectionChanged += this.SelectedCriteriaItems_CollectionChanged;
		}

		/// <summary>
		/// Loads the criteria library file from the app data folder and rebuilds the criteria list
		/// and the FilterId lookup. A duplicate FilterId makes the dictionary calls throw.
		/// </summary>
		private void BuildCriteriaList()
		{
			CriteriaFileManager criteriaFileManager = new CriteriaFileManager();
			this.criteriaList.Clear();
			this.criteriaMap.Clear();

			string criteriaFileName = System.IO.Path.Combine(Globals.AppDataPath, Globals.CriteriaLibraryFileName);
            List<Criteria> openedCriteria = new List<Criteria>();
            criteriaFileManager.Open(ref openedCriteria, criteriaFileName, false);
            this.criteriaList = new ObservableCollection<Criteria>(openedCriteria);

			foreach (var item in this.criteriaList)
			{
				this.criteriaMap.Add(item.FilterId, item);
			}

			// create a dictionary of key value pairs by criteria filter ID's
			// so we can simply look up the criteria by filter ID
			this.criteriaMap = criteriaList.ToDictionary(p => p.FilterId);
		}

		/// <summary>
		/// The criteria manager runs as a modal dialog. After it closes, the library is reloaded
		/// and the selection re-synced, whatever the dialog result.
		/// </summary>
		private void CriteriaManagerLink_Click(object sender, RoutedEventArgs e)
		{
			ManageCriteria win = new ManageCriteria();
			win.Owner = App.AppWindow;
			win.ShowDialog();

			BuildCriteriaList();
			InitializeReportBuilder();

			RebindCriteriaCategories();
		}

		/// <summary>
		/// Shows the settings panel that fits the report type. The global score tab is hidden
		/// unless the plugin branch below shows it again.
		/// </summary>
		private void SetupReportPanel(string reportId, bool embeddedCriteriaUsed)
		{
			tabItemGlobalScore.Visibility = Visibility.Collapsed;


			// Embedded criteria show only the embedded panel and leave the criteria editors
			// hidden.
			if (embeddedCriteriaUsed)
			{
				gridMatrix.Visibility = Visibility.Collapsed;
				gridSimpleList.Visibility = Visibility.Collapsed;
				gridNoSettings.Visibility = Visibility.Collapsed;
				gridEmbeddedReport.Visibility = Visibility.Visible;
				gridCustomSettings.Visibility = Visibility.Collapsed;
				return;
			}



			if (ReportTypeIds.ReportType.ContainsKey(reportId))
			{
				switch (ReportTypeIds.ReportType[reportId])
				{
					case InternalReportType.Design:        // Simple Criteria List.  Same as no settings.  Design report is built in.
					case InternalReportType.NoSettings:    // Simple Criteria List
						gridMatrix.Visibility = Visibility.Collapsed;
						gridSimpleList.Visibility = Visibility.Visible;
						gridNoSettings.Visibility = Visibility.Collapsed;
						gridCustomSettings.Visibility = Visibility.Collapsed;
						break;
					case InternalReportType.Matrix:        // Matrix Builder
						gridMatrix.Visibility = Visibility.Visible;
						gridCustomSettings.Visibility = Visibility.Collapsed;
						gridSimpleList.Visibility = Visibility.Collapsed;
						// Init the matrix page here
						matrixPreviewControl.Initialize(reportItem);
						gridNoSettings.Visibility = Visibility.Collapsed;
						matrixPreviewControl.ReportItemsChanged -= matrixPreviewControl_ReportItemsChanged;
						matrixPreviewControl.ReportItemsChanged += matrixPreviewControl_ReportItemsChanged;
						break;
					// Any other internal type leaves panel visibility as it was before this call.
					default:
						break;
				}
			}
			else
			{

				// Unknown report ids are treated as plugins, starting from the simple-list layout.
				gridNoSettings.Visibility = Visibility.Collapsed;
				gridMatrix.Visibility = Visibility.Collapsed;
				gridSimpleList.Visibility = Visibility.Visible;
				gridCustomSettings.Visibility = Visibility.Collapsed;

				// Then this is a plugin
				if (String.IsNullOrEmpty(reportItem.ReportId) == false)
				{
					// Get the plugin's report from the plugin manager.
					var report = ReportPluginManager.Instance.GetReport(reportItem.ReportId);
					if (report != null)
					{
						if (!report.NeedsReportSettings)
						{
							// If the report doesn't need settings, no GUI will be available.
							gridNoSettings.Visibility = Visibility.Visible;
							gridMatrix.Visibility = Visibility.Collapsed;
							gridSimpleList.Visibility = Visibility.Collapsed;
						}


						// Checked after NeedsReportSettings, so a custom control wins over the
						// no-settings panel when both apply.
						if (report.HasCustomReportSettingsControl)
						{
							// Hide all panels on this page if the plugin has a custom settings page
							gridNoSettings.Visibility = Visibility.Collapsed;
							gridMatrix.Visibility = Visibility.Collapsed;
							gridSimpleList.Visibility = Visibility.Collapsed;

							// Show the custom settings panel, replacing the form's panel 
							// with the one returned by our plugin.
							gridCustomSettings.Visibility = Visibility.Visible;
							gridCustomSettings.Children.Clear();
							gridCustomSettings.Children.Add(report.GetCustomReportSettingsControl(reportItem.ReportItemId));
						}

						//global score plugin requires access to its own tab
						if (report.Id == SPAInternal.ReportTypeIds.OverallScoreId)
						{
							tabItemGlobalScore.Visibility = Visibility.Visible;
						}

					}
				}
			}
		}

		/// <summary>
		/// Shows the plugin's settings control in a setup window, seeded with its current settings.
		/// Settings are saved only when the dialog does not return false, so a null result also
		/// saves.
		/// </summary>
		private void hyperlinkGlobalScorecardChangeSettings_Click(object sender, RoutedEventArgs e)
		{
			ISPAReport plugin = ReportPluginManager.Instance.GetReportInstance(reportItem.ReportId);

			//If plugin requires initial setup, let's check it out
			if (plugin.RequiresInitialSetup)
			{

				string currentReportGuid = reportItem.ReportItemId;

				//Hold on to the report setup screen in case we need it again
				UserControl tempExistingReportSetupPanel = plugin.GetCustomReportSettingsControl(reportItem.ReportItemId);

				ReportSetupWindow tempWin = new ReportSetupWindow(tempExistingReportSetupPanel);

				//Hand the current settings to the setup panel
				tempExistingReportSetupPanel.Tag = plugin.GetInitialSettings(currentReportGuid);

				var dialogResult = tempWin.ShowDialog();

				if (dialogResult != false)      //If the user canceled, don't save
				{
					//Save off the initial settings ONLY if the user didn't cancel
					if (plugin.SaveInitialSettings(currentReportGuid) == false)
						App.ShowErrorBox(plugin.LastError);

				}
			}

		}

		public override void NavigateAway()
		{
			// Clears elements tagged by the training library before the base class navigates away.
			BelrovelTrainingLibrary.TrainableControl.ClearElementsWithTags();

			base.NavigateAway();
		}

		/// <summary>
		/// Detaches from the main window's CriteriaChanged so the window no longer keeps this page.
		/// </summary>
		public override void Dispose()
		{
			MasterWindow masterWin = App.AppWindow as MasterWindow;
			if (masterWin != null)
			{
				masterWin.CriteriaChanged -= masterWindow_CriteriaChanged;
			}
			base.Dispose();
		}

		/// <summary>
		/// Forwards matrix edits as this page's ReportItemChanged; the matrix control edits
		/// reportItem itself.
		/// </summary>
		private void matrixPreviewControl_ReportItemsChanged(object sender, RoutedEventArgs e)
		{
			this.RaiseEvent(new RoutedEventArgs(ReportItemChangedEvent));
		}

		#region MasterPage methods
		public override bool CanPrint
		{
			get { return false; }
		}

		public override void Print()
		{
		}
		#endregion

		#region Output Selectors

		/// <summary>
		/// Rebuilds TargetOutputs from scratch from the current selection, giving each output a new
		/// TargetNameId. Each output takes a copy of any settings held in rendererSettings.
		/// </summary>
		private void listBoxConfiguredOutputs_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

			if (reportOutputsInitialized)
			{
				this.reportItem.TargetOutputs.Clear();
				foreach (var item in listBoxConfiguredOutputs.SelectedItems)
				{
					if (item is IOutputRenderer)
					{
						var renderer = item as IOutputRenderer;

						TargetOutputItem output = new TargetOutputItem
						{
							TargetName = renderer.RendererName,
							RendererId = renderer.Id,
							TargetNameId = Guid.NewGuid().ToString()
						};

						if (rendererSettings.ContainsKey(renderer.Id) && rendererSettings[renderer.Id] != null)
						{
							output.RendererSettings = rendererSettings[renderer.Id].ToSerializableDictionary();
						}

						this.reportItem.TargetOutputs.Add(output);
					}
				}

				this.RaiseEvent(new RoutedEventArgs(ReportItemChangedEvent));

			}

		}

		/// <summary>
		/// Handles the settings hyperlink in an output row; the link's Tag holds its renderer. A
		/// non-hyperlink source is ignored.
		/// </summary>
		private void listBoxConfiguredOutputs_Click(object sender, RoutedEventArgs e)
		{
            if(e.OriginalSource is Hyperlink)
            {
                var link = e.OriginalSource as Hyperlink;

			    // Determine which output renderer was selected, so we can call our function.
			    var outputRenderer = link.Tag as IOutputRenderer;
                Dictionary<string, string> settings = null;

			    if (rendererSettings.ContainsKey(outputRenderer.Id))
			    {
				    settings = rendererSettings[outputRenderer.Id];
			    }

			    // The renderer always receives a dictionary, empty if it has no settings yet.
			    if (settings == null)
			    {
				    settings = new Dictionary<string, string>();
			    }

			    // Call our plugin and retrieve its form.

			    if (outputRenderer.ShowCustomSettingsForm(ref settings))
			    {
				    // Save off the output renderer's dictionary of name/value pairs.
				    if (rendererSettings.ContainsKey(outputRenderer.Id))
				    {
					    rendererSettings[outputRenderer.Id] = settings;
				    }
				    else
				    {
					    rendererSettings.Add(outputRenderer.Id, settings);
				    }

				    TargetOutputItem outputItem = reportItem.TargetOutputs.Where(p => p.RendererId == outputRenderer.Id).FirstOrDefault();

				    // An output not chosen has no target yet; its settings wait in rendererSettings.
				    if (outputItem != null)
					    outputItem.RendererSettings = settings.ToSerializableDictionary();

				    this.RaiseEvent(new RoutedEventArgs(ReportItemChangedEvent));

                }
			}
		}

		//Checks to see if there was only one output renderer to start with
		private void listBoxConfiguredOutputs_Unchecked(object sender, RoutedEventArgs e)
		{
			if (e.OriginalSource is CheckBox)
			{
				CheckBox cb = e.OriginalSource as CheckBox;
				if (listBoxConfiguredOutputs.Items.Count == 1)
				{
					cb.IsChecked = true;
				}
			} 
		}
		#endregion
		#region Criteria Selector bucket panel

		/// <summary>
		/// Adds each checked criteria and then its prerequisites, skipping any already present. A
		/// prerequisite whose FilterId is not in criteriaMap throws KeyNotFoundException.
		/// </summary>
		private void buttonAddCriteria_Click(object sender, RoutedEventArgs e)
		{
			foreach (var criteria in criteriaCategoriesControl.CheckedCriteria)
			{
				if (!SelectedCriteriaItems.Contains(criteria))
				{
					SelectedCriteriaItems.Add(criteria);
				}

				foreach (var pc in criteria.PrerequisiteCriteria)
				{
					if (!SelectedCriteriaItems.Contains(criteriaMap[pc.FilterId]))
					{
						SelectedCriteriaItems.Add(criteriaMap[pc.FilterId]);
					}
				}
			}

		}

		/// <summary>
		/// Adds every criteria in the category control, in that control's order, skipping ones
		/// already listed.
		/// </summary>
		private void buttonAddAllCriteria_Click(object sender, RoutedEventArgs e)
		{
			foreach (var item in criteriaCategoriesControl.CriteriaList)
			{
				if (!SelectedCriteriaItems.Contains(item))
				{
					SelectedCriteriaItems.Add(item);
				}
			}

		}

		/// <summary>
		/// Removes the selected criteria unless another listed criteria names one as a
		/// prerequisite.
		/// </summary>
		private void buttonRemoveCriteria_Click(object sender, RoutedEventArgs e)
		{
			if ((listBoxDisplayedItems.SelectedItems != null) &&
					listBoxDisplayedItems.SelectedItems.Count > 0)
			{
				// Copied first, because removing items changes SelectedItems while it is being
				// enumerated.
				foreach (var selectedItem in new ArrayList(listBoxDisplayedItems.SelectedItems))
				{
					var criteria = selectedItem as Criteria;
					if (criteria != null)
					{
						Criteria parentCriteria = null;
						foreach (var item in SelectedCriteriaItems)
						{
							foreach (var pc in item.PrerequisiteCriteria)
							{
								if (pc.FilterId == criteria.FilterId)
								{
									// If several listed criteria need this one, the last one found
									// is named in the message.
									parentCriteria = item;
								}
							}
						}

						if (parentCriteria == null)
						{
							SelectedCriteriaItems.Remove(criteria);
						}
						else
						{
							MessageBox.Show("\"" + criteria.Name + "\" is a prerequisite of \"" + parentCriteria.Name + "\".  To remove it, you must first remove \"" +
											parentCriteria.Name + "\".", 
											Globals.ApplicationTitle, 
											MessageBoxButton.OK);
							// Processing stops at the first blocked item. Items earlier in the
							// selection stay removed.
							break;
						}
					}
				}
			}

		}

		private void buttonRemoveAllCriteria_Click(object sender, RoutedEventArgs e)
		{
			// Raises Reset, which clears reportItem.ReportItems and reportFields through the
			// collection-changed handler.
			SelectedCriteriaItems.Clear();
		}

		/// <summary>
		/// Moves the selected criteria up one place. Example: index 3 becomes 2 through Move, and
		/// the handler swaps the two SortOrders.
		/// </summary>
		private void buttonMoveUp_Click(object sender, RoutedEventArgs e)
		{
			var viewSource = listBoxDisplayedItems.ItemsSource as ObservableCollection<Criteria>;

			if ((viewSource == null) || (viewSource.Count == 0))
			{
				return;
			}

			int ndx = (int)listBoxDisplayedItems.GetValue(Selector.SelectedIndexProperty);

			// Covers no selection (-1) and the top row (0).
			if (ndx < 1)
			{
				return;
			}

			viewSource.Move(ndx, ndx - 1);

			if (listBoxDisplayedItems != null)
			{
				listBoxDisplayedItems.ScrollIntoView(viewSource[ndx - 1]);
			}


		}

		/// <summary>
		/// Moves the selected criteria down one place. Example: index 1 becomes 2, and the handler
		/// swaps the two SortOrders.
		/// </summary>
		private void buttonMoveDown_Click(object sender, RoutedEventArgs e)
		{

			var viewSource = listBoxDisplayedItems.ItemsSource as ObservableCollection<Criteria>;

			if ((viewSource == null) || (viewSource.Count == 0))
			{
				return;
			}

			int ndx = (int)listBoxDisplayedItems.GetValue(Selector.SelectedIndexProperty);

			// Covers no selection and the last row (Count - 1).
			if ((ndx < 0) || (ndx >= (viewSource.Count - 1)))
			{
				return;
			}

			viewSource.Move(ndx, ndx + 1);

			if (listBoxDisplayedItems != null)
			{
				listBoxDisplayedItems.ScrollIntoView(viewSource[ndx + 1]);
			}
		}
		#endregion

	}
}
