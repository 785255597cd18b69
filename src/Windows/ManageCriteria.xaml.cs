/*
 * A WPF dialog for editing the saved criteria library. On load it fills four lookups: the task
 * provider's filter names, the saved criteria keyed by FilterId, the criteria plugins keyed by id,
 * and the filter items shown in two combo boxes. The category control drives the editing. Each
 * time its selection changes, SaveFromControls writes the form back into the outgoing criterion,
 * and UpdateControls fills the form from the incoming one. The flags initializing, updating and
 * revertingSelection stop event handlers from acting on changes the code makes itself.
 * criteriaChanged records unsaved edits, so closing the window offers to validate and save them
 * through SaveCriteria.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using PluginManager;
using SPAInternal;
using SPAInternal.Controls;
using SPAInternal.Objects;
using SPACommon.Objects;
using SPACommon;
using SPA.Controls;

namespace SPA.Windows
{
    /// <summary>
    /// Interaction logic for ManageCriteria.xaml
    /// </summary>
    public partial class ManageCriteria : Window
    {
        #region Public Properties

        /// <summary>
        /// Exposes criteriaChanged to the owner of the dialog. It turns true on edits, New, Copy,
        /// Remove and plugin adds. Only buttonSave_Click sets it back to false, and only after the
        /// form save and the library validation both pass.
        /// </summary>
        public bool CriteriaChanged
        {
            get
            {
                return this.criteriaChanged;
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Wrappers for every loaded criteria plugin, keyed by the plugin's id().
        /// LoadCriteriaPlugins fills it, and it resolves the CriteriaId of library-sourced criteria
        /// for the form, the help view, Reset and the missing-criteria check.
        /// </summary>
        private Dictionary<string, SPACriteriaWrapper> criteriaDict = new Dictionary<string, SPACriteriaWrapper>();
        /// <summary>
        /// Filter names from the task provider, used by the two filter hyperlinks. It can stay
        /// empty or become null when no project set yields filters, and both hyperlinks then show
        /// an error instead of opening the picker.
        /// </summary>
        private List<string> filterList = new List<string>();
        /// <summary>
        /// Criteria keyed by FilterId: the saved library plus any criteria created by New or added
        /// from plugins. It supplies the prerequisite combo's list and the names shown in
        /// prerequisite rows, so every prerequisite's FilterId has to be present here.
        /// </summary>
        private Dictionary<string, Criteria> criteriaByFilterId = new Dictionary<string, Criteria>();
        private PluginLoader manager = new PluginLoader();
        /// <summary>
        /// True while code writes grading text boxes or selection values itself. The TextChanged
        /// handlers and the selection handler check it, so these writes are not read back as user
        /// input.
        /// </summary>
        private bool updating;
        /// <summary>
        /// Working copy of the grading being edited. SetGradingValues and the threshold text
        /// handlers update it, and SaveFromControls copies it onto the selected criterion.
        /// </summary>
        private GradingValues gradingValues;
        /// <summary>
        /// Starts true so that events raised while the window builds do not mark changes. It is
        /// also raised during InitializeCriteria, UpdateControls and ButtonNew_Click, and handlers
        /// skip setting criteriaChanged while it is set.
        /// </summary>
        private bool initializing = true;
        /// <summary>
        /// True from New until the user types in the name or description box, or until a criterion
        /// other than createdCriteria is selected. While it is true, choosing a library entry in
        /// ComboBoxCriteria overwrites the name, description and grading with that plugin's
        /// defaults.
        /// </summary>
        private bool isNew;
        /// <summary>
        /// The criterion New made; selecting any other criterion ends isNew.
        /// </summary>
        private Criteria createdCriteria;
        /// <summary>
        /// The criterion the form currently shows and writes back to. It is null when nothing is
        /// selected, and every method that reads or saves the form checks it first.
        /// </summary>
        private Criteria selectedCriteria;
        /// <summary>
        /// Provider picked by LoadAndInitTaskProvider, or null when no plugin has the requested id.
        /// It is passed on to CriteriaSettingsWindow.
        /// </summary>
        private ITaskProvider taskProvider;
        /// <summary>
        /// Set by KeyUp in the name or description box and cleared by the next TextChanged of
        /// either box. A text change that follows a key press can therefore be told apart from text
        /// set by code.
        /// </summary>
        private bool userTyped;
        /// <summary>
        /// Raised when a failed save forces the old criterion back into the tree. While it is set
        /// the selection handler ignores events, and it drops once the tree reports a non-null
        /// selection again.
        /// </summary>
        private bool revertingSelection;
        /// <summary>
        /// Unsaved-changes flag that Window_Closing checks before the window may close.
        /// </summary>
        private bool criteriaChanged;
        /// <summary>
        /// Per grading type, the value is true when the two-colour radio was checked (ColorsChanged
        /// stores RadioButtonTwoColors.IsChecked). It is cleared on each successful selection, so
        /// remembered choices last only while one criterion is selected.
        /// </summary>
        private Dictionary<GradingType, bool> rememberedColorSelection = new Dictionary<GradingType, bool>() {};  // Key grading type, value: 3 colors selected?

        #endregion

        /// <summary>
        /// Initializes a new instance of the ManageCriteria class.
        /// </summary>
        public ManageCriteria()
        {
            // Builds the XAML tree. The named controls used below stay null until it has run.
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Non-pro builds hide the Justification and Overall Score tabs. UpdateControls applies
            // the same rule again for every selected criterion.
            if (!SPAInternal.Globals.IsProVersion)
            {
                JustificationTab.Visibility = System.Windows.Visibility.Collapsed;
                OverallScoreTab.Visibility = System.Windows.Visibility.Collapsed;
            }
            
            // The criteria, provider and filter lookups are loaded first. The window is then
            // brought forward and gets its saved size, position and state. The user reference grid
            // starts collapsed until RenderHelp chooses what to show.
            InitializeCriteria();
            Activate();
            LoadWindowSettings();
            gridUserReference.Visibility = System.Windows.Visibility.Collapsed;

            criteriaCategoriesControl.RebindCategoryTree();
        }

        /// <summary>
        /// Initializes the criteria.
        /// </summary>
        private void InitializeCriteria()
        {
            // Held true for the whole load, so that filling combos and lists raises no change
            // marks and no selection handling.
            this.initializing = true;

            this.Cursor = Cursors.Wait;
            // The order fills filterList and taskProvider first, then criteriaByFilterId, then
            // criteriaDict and the plugin combo, then the filter combos. Each later step relies
            // only on the lookups filled before it.
            LoadProviderPlugins();
            BuildCriteriaList();

            LoadCriteriaPlugins();
            LoadSPAFilters();
            
            this.Cursor = Cursors.Arrow;
            // Cleared before the missing-criteria check, which only reads the lookups and changes
            // no edit state.
            this.initializing = false;
            CheckForMissingCriteria();
        }

        /// <summary>
        /// Checks for missing criteria.
        /// </summary>
        private void CheckForMissingCriteria()
        {
            SPAInternal.Globals.Log.WriteLogLine(LogType.Trace, "Checking for missing criteria");

            List<string> missingCriteria = GetMissingCriteriaIds();

            // The glowing prompt shows when at least one loaded plugin is not used by any
            // library-sourced criterion. Hidden keeps its layout space when there are none.
            this.glowingTextBlock.Visibility = missingCriteria.Count() > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        private List<string> GetMissingCriteriaIds()
        {
            // CriteriaIds of the entries in the category control whose scoring source is the
            // criteria library.
            List<string> availableCriteria = (from p in this.criteriaCategoriesControl.CriteriaList where p.ScoringSource == ScoringSource.SPACriteria select p.CriteriaId).ToList();
            List<string> loadedCriteria = (from p in this.criteriaDict.Values select p.id).ToList();
            // Plugin ids that no library-sourced criterion uses, with duplicates removed by
            // Except. Example: plugins A, B and C with criteria using A twice gives B and C.
            return loadedCriteria.Except(availableCriteria).ToList();
        }

        /// <summary>
        /// Handles the CollectionChanged event of the criteriaList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void criteriaList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        #region Plugin Loading

        /// <summary>
        /// Loads the provider plugins.
        /// </summary>
        private void LoadProviderPlugins()
        {
            ProjectSetItem projectSet;
            // Each selected project set that has files loads its provider and asks it for filters
            // on its first project file. Each pass overwrites taskProvider and filterList, so the
            // last set that gets through decides both.
            foreach (SetBase setBase in Globals.MainWindow.SelectedItems)
            {
                if (setBase.SetType == SetItemType.Project)
                {
                    projectSet = setBase as ProjectSetItem;
                    if (projectSet.ProjectFiles.Count > 0)
                    {
                        LoadAndInitTaskProvider(projectSet.TaskProviderId);
                        // A set whose provider id matches no loaded plugin is skipped, and no
                        // filters are loaded for it.
                        if (taskProvider == null)
                        {
                            continue;
                        }
                        // Only the first project file of the set is used to query filters.
                        ProjectItemData projectItemData = new ProjectItemData { Name = projectSet.ProjectFiles[0].FileName, ProjectData = projectSet.ProjectFiles[0].Identifier };

                        // GetFilterList runs synchronously on the UI thread. The wait dialog is
                        // opened with Show, not ShowDialog, so the code continues to the call
                        // while it is displayed.
                        WaitDialog waitDialog = new WaitDialog(this);
                        waitDialog.WaitText = "Loading filters.  Please wait ...";
                        waitDialog.Show();
                        this.filterList = taskProvider.GetFilterList(projectItemData);
                        waitDialog.Close();

                        // The error box appears when the list is null or the provider reports an
                        // error. filterList can stay null here, and the filter hyperlinks check it
                        // with IsNullOrEmpty.
                        if (filterList == null || !string.IsNullOrEmpty(taskProvider.LastError))
                        {
                            App.ShowErrorBox(taskProvider.LastError);
                        }
                    }
                }
            }

            // Fallback incase no project file is selected
            if (taskProvider == null)
            {
                // With no usable selected set, the first project set's provider is loaded for
                // CriteriaSettingsWindow. No filter list is fetched on this path.
                List<ProjectSetItem> projects = Globals.MainWindow.GetAllProjectSets();
                if (!projects.IsNullOrEmpty())
                {                    
                    LoadAndInitTaskProvider(projects[0].TaskProviderId);
                }
            }
        }

        private void LoadAndInitTaskProvider(string id)
        {
            // First provider plugin whose Id matches.
            this.taskProvider = (from p in TaskProviderPluginManager.Instance.GetTaskProviderList() where p.Id == id select p).FirstOrDefault();

            // An id that no loaded plugin supplies leaves taskProvider null: no filters are loaded.
            if (this.taskProvider != null && this.taskProvider.HasCustomSettings)
            {
                // Provider settings are read from the settings store on every call.
                TaskProviderSettingsManager settingsManager = new TaskProviderSettingsManager();
                settingsManager.LoadProviderSettings();

                // With no saved settings, the provider is asked whether it is configured using an
                // empty settings dictionary. If it is not, an error is shown and Initialize is
                // skipped, but taskProvider stays assigned.
                if (!settingsManager.ProviderSettings.ContainsKey(this.taskProvider.Id))
                {
                    if (!this.taskProvider.IsConfigured(new Dictionary<string, string>()))
					{
						App.ShowErrorBox("The specified project management platform requires configuration but has not yet been configured.  To use this platform for filtering, please configure it by selecting 'Project Management Platforms' from the Configure menu.");
						return;
					}
                }
                else
                {
                    // Saved settings for this provider id are handed to Initialize before the
                    // provider is used.
                    this.taskProvider.Initialize(settingsManager.ProviderSettings[this.taskProvider.Id]);
                }
            }
        }

        /// <summary>
        /// Builds the list of Criteria.
        /// </summary>
        private void BuildCriteriaList()
        {
            // Reads the saved library file under the application data path into a fresh list. Both
            // lookups are cleared first; LoadCriteriaPlugins refills criteriaDict afterwards.
            List<Criteria> criteriaList = new List<Criteria>();
            this.criteriaDict.Clear();
            this.criteriaByFilterId.Clear();
            SPAInternal.Objects.CriteriaFileManager fileManager = new SPAInternal.Objects.CriteriaFileManager();
            string criteriaLibraryFileName = System.IO.Path.Combine(Globals.AppDataPath, Globals.CriteriaLibraryFileName);
            fileManager.Open(ref criteriaList, criteriaLibraryFileName, false);

            // Sorted by Name with the culture-aware string comparison.
            criteriaList.Sort((a, b) => { return a.Name.CompareTo(b.Name); });
            foreach (Criteria criteria in criteriaList)
            {
                // Dictionary.Add throws on a duplicate key, so FilterIds in the library file must
                // be unique.
                this.criteriaByFilterId.Add(criteria.FilterId, criteria);
            }
        }

        #endregion
        #region UI Controls

        /// <summary>
        /// Drags the window.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        public void DragWindow(object sender, MouseButtonEventArgs args)
        {
            // DragMove only works while the left mouse button is held, so this is meant for a
            // MouseLeftButtonDown handler.
            DragMove();
        }

        /// <summary>
        /// Handles the Click event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog, but Window_Closing still runs. An invalid
            // form or an unfinished save prompt can therefore keep the window open.
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the ButtonNew control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonNew_Click(object sender, RoutedEventArgs e)
        {
            Criteria newCriteria = new Criteria();
            newCriteria.Name = "My Criterion";
            // A fresh GUID keeps the new FilterId unique in criteriaByFilterId and in the category
            // control.
            newCriteria.FilterId = Guid.NewGuid().ToString();
            SPACriteriaWrapper wrapper = ComboBoxCriteria.SelectedItem as SPACriteriaWrapper;

            // Adding new criteria will cause a selection change, we must avoid this until we're done
            this.initializing = true;
            // The library plugin comes from the combo's current selection. Failing that it is the
            // first combo item, which is the first name in sorted order, and failing that the
            // criterion falls back to the Filters source.
            if (wrapper != null)
            {
                newCriteria.CriteriaId = wrapper.id;
            }
            else
            {
                wrapper = ComboBoxCriteria.Items.Count > 0 ? ComboBoxCriteria.Items[0] as SPACriteriaWrapper : null;
                if (wrapper != null)
                {
                    newCriteria.CriteriaId = wrapper.id;
                }
                else
                {
                    // Has to be cancelled if there are no SPA criteria
                    newCriteria.ScoringSource = ScoringSource.Filters;
                }
            }

            // Registered so that the prerequisite combo and name lookups can find it before it is
            // saved.
            this.criteriaByFilterId.Add(newCriteria.FilterId, newCriteria);
            this.criteriaChanged = true;
            // isNew together with createdCriteria lets the selection handler keep isNew set when
            // this criterion becomes selected.
            this.isNew = true;
            this.createdCriteria = newCriteria;
            if (wrapper != null)
            {
                // Copies the plugin's default grading and score type onto the criterion before the
                // form shows it.
                SetDefaultGrading(newCriteria, wrapper.SPACriteria);
            }

            this.criteriaCategoriesControl.AddNewCriteria(newCriteria);
            // Now init is done
            this.initializing = false;
            // Called after initializing is cleared so the selection handler runs. It first saves
            // the outgoing criterion, and if that save fails the old one is reselected and the new
            // one is not shown.
            this.criteriaCategoriesControl.SetSelection(newCriteria);
            // Index 0 is the first tab of the configuration tab control.
            this.tabControlCriteriaConfiguration.SelectedIndex = 0; // Go to the first tab after making a new criteria
        }

        /// <summary>
        /// Handles the Click event of the Remove control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is removed unless a criterion is selected and the user answers Yes.
            if (this.selectedCriteria != null &&
                    MessageBox.Show("Are you sure you want to remove " + this.selectedCriteria.Name + " from the list of available criteria and from all reports?",
                                    Globals.ApplicationTitle,
                                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                this.criteriaChanged = true;
                Criteria toDelete = this.selectedCriteria;
                // selectedCriteria is cleared before deletion, so a selection change raised by the
                // delete finds nothing to save and skips SaveFromControls.
                this.selectedCriteria = null;
                criteriaCategoriesControl.DeleteCriteria(toDelete);
            }
        }

        /// <summary>
        /// Checks the text to be a valid number.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        private static bool IsTextAllowed(string text)
        {
            // The pattern matches any run of characters other than digits, '.' and '-'. "12.5"
            // passes and "1e3" is rejected. Text like "1-2" passes here but fails double.TryParse
            // later in SaveFromControls.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9.-]+"); // regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        #endregion

        #region Property Setting

        /// <summary>
        /// Saves the window controls to the selected criteria.
        /// </summary>
        /// <returns>True on success.  False may indicate that validation is required.</returns>
        private bool SaveFromControls(out string errorMessage)
        {
			// With no criterion selected it returns false and leaves errorMessage empty. Callers
			// use an empty message to tell this case apart from a validation failure.
			errorMessage = "";
			if (this.selectedCriteria == null)
			{
				return false;
			}

            // The multi-line fields store Environment.NewLine as "\n". On Windows "a\r\nb" is
            // saved as "a\nb".
            this.selectedCriteria.Name = this.TextBoxCriteriaName.Text;
            this.selectedCriteria.Description = this.TextBoxCriteriaDescription.Text.Replace(Environment.NewLine, "\n"); // carriage returns internally can be 2 characters instead of 1
            this.selectedCriteria.Rationale = this.textBoxRationale.Text.Replace(Environment.NewLine, "\n");
            this.selectedCriteria.FixRecommendation = this.textBoxFixRecommendation.Text.Replace(Environment.NewLine, "\n");
            this.selectedCriteria.Formula = this.textBoxFormula.Text.Replace(Environment.NewLine, "\n");

            // save overall score settings
            this.selectedCriteria.Weighted = false;
			this.selectedCriteria.Weight = 0;
            if (this.radioButtonApplyOverallScore.IsChecked == true)
            {
                double weight = 0;
                this.selectedCriteria.Weighted = true;
                // Parsing uses the current culture. On failure it returns with Weighted already
                // true and Weight 0, and the text fields written above stay written.
                if (double.TryParse(this.textBoxOverallScoreWeight.Text, out weight))
                {
                    this.selectedCriteria.Weight = weight;
                }
                else
                {
					errorMessage = "You have selected to weight this criteria but have not set a valid numerical weighting.";
					return false;
                }
            }

            SPAInternal.Globals.Log.WriteLogLine(LogType.Trace, "Saving from controls");

            // The three scoring-source radios are checked in this order: Filters, then the
            // criteria library, otherwise the filter-item (UserCriteria) source.
            if (this.RadioButtonFilters.IsChecked == true)
            {
                this.selectedCriteria.ScoringSource = ScoringSource.Filters;
                // Percent scoring needs both filter names. These are read from the criterion,
                // where the hyperlink pickers store them, not from any control.
                if (this.CheckBoxPercentageOf.IsChecked == true)
                {
                    this.selectedCriteria.ScoreType = ScoreType.Percent;
					if (string.IsNullOrEmpty(this.selectedCriteria.FilterName))
					{
						errorMessage = "You've selected a filter criteria but have not specified a filter.  Please correct this by selecting a filter or using criteria that do not require filters.";
						return false;
					}
					if (string.IsNullOrEmpty(this.selectedCriteria.AllFilterName))
					{
						errorMessage = "You've selected a percentage, but have not selected a second filter.  Reverting back to a count only filter";
						return false;
					}
                }
                else
                {
                    this.selectedCriteria.ScoreType = ScoreType.Count;
                }
            }
            else if (this.RadioButtonCriteriaLibrary.IsChecked == true)
            {
                this.selectedCriteria.ScoringSource = ScoringSource.SPACriteria;
                // Library scoring needs a combo selection. Both CriteriaId and ScoreType come from
                // the chosen plugin.
                SPACriteriaWrapper wrapper = this.ComboBoxCriteria.SelectedItem as SPACriteriaWrapper;
                if (wrapper == null)
                {
                    errorMessage = "You've selected library criteria but have not chosen one.  Please correct this by choosing one from the list.";
                    return false;
                }
                this.selectedCriteria.CriteriaId = wrapper.id;

                this.selectedCriteria.ScoreType = wrapper.SPACriteria.CriteriaScoreType();
            }
			else
			{
				this.selectedCriteria.ScoringSource = ScoringSource.UserCriteria;
				// Percent scoring here needs both filter-item ids, which the two combo selection
				// handlers store on the criterion.
				if (this.CheckBoxSPAFilterPercentageOf.IsChecked == true)
				{
					this.selectedCriteria.ScoreType = ScoreType.Percent;
					if (string.IsNullOrEmpty(this.selectedCriteria.CustomFilterID))
					{
						errorMessage = "You've selected filter criteria, but have not selected a filter.  Please correct this by selecting a filter or using a criteria source that does not require a filter.";
						return false;
					}
					if (string.IsNullOrEmpty(this.selectedCriteria.AllCustomFilterID))
					{
						errorMessage = "You've selected a percentage, but have not selected a second filter.  Please correct this by selecting a filter or using a criteria source that does not require a filter.";
						return false;
					}
				}
				else
				{
					this.selectedCriteria.ScoreType = ScoreType.Count;
				}
			}
			
			// save prerequisites
			this.DataGrid.EndEdit();
			// EndEdit commits any open cell edit first. The list is then rebuilt from the grid
			// rows, so rows added or removed in the grid take effect only here.
			this.selectedCriteria.PrerequisiteCriteria.Clear();
			if (this.DataGrid.Items.Count > 0)
			{
				foreach (PrerequisiteGridItem prerequisiteRow in this.DataGrid.Items)
				{
					// Placeholder rows keep the marker FilterId until a criterion is picked for
					// them, so unfinished rows are dropped.
					if (prerequisiteRow.PrerequisiteItem.FilterId != "NullFilterId")
					{
						this.selectedCriteria.PrerequisiteCriteria.Add(prerequisiteRow.PrerequisiteItem);
					}
				}
			}

            // The colour count is taken from the radio, not from gradingValues.ScoreColorCount.
            if (RadioButtonTwoColors.IsChecked == true)
            {
                this.selectedCriteria.ScoreColorCount = 2;
            }
            else
            {
                this.selectedCriteria.ScoreColorCount = 3;
            }

            // The grading comes from the working copy, which the text handlers and
            // SetGradingValues keep up to date.
            this.selectedCriteria.Grading = this.gradingValues.GradingType;
            this.selectedCriteria.LeftValue = this.gradingValues.LeftValue;
            this.selectedCriteria.MiddleValue = this.gradingValues.MiddleValue;
            this.selectedCriteria.EndValue = this.gradingValues.RightValue;

            this.selectedCriteria.AllowsJustification = this.JustificationCheckBox.IsChecked.Value;
            this.selectedCriteria.JustificationField = (string)this.JustificationFieldBox.SelectedItem;
            this.selectedCriteria.JustificationAffectsScoring = this.JustificationRadioAffectsScoring.IsChecked.Value;

            // Refreshes the reference pane using the source just saved.
            RenderHelp(this.selectedCriteria);
			
			return true;
        }

        #endregion

        #region Update Control Methods

        /// <summary>
        /// Updates the window controls.
        /// </summary>
        /// <returns>True on successful update.  Update may fail when the SPA criteria can't be found</returns>
        private bool UpdateControls()
        {
            // Holds initializing for the whole fill, so the TextChanged and SelectionChanged
            // handlers raised by these writes do not set criteriaChanged.
            this.initializing = true;
            SPAInternal.Globals.Log.WriteLogLine(LogType.Trace, "Updating from controls");
            if (this.selectedCriteria != null)
            {
                // Each tab's visibility comes from a per-criterion flag.
                this.DescriptionTab.Visibility = (this.selectedCriteria.DescriptionVisible) ? Visibility.Visible : Visibility.Collapsed;
                this.ScoringTab.Visibility = (this.selectedCriteria.ScoringVisible) ? Visibility.Visible : Visibility.Collapsed;
                this.GradingTab.Visibility = (this.selectedCriteria.GradingVisible) ? Visibility.Visible : Visibility.Collapsed;
                this.PrerequisitesTab.Visibility = (this.selectedCriteria.PrerequisitesVisible) ? Visibility.Visible : Visibility.Collapsed;
                this.tabItemReference.Visibility = (this.selectedCriteria.CoachVisible) ? Visibility.Visible : Visibility.Collapsed;
                // Non-pro builds never show the Justification and Overall Score tabs, whatever the
                // criterion's flags say.
                if (SPAInternal.Globals.IsProVersion)
                {
                    this.JustificationTab.Visibility = (this.selectedCriteria.JustificationVisible) ? Visibility.Visible : Visibility.Collapsed;
                    this.OverallScoreTab.Visibility = (this.selectedCriteria.OverallScoreVisible) ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    this.JustificationTab.Visibility = Visibility.Collapsed;
                    this.OverallScoreTab.Visibility = Visibility.Collapsed;
                }

                TabItem selectedTabItem = this.tabControlCriteriaConfiguration.SelectedValue as TabItem;
                // If the tab that was open just became hidden, the Description tab is opened
                // instead.
                if (selectedTabItem != null && !selectedTabItem.IsVisible)
                {
					this.tabControlCriteriaConfiguration.SelectedValue = this.DescriptionTab; // Default to the first tab
                }
                this.buttonRemove.Visibility = (this.selectedCriteria.RemovableFromManager) ? Visibility.Visible : Visibility.Collapsed;

                // Name and description are read-only when the criterion's DescriptionEditable is
                // false.
                this.TextBoxCriteriaName.IsReadOnly = !this.selectedCriteria.DescriptionEditable;
                this.TextBoxCriteriaDescription.IsReadOnly = !this.selectedCriteria.DescriptionEditable;

                // Setting the name raises TextBoxCriteriaName_TextChanged, which writes the same
                // text back. initializing and the cleared userTyped keep criteriaChanged and isNew
                // as they are.
                this.TextBoxCriteriaName.Text = this.selectedCriteria.Name;
                this.TextBoxCriteriaDescription.Text = this.selectedCriteria.Description;

                this.textBoxRationale.Text = this.selectedCriteria.Rationale;
                this.textBoxFormula.Text = this.selectedCriteria.Formula;
                this.textBoxFixRecommendation.Text = this.selectedCriteria.FixRecommendation;
                
                // load overall score settings
                if (this.selectedCriteria.Weighted)
                {
                    this.radioButtonApplyOverallScore.IsChecked = true;
                    this.textBoxOverallScoreWeight.Text = this.selectedCriteria.Weight.ToString();
                }
                else
                {
                    this.textBoxOverallScoreWeight.Text = "";
                    this.radioButtonDoNotApplyOverallScore.IsChecked = true;
                }

                // load justification settings
                this.JustificationCheckBox.IsChecked = this.selectedCriteria.AllowsJustification;
                // An empty or missing justification field is replaced with "Text1" on the criterion
                // itself, so it is saved that way.
                if (string.IsNullOrEmpty(this.selectedCriteria.JustificationField)) { this.selectedCriteria.JustificationField = "Text1"; }
                this.JustificationFieldBox.SelectedItem = this.selectedCriteria.JustificationField;
                if (this.selectedCriteria.JustificationAffectsScoring)
                {
                    this.JustificationRadioAffectsScoring.IsChecked = true;
                }
                else
                {
                    this.JustificationRadioNormalScoring.IsChecked = true;
                }

                SPACriteriaWrapper wrapper;
                // A library source needs its plugin loaded. If it is missing, an error is shown
                // and false is returned. The fields above are already filled, and the scoring,
                // prerequisite and grading steps below are skipped.
                if (this.selectedCriteria.ScoringSource == ScoringSource.SPACriteria)
                {
                    if (this.criteriaDict.ContainsKey(this.selectedCriteria.CriteriaId))
	                {
                        wrapper = this.criteriaDict[this.selectedCriteria.CriteriaId];
                        this.RadioButtonCriteriaLibrary.IsChecked = true;
                        this.RadioButtonFilters.IsChecked = false;
                        this.RadioButtonSPAFilters.IsChecked = false;
                        // This raises ComboBoxCriteria_SelectionChanged. When isNew is set, that
                        // handler refills the name, description and grading from the plugin's
                        // defaults.
                        this.ComboBoxCriteria.SelectedItem = wrapper;
	                }
                    else
                    {
						App.ShowErrorBox(string.Format("Unable to find library criteria for {0}", this.selectedCriteria.Name));
						this.initializing = false;
						return false;
					}
                }
                else if (this.selectedCriteria.ScoringSource == ScoringSource.Filters)
                {
                    this.RadioButtonFilters.IsChecked = true;
                    this.RadioButtonCriteriaLibrary.IsChecked = false;
                    this.RadioButtonSPAFilters.IsChecked = false;

                    // For the Filters source the percentage box mirrors the score type; the filter
                    // names appear through MakeMeasuringLinks.
                    if (this.selectedCriteria.ScoreType == ScoreType.Percent) this.CheckBoxPercentageOf.IsChecked = true;
                    else this.CheckBoxPercentageOf.IsChecked = false;
                }
                else
                {
                    this.RadioButtonSPAFilters.IsChecked = true;
                    this.RadioButtonFilters.IsChecked = false;
                    this.RadioButtonCriteriaLibrary.IsChecked = false;

                    // The denominator combo is enabled only for percent scores. Its item is found
                    // by comparing each FilterItem ID string with the stored id; with no match the
                    // combo keeps whatever it had.
                    if (this.selectedCriteria.ScoreType == ScoreType.Percent)
                    {
						this.CheckBoxSPAFilterPercentageOf.IsChecked = true;
                        this.ComboBoxSPAFilterDenominator.IsEnabled = true;
						foreach (FilterItem filter in this.ComboBoxSPAFilterDenominator.Items)
						{
							if (filter.ID.ToString() == this.selectedCriteria.AllCustomFilterID)
							{
								this.ComboBoxSPAFilterDenominator.SelectedItem = filter;
								break;
							}
						}
                    }
                    else
                    {
						this.CheckBoxSPAFilterPercentageOf.IsChecked = false;
                        this.ComboBoxSPAFilterDenominator.IsEnabled = false;
                    }

					// The numerator item is matched the same way against CustomFilterID.
					foreach (FilterItem filter in this.ComboBoxSPAFilterNumerator.Items)
					{
						if (filter.ID.ToString() == this.selectedCriteria.CustomFilterID)
						{
							this.ComboBoxSPAFilterNumerator.SelectedItem = filter;
							break;
						}
					}
                }

                // Enabling follows the radios first, then the prerequisite rows and filter links
                // are rebuilt, and grading is set last from the stored values.
                UpdateScoringGroup();
                PopulatePrerequisiteGrid();
                MakeMeasuringLinks();
                UpdateGrading();
            }

            this.initializing = false;
			return true;
        }

        /// <summary>
        /// Updates the grading.
        /// </summary>
        private void UpdateGrading()
        {
            // Passes the stored grading of the selected criterion into the grading editor.
            if (this.selectedCriteria != null)
            {
                Criteria criteria = this.selectedCriteria;
                SetGradingValues(criteria.LeftValue, criteria.MiddleValue, criteria.EndValue, criteria.Grading, criteria.ScoreColorCount, criteria.ScoreType);
            }
        }

        /// <summary>
        /// Sets the grading values.
        /// </summary>
        /// <param name="left">The left value.</param>
        /// <param name="middle">The middle value.</param>
        /// <param name="end">The end value.</param>
        /// <param name="gradingType">Type of the grading.</param>
        /// <param name="scoreColorCount">The count of colors in the grading value display</param>
        /// <param name="scoreType">The score type (Count or Percentage Based)</param>
        private void SetGradingValues(double left, double middle, double end, GradingType gradingType, int scoreColorCount, ScoreType scoreType)
        {
            // updating is held while the text boxes are written, so their TextChanged handlers do
            // not feed the values back. All three values start at zero and each grading type keeps
            // only the ones it uses.
            this.updating = true;
            this.gradingValues.LeftValue = this.gradingValues.MiddleValue = this.gradingValues.RightValue = 0;
            this.gradingValues.GradingType = gradingType;
            this.gradingValues.ScoreColorCount = scoreColorCount;
            this.gradingValues.ScoreType = scoreType;
            if (this.gradingValues.GradingType == GradingType.HigherIsBetter || this.gradingValues.GradingType == GradingType.LowerIsBetter)
            {
                // Three colours fill both threshold boxes and zero RightValue. Two colours keep
                // only MiddleValue, shown in the single box. Example: left 50, middle 80, three
                // colours gives boxes "50" and "80".
                if (scoreColorCount >= 3)
                {
                    this.gradingValues.LeftValue = left;
                    this.gradingValues.MiddleValue = middle;
                    this.gradingValues.RightValue = 0;

                    this.ThreeColorLeftValue.Text = left.ToString();
                    this.ThreeColorRightValue.Text = middle.ToString();
                }
                else
                {
                    this.gradingValues.MiddleValue = middle;
                    this.TwoColorValue.Text = middle.ToString();
                }
            }

            SetGradingTypeRadioButton();

            // Ideal keeps all three values: the ideal box shows middle, the green box left and the
            // yellow box end.
            if (gradingType == GradingType.Ideal)
            {
                // swap green and yellow for ideal;
                this.gradingValues.RightValue = end;
                this.gradingValues.LeftValue = left;
                this.gradingValues.MiddleValue = middle;
                
                this.TextBoxIdealValue.Text = middle.ToString();
                this.TextBoxGreenRange.Text = left.ToString();
                this.TextBoxYellowRange.Text = end.ToString();
            }
            
            // Compliant keeps only MiddleValue; LeftValue and RightValue stay zero.
            if (gradingType == GradingType.Compliant)
            {
                this.gradingValues.MiddleValue = middle;
            }

            // Setting IsChecked from code raises Checked but not Click. RadioButtonTwoColors_Click
            // and RadioButtonThreeColors_Click therefore do not run here.
            if (scoreColorCount >= 3)
            {
                this.RadioButtonThreeColors.IsChecked = true; 
            }
            else
            {
                this.RadioButtonTwoColors.IsChecked = true;
            }
            
            // The panels are chosen after the radios are set, because ColorsChanged reads
            // RadioButtonTwoColors.
            switch (this.gradingValues.GradingType)
            {
                case GradingType.LowerIsBetter:
                    SetNonIdealPanels(false);
                    ColorsChanged(this.RadioButtonTwoColors.IsChecked == true);
                    break;
                case GradingType.HigherIsBetter:
                    SetNonIdealPanels(true);
                    ColorsChanged(this.RadioButtonTwoColors.IsChecked == true);
                    break;
                case GradingType.Ideal:
                    SetIdealPanels();
                    break;
                case GradingType.Compliant:
                    SetCompliantPanels();
                    break;
                case GradingType.NoGrade:
                    SetNoGradePanels();
                    break;
            }

            // Redraws the ideal ranges. UpdateScales clears updating itself, and the next line
            // clears it again.
            UpdateScales(true);
            this.updating = false;
        }

        /// <summary>
        /// Sets the grading type radio button.
        /// </summary>
        private void SetGradingTypeRadioButton()
        {
            // Checks the radio that matches the working grading type. As with any IsChecked set
            // from code, no Click handler runs.
            switch (this.gradingValues.GradingType)
            {
                case GradingType.HigherIsBetter:
                    this.RadioButtonHigherIsBetter.IsChecked = true;
                    break;
                case GradingType.LowerIsBetter:
                    this.RadioButtonLowerIsBetter.IsChecked = true;
                    break;
                case GradingType.NoGrade:
                    this.RadioButtonNoGrade.IsChecked = true;
                    break;
                case GradingType.Ideal:
                    this.RadioButtonIdealValue.IsChecked = true;
                    break;
                case GradingType.Compliant:
                    this.RadioButtonCompliant.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Updates the scales.
        /// </summary>
        /// <param name="updateEntryFields">if set to <c>true</c> [update entry fields].</param>
        private void UpdateScales(bool updateEntryFields)
        {
            // Returns when the named controls are not yet created.
            if (this.IdealControls == null) return; // for some reason sometimes this is called before controls are initialized
            // With false, as passed by the text handlers, any range box whose text changes below
            // raises its TextChanged handler, which parses the text back into gradingValues.
            this.updating = updateEntryFields;
            // Only Ideal grading has ranges to draw; the other types only need the handler's flag
            // reset.
            switch (this.gradingValues.GradingType)
            {
				case GradingType.Ideal:
                    this.TextBoxIdealValue.Text = this.gradingValues.LeftValue.ToString();
                    this.TextBoxGreenRange.Text = this.gradingValues.MiddleValue.ToString();

                    // The green band is the ideal plus or minus the green range. Ideal 50 and
                    // range 10 give 40 to 60.
                    double GreenUpperLimit = this.gradingValues.LeftValue + this.gradingValues.MiddleValue;
                    double GreenLowerLimit = this.gradingValues.LeftValue - this.gradingValues.MiddleValue;

					// Percent scores are clamped to 0..100. Ideal 95 and range 10 show "(85 to
					// 100)".
					if (GreenUpperLimit > 100 && this.gradingValues.ScoreType == ScoreType.Percent)
                    {
                        GreenUpperLimit = 100;
                    }
					if (GreenLowerLimit < 0 && this.gradingValues.ScoreType == ScoreType.Percent)
                    {
                        GreenLowerLimit = 0;
                    }

                    this.TextBlockGreenRange.Text = "(" + GreenLowerLimit.ToString() + " to " + GreenUpperLimit.ToString() + ")";

					// Two colours disable the yellow range and show it as 0, and everything
					// outside green is red. Percent gives "(0 to 40, 60 to 100)"; count gives "(<=
					// 40, 60 >=)".
					if (RadioButtonTwoColors.IsChecked == true)
					{
						this.TextBoxYellowRange.IsEnabled = false;
						this.TextBoxYellowRange.Text = "0";
                        if (this.gradingValues.ScoreType == ScoreType.Percent)
                        {
						    this.TextBlockRedRange.Text = "(0 to " + GreenLowerLimit.ToString() + ", " + GreenUpperLimit.ToString() + " to 100)";
                        }
                        else
                        {
							this.TextBlockRedRange.Text = "(<= " + GreenLowerLimit.ToString() + ", " + GreenUpperLimit.ToString() + " >=)";
                        }
						this.TextBlockTwoColorIdealText1.Text = GreenLowerLimit.ToString();
						this.TextBlockTwoColorIdealText2.Text = this.gradingValues.LeftValue.ToString();
						this.TextBlockTwoColorIdealText3.Text = GreenUpperLimit.ToString();
					}
					else
					{
						// Yellow widens the green band by RightValue on each side. Ideal 50, green
						// 10 and yellow 5 give yellow "(35 to 40, 60 to 65)" and red "(0 to 35, 65
						// to 100)" for percent.
						double YellowUpperLimit = GreenUpperLimit + this.gradingValues.RightValue;
						double YellowLowerLimit = GreenLowerLimit - this.gradingValues.RightValue;
						this.TextBoxYellowRange.Text = this.gradingValues.RightValue.ToString();

						if (YellowUpperLimit > 100 && this.gradingValues.ScoreType == ScoreType.Percent)
						{
							YellowUpperLimit = 100;
						}
						if (YellowLowerLimit < 0 && this.gradingValues.ScoreType == ScoreType.Percent)
						{
							YellowLowerLimit = 0;
						}

						this.TextBlockYellowRange.Text = "(" + YellowLowerLimit.ToString() + " to " + GreenLowerLimit.ToString() +
															", " + GreenUpperLimit.ToString() + " to " + YellowUpperLimit.ToString() + ")";

                        if (this.gradingValues.ScoreType == ScoreType.Percent)
                        {
						    this.TextBlockRedRange.Text = "(0 to " + YellowLowerLimit.ToString() + ", " + YellowUpperLimit.ToString() + " to 100)";
                        }
                        else
                        {
                            this.TextBlockRedRange.Text = "(<= " + YellowLowerLimit.ToString() + ", " + YellowUpperLimit.ToString() + " >=)";
                        }

						// The five marker labels of the three-colour graphic run from the lowest
						// limit to the highest.
						this.TextBlockThreeColorIdealText1.Text = YellowLowerLimit.ToString();
						this.TextBlockThreeColorIdealText2.Text = GreenLowerLimit.ToString();
						this.TextBlockThreeColorIdealText3.Text = this.gradingValues.LeftValue.ToString();
						this.TextBlockThreeColorIdealText4.Text = GreenUpperLimit.ToString();
						this.TextBlockThreeColorIdealText5.Text = YellowUpperLimit.ToString();
					}
                    break;
            }

            this.updating = false;
        }

        /// <summary>
        /// Populates the prerequisite grid.
        /// </summary>
        private void PopulatePrerequisiteGrid()
        {
			// Rebuilds the grid rows from the criterion's prerequisites. Each row's name comes
			// from criteriaByFilterId, and the indexer throws if a prerequisite's FilterId is not
			// there.
			if (this.selectedCriteria == null)
			{
				return;
			}
			// The grid is filled through Items directly, without an ItemsSource.
			this.DataGrid.Items.Clear();

			if (this.selectedCriteria.PrerequisiteCriteria != null)
			{
				foreach (PrerequisiteCriteriaItem item in this.selectedCriteria.PrerequisiteCriteria)
				{
					this.DataGrid.Items.Add(new PrerequisiteGridItem(item, this.criteriaByFilterId[item.FilterId].Name));
				}
			}
        }

        #endregion

        #region Callbacks

        #region Selection Changed
        /// <summary>
        /// Handles the SingleSelectionChanged event of the criteriaCategoriesControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void criteriaCategoriesControl_SingleSelectionChanged(object sender, RoutedEventArgs e)
        {
            // For weird scenarios where criteria somehow couldn't be removed via actual errors, 
            // but rampant UI logic like restoring the selected item.
            if (initializing || updating)
            {
                return;
            }

            // While a revert is pending, events are swallowed. The flag drops on the first one
            // that finds a criterion selected again.
            if (this.revertingSelection)
            {
                if (this.criteriaCategoriesControl.SelectedCriteria != null)
                {
                    this.revertingSelection = false;
                }
                return;
            }

            // The outgoing criterion is saved from the form before the selection moves. A failed
            // save keeps it selected and shows why.
            if (this.selectedCriteria != null)
            {
				string errorMsg = "";
                if (!SaveFromControls(out errorMsg))
                {
                    this.revertingSelection = true;
                    // A failed save keeps the old criterion selected. revertingSelection is raised so the
                    // re-selection event posted here is swallowed, and the flag drops once the
                    // control reports a non-null selection again. Both posts use Loaded priority
                    // and run in posting order, so the tree is restored before the modal error box
                    // appears.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                         new System.Windows.Threading.DispatcherOperationCallback(delegate
                         {
                             criteriaCategoriesControl.SetSelection(selectedCriteria);
                             return null;
                         }), this);
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                        new System.Windows.Threading.DispatcherOperationCallback(delegate
                        {
                            App.ShowErrorBox(errorMsg);
                            return null;
                        }), this);
                    return;
                }
            }
            // The selection moves. isNew survives only when the incoming criterion is the one New
            // created.
            this.selectedCriteria = this.criteriaCategoriesControl.SelectedCriteria;
            if (this.selectedCriteria != this.createdCriteria)
            {
                this.isNew = false;
            }

			if (this.selectedCriteria != null)
            {
                // When UpdateControls fails because a library plugin is missing, the enable states
                // and remembered colours are left as they were.
                if (UpdateControls())
                {
                    rememberedColorSelection.Clear();
                    // Read-only criteria get their edit panels disabled, but the tabs stay enabled
                    // so the values can still be viewed.
                    this.TextBoxCriteriaName.IsEnabled = !this.selectedCriteria.ReadOnly;
                    this.TextBoxCriteriaDescription.IsEnabled = !this.selectedCriteria.ReadOnly;
                    this.stackPanelScoring.IsEnabled = !this.selectedCriteria.ReadOnly;
                    this.gridGrading.IsEnabled = !this.selectedCriteria.ReadOnly;
                    this.dockPanelPrerequisites.IsEnabled = !this.selectedCriteria.ReadOnly;
                    this.tabControlCriteriaConfiguration.IsEnabled = true;
                    this.buttonCopy.IsEnabled = true;
                    this.buttonReset.IsEnabled = true;
                    this.buttonRemove.IsEnabled = true;
                    this.RenderHelp(this.selectedCriteria);
                }
            }
            else
            {
                // With nothing selected, the tabs and the Copy, Reset and Remove buttons are
                // disabled.
                this.tabControlCriteriaConfiguration.IsEnabled = false;
                this.buttonCopy.IsEnabled = false;
                this.buttonReset.IsEnabled = false;
                this.buttonRemove.IsEnabled = false;
            }
        }

        #endregion

        #region Reference display

        private void RenderHelp(Criteria selectedCriteria)
        {
            // Uses the criterion's saved scoring source.
            RenderHelp(selectedCriteria, false);
        }

        private void RenderHelp(Criteria selectedCriteria, bool fromControls)
        {
            // All three reference views are hidden first; at most one is shown again below.
            this.webBrowserForReferenceContent.Visibility = System.Windows.Visibility.Collapsed;
            this.textBlockReferenceUnavailable.Visibility = System.Windows.Visibility.Collapsed;
            this.gridUserReference.Visibility = System.Windows.Visibility.Collapsed;

            if (selectedCriteria == null)
            {
                this.textBlockReferenceUnavailable.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            ScoringSource source = selectedCriteria.ScoringSource;
            // With fromControls the source comes from the scoring radios, so the pane follows a
            // radio choice that is not saved yet.
            if (fromControls)
            {
                if (this.RadioButtonCriteriaLibrary.IsChecked.Value)
                {
                    source = ScoringSource.SPACriteria;
                }
                else if (this.RadioButtonFilters.IsChecked.Value)
                {
                    source = ScoringSource.Filters;
                }
                else if (this.RadioButtonSPAFilters.IsChecked.Value)
                {
					source = ScoringSource.UserCriteria;
                }
            }

            if (source == ScoringSource.SPACriteria)
            {
                // A CriteriaId that no loaded plugin has, or none, gives no plugin and no view.
                SPACriteriaWrapper wrapper;
                ISPACriteria spaCriteria = selectedCriteria.CriteriaId != null && this.criteriaDict.TryGetValue(selectedCriteria.CriteriaId, out wrapper) ? wrapper.SPACriteria : null;
                if (spaCriteria != null)
                {
                    // The help string must be an absolute URI, because the Uri constructor throws
                    // on a relative one. An empty string shows the "unavailable" text instead.
                    string help = spaCriteria.GetHelpFile();
                    if (!string.IsNullOrEmpty(help))
                    {
                        this.webBrowserForReferenceContent.Navigate(new Uri(help, UriKind.Absolute));
                        this.webBrowserForReferenceContent.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        this.textBlockReferenceUnavailable.Visibility = System.Windows.Visibility.Visible;
                    }

                }
            }
            else
            {
                // Every source other than the library shows the user reference grid.
                this.gridUserReference.Visibility = System.Windows.Visibility.Visible;
            }
        }

        #endregion

        #region Scoring Source

        /// <summary>
        /// Updates the scoring group.
        /// </summary>
        private void UpdateScoringGroup()
        {
            // Makes the checked scoring radio the only checked one and enables just the inputs it
            // uses. Library enables the plugin combo, Filters the hyperlink labels and the
            // percentage box, and the filter-item source the numerator combo.
            if (this.RadioButtonCriteriaLibrary.IsChecked == true)
            {
                this.RadioButtonFilters.IsChecked = false;
                this.RadioButtonSPAFilters.IsChecked = false;
                this.ComboBoxCriteria.IsEnabled = true;
                this.TextBlockNumerator.IsEnabled = false;
                this.CheckBoxPercentageOf.IsEnabled = false;
                this.TextBlockDenominator.IsEnabled = false;
                this.ComboBoxSPAFilterDenominator.IsEnabled = false;
                this.ComboBoxSPAFilterNumerator.IsEnabled = false;
                this.CheckBoxSPAFilterPercentageOf.IsEnabled = false;
            }
            else if (this.RadioButtonFilters.IsChecked == true)
            {
                this.RadioButtonCriteriaLibrary.IsChecked = false;
                this.RadioButtonSPAFilters.IsChecked = false;
                this.ComboBoxCriteria.IsEnabled = false;
                this.TextBlockNumerator.IsEnabled = true;
                this.CheckBoxPercentageOf.IsEnabled = true;
                this.TextBlockDenominator.IsEnabled = true;
                this.ComboBoxSPAFilterDenominator.IsEnabled = false;
                this.ComboBoxSPAFilterNumerator.IsEnabled = false;
                this.CheckBoxSPAFilterPercentageOf.IsEnabled = false;
            }
			else
			{
				this.RadioButtonCriteriaLibrary.IsChecked = false;
				this.RadioButtonFilters.IsChecked = false;
				this.ComboBoxCriteria.IsEnabled = false;
				this.TextBlockNumerator.IsEnabled = false;
				this.CheckBoxPercentageOf.IsEnabled = false;
				this.TextBlockDenominator.IsEnabled = false;
                this.ComboBoxSPAFilterNumerator.IsEnabled = true;
                this.ComboBoxSPAFilterDenominator.IsEnabled = false;
                // The denominator combo is enabled only while the filter-item percentage box is
                // checked.
                if (this.CheckBoxSPAFilterPercentageOf.IsChecked == true)
                {
                    this.ComboBoxSPAFilterDenominator.IsEnabled = true;
                }
                this.CheckBoxSPAFilterPercentageOf.IsEnabled = true;
			}

            // The settings button and the reference pane follow the radios just set.
            SetSettingsButtonAndDescription();
            RenderHelp(this.selectedCriteria, true);
        }

        private void SetSettingsButtonAndDescription()
        {
            // Disabled unless the library radio is checked and the plugin for the saved CriteriaId
            // reports inputs.
            this.ButtonSettings.IsEnabled = false;
            if (this.RadioButtonCriteriaLibrary.IsChecked == true && this.selectedCriteria != null)
            {
                // Uses the saved CriteriaId rather than the combo's current item; an id that no
                // loaded plugin has, or none, leaves the button disabled.
                SPACriteriaWrapper wrapper;
                ISPACriteria spaCriteria = this.selectedCriteria.CriteriaId != null && this.criteriaDict.TryGetValue(this.selectedCriteria.CriteriaId, out wrapper) ? wrapper.SPACriteria : null;
                if (spaCriteria != null)
                {
                    this.updating = true;
                    if (spaCriteria.HasInputs())
                    {
                        this.ButtonSettings.IsEnabled = true;
                    }
                    this.updating = false;
                }
            }
        }

        #endregion

        #region Radio Button Changes

        /// <summary>
        /// Click fires only for user clicks, so the change mark here reflects the user's choice;
        /// the group then re-enables to match.
        /// </summary>
        private void RadioButtonFilters_Click(object sender, RoutedEventArgs e)
        {
            if (!this.initializing)
            {
                this.criteriaChanged = true;
            }
            UpdateScoringGroup();
        }

        private void RadioButtonCriteriaLibrary_Click(object sender, RoutedEventArgs e)
        {
            if (!this.initializing)
            {
                this.criteriaChanged = true;
            }
            UpdateScoringGroup();
        }

        /// <summary>
        /// Switches the editor to no grading and marks a change unless loading.
        /// </summary>
        private void RadioButtonNoGrade_Click(object sender, RoutedEventArgs e)
        {
            if (!this.initializing)
            {
                this.criteriaChanged = true;
            }
            SetNoGradePanels();
        }

        private void SetNoGradePanels()
        {
            // Hides all the colour panels and threshold editors; only two help lines stay visible.
            this.gradingValues.GradingType = GradingType.NoGrade;
            
            this.ColorIndicatorsPanel.Visibility = System.Windows.Visibility.Hidden;
            this.TwoColorPanel.Visibility = System.Windows.Visibility.Hidden;
            this.ThreeColorPanel.Visibility = System.Windows.Visibility.Hidden;
            this.IsCompliantPanel.Visibility = System.Windows.Visibility.Hidden;

            this.NormalTwoColorThresholds.Visibility = System.Windows.Visibility.Collapsed;
            this.NormalThreeColorThresholds.Visibility = System.Windows.Visibility.Collapsed;
            this.IdealThresholds.Visibility = System.Windows.Visibility.Collapsed;
            this.ThreeColorIdealGraphics.Visibility = System.Windows.Visibility.Collapsed;
            this.TwoColorIdealGraphics.Visibility = System.Windows.Visibility.Collapsed;
            this.IdealControls.Visibility = System.Windows.Visibility.Collapsed;
            this.TextBlockThresholdHelpText1.Visibility = System.Windows.Visibility.Visible;
            this.TextBlockThresholdHelpText2.Visibility = System.Windows.Visibility.Visible;
            this.TextBlockThresholdHelpText3.Visibility = System.Windows.Visibility.Hidden;
            this.TextBlockThresholdHelpText1.Text = "No grade will be assigned to this criteria.";
            this.TextBlockThresholdHelpText2.Text = "Only the score itself will be displayed.";
        }

        /// <summary>
        /// Restores the colour count last used for this type while this criterion is selected,
        /// defaulting to two. ColorsChanged then sets the threshold panels from the radio, over
        /// what SetNonIdealPanels chose from ScoreColorCount.
        /// </summary>
        private void RadioButtonHigherIsBetter_Click(object sender, RoutedEventArgs e)
        {
            if (!this.initializing)
            {
                this.criteriaChanged = true;
            }
            this.gradingValues.GradingType = GradingType.HigherIsBetter;
            SetNonIdealPanels(true);
            // Select previous setting
            bool twoColorsChecked = true;
            if (rememberedColorSelection.ContainsKey(GradingType.HigherIsBetter))
            {
                twoColorsChecked = rememberedColorSelection[GradingType.HigherIsBetter];
            }
            RadioButtonTwoColors.IsChecked = twoColorsChecked;
            RadioButtonThreeColors.IsChecked = !twoColorsChecked;
            ColorsChanged(twoColorsChecked);
        }

        /// <summary>
        /// The same as higher-is-better, with the colour order reversed.
        /// </summary>
        private void RadioButtonLowerIsBetter_Click(object sender, RoutedEventArgs e)
        {
            if (!this.initializing)
            {
                this.criteriaChanged = true;
            }
            this.gradingValues.GradingType = GradingType.LowerIsBetter;
            SetNonIdealPanels(false);
            // Select previous setting
            bool twoColorsChecked = true;
            if (rememberedColorSelection.ContainsKey(GradingType.LowerIsBetter))
            {
                twoColorsChecked = rememberedColorSelection[GradingType.LowerIsBetter];
            }
            RadioButtonTwoColors.IsChecked = twoColorsChecked;
            RadioButtonThreeColors.IsChecked = !twoColorsChecked;
            ColorsChanged(twoColorsChecked);
        }

        private void RadioButtonIdealValue_Click(object sender, RoutedEventArgs e)
        {
            if (!this.initializing)
            {
                this.criteriaChanged = true;
            }
            SetIdealPanels();
        }

        /// <summary>
        /// Shows both colour panels and the ideal controls. The two- or three-colour graphic is
        /// chosen from ScoreColorCount, then ColorsChanged adjusts the panels to the radio.
        /// </summary>
        private void SetIdealPanels()
        {
            this.gradingValues.GradingType = GradingType.Ideal;
            this.ColorIndicatorsPanel.Visibility = System.Windows.Visibility.Visible;

            bool showTwoColorIdeal = true;
            if (this.gradingValues.ScoreColorCount > 2) showTwoColorIdeal = false;

            this.TwoColorPanel.Visibility = System.Windows.Visibility.Visible;
            this.ThreeColorPanel.Visibility = System.Windows.Visibility.Visible;
            this.IsCompliantPanel.Visibility = System.Windows.Visibility.Hidden;

            this.NormalTwoColorThresholds.Visibility = System.Windows.Visibility.Collapsed;
            this.NormalThreeColorThresholds.Visibility = System.Windows.Visibility.Collapsed;
            this.ThreeColorIdealGraphics.Visibility = (showTwoColorIdeal) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.TwoColorIdealGraphics.Visibility = (showTwoColorIdeal) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            this.IdealControls.Visibility = System.Windows.Visibility.Visible;
            
            SetIdealHelpText(showTwoColorIdeal);
            ColorsChanged(RadioButtonTwoColors.IsChecked == true);
        }
        
        /// <summary>
        /// The help text explains the green and yellow bands around the ideal for the chosen colour
        /// count.
        /// </summary>
        private void SetIdealHelpText(bool twoColors)
        {
            this.TextBlockThresholdHelpText1.Visibility = System.Windows.Visibility.Visible;
            this.TextBlockThresholdHelpText2.Visibility = System.Windows.Visibility.Visible;
            this.TextBlockThresholdHelpText3.Visibility = System.Windows.Visibility.Hidden;
            if (twoColors)
            {
                this.TextBlockThresholdHelpText1.Text = "Scores within the ideal value plus or minus the green range";
                this.TextBlockThresholdHelpText2.Text = "are graded green.  Scores outside of that range are graded red.";
            }
            else
            {
                this.TextBlockThresholdHelpText1.Text = "Scores within the ideal value +/- the green range are green.";
                this.TextBlockThresholdHelpText2.Text = "The same is true for yellow.  All other scores are graded red.";
            }
        }

        private void RadioButtonCompliant_Click(object sender, RoutedEventArgs e)
        {
            if (!this.initializing)
            {
                this.criteriaChanged = true;
            }
            SetCompliantPanels();
        }

        private void SetCompliantPanels()
        {
            // Compliant shows only the two-colour and compliant panels. Checking the two-colour
            // radio from code leaves ScoreColorCount unchanged, but SaveFromControls reads the
            // radio and saves 2.
            this.gradingValues.GradingType = GradingType.Compliant;
            this.ColorIndicatorsPanel.Visibility = System.Windows.Visibility.Collapsed;
            this.TwoColorPanel.Visibility = System.Windows.Visibility.Visible;
            this.ThreeColorPanel.Visibility = System.Windows.Visibility.Hidden;
            this.IsCompliantPanel.Visibility = System.Windows.Visibility.Visible;
            this.NormalTwoColorThresholds.Visibility = System.Windows.Visibility.Collapsed;
            this.NormalThreeColorThresholds.Visibility = System.Windows.Visibility.Collapsed;
            this.IdealThresholds.Visibility = System.Windows.Visibility.Collapsed;
            this.ThreeColorIdealGraphics.Visibility = System.Windows.Visibility.Collapsed;
            this.TwoColorIdealGraphics.Visibility = System.Windows.Visibility.Collapsed;
            this.IdealControls.Visibility = System.Windows.Visibility.Collapsed;
            this.TextBlockThresholdHelpText1.Visibility = System.Windows.Visibility.Visible;
            this.TextBlockThresholdHelpText2.Visibility = System.Windows.Visibility.Visible;
            this.TextBlockThresholdHelpText3.Visibility = System.Windows.Visibility.Hidden;
			this.RadioButtonTwoColors.IsChecked = true; // Always uses 2 color
            this.TextBlockThresholdHelpText1.Text = "A Compliant score (0) will display \"Compliant\" / green.";
            this.TextBlockThresholdHelpText2.Text = "A Non Compliant score (> 0) will display \"Non Compliant\" / red.";
        }

		/// <summary>
		/// Pass this method a true or false for higher is better and it will set up the grading rectangles appropriately
		/// </summary>
		/// <param name="higherIsBetter">True for higher is better, false for lower is better</param>
        private void SetNonIdealPanels(bool higherIsBetter)
        {
            // The circles take brushes from the window's resources, and the bar rectangles use
            // plain brushes. Higher-is-better runs red to green from left to right;
            // lower-is-better is reversed.
            this.ColorIndicatorsPanel.Visibility = System.Windows.Visibility.Visible;
            bool twoColors = true;
            if (this.gradingValues.ScoreColorCount > 2) twoColors = false;

            this.TwoColorPanel.Visibility = System.Windows.Visibility.Visible;
            this.ThreeColorPanel.Visibility = System.Windows.Visibility.Visible;
            this.IsCompliantPanel.Visibility = System.Windows.Visibility.Hidden;
            this.NormalTwoColorThresholds.Visibility = (twoColors) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.NormalThreeColorThresholds.Visibility = (twoColors) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.IdealThresholds.Visibility = System.Windows.Visibility.Collapsed;
            this.ThreeColorIdealGraphics.Visibility = System.Windows.Visibility.Collapsed;
            this.TwoColorIdealGraphics.Visibility = System.Windows.Visibility.Collapsed;
            this.IdealControls.Visibility = System.Windows.Visibility.Collapsed;
            this.TextBlockThresholdHelpText1.Visibility = System.Windows.Visibility.Visible;
            this.TextBlockThresholdHelpText2.Visibility = System.Windows.Visibility.Visible;
            // The third help line is only used by the three-colour layout.
            this.TextBlockThresholdHelpText3.Visibility = (twoColors) ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;

            if (higherIsBetter)
            {
                this.TwoColorLeft.Fill = (System.Windows.Media.Brush)this.FindResource("RedScoreCircleBrush");
                this.TwoColorMiddle.Fill = (System.Windows.Media.Brush)this.FindResource("GreenScoreCircleBrush");
                this.ThreeColorLeft.Fill = (System.Windows.Media.Brush)this.FindResource("RedScoreCircleBrush");
                this.ThreeColorMiddle.Fill = (System.Windows.Media.Brush)this.FindResource("YellowScoreCircleBrush");
                this.ThreeColorRight.Fill = (System.Windows.Media.Brush)this.FindResource("GreenScoreCircleBrush");

                if (twoColors)
                {
                    this.LeftRectangle.Fill = System.Windows.Media.Brushes.Red;
                    this.RightRectangle.Fill = System.Windows.Media.Brushes.Green;
                    this.TextBlockThresholdHelpText1.Text = "Scores higher than the threshold are graded green.";
                    this.TextBlockThresholdHelpText2.Text = "Scores lower than the threshold are graded red.";
                }
                else
                {
                    this.ThreeColorLeftRectangle.Fill = System.Windows.Media.Brushes.Red;
                    this.ThreeColorMiddleRectangle.Fill = System.Windows.Media.Brushes.Yellow;
                    this.ThreeColorRightRectangle.Fill = System.Windows.Media.Brushes.Green;
                    this.TextBlockThresholdHelpText1.Text = "Scores less than the first threshold are graded red.";
                    this.TextBlockThresholdHelpText2.Text = "Scores less than the second threshold are graded yellow.";
                    this.TextBlockThresholdHelpText3.Text = "Scores higher than the second threshold are graded green.";
                }
            }
            else
            {
                this.TwoColorLeft.Fill = (System.Windows.Media.Brush)this.FindResource("GreenScoreCircleBrush");
                this.TwoColorMiddle.Fill = (System.Windows.Media.Brush)this.FindResource("RedScoreCircleBrush");
                this.ThreeColorLeft.Fill = (System.Windows.Media.Brush)this.FindResource("GreenScoreCircleBrush");
                this.ThreeColorMiddle.Fill = (System.Windows.Media.Brush)this.FindResource("YellowScoreCircleBrush");
                this.ThreeColorRight.Fill = (System.Windows.Media.Brush)this.FindResource("RedScoreCircleBrush");

                if (twoColors)
                {
                    this.LeftRectangle.Fill = System.Windows.Media.Brushes.Green;
                    this.RightRectangle.Fill = System.Windows.Media.Brushes.Red;
                    this.TextBlockThresholdHelpText1.Text = "Scores lower than the threshold are graded green.";
                    this.TextBlockThresholdHelpText2.Text = "Scores higher than the threshold are graded red.";
                }
                else
                {
                    this.ThreeColorLeftRectangle.Fill = System.Windows.Media.Brushes.Green;
                    this.ThreeColorMiddleRectangle.Fill = System.Windows.Media.Brushes.Yellow;
                    this.ThreeColorRightRectangle.Fill = System.Windows.Media.Brushes.Red;
                    this.TextBlockThresholdHelpText1.Text = "Scores less than the first threshold are graded green.";
                    this.TextBlockThresholdHelpText2.Text = "Scores less than the second threshold are graded yellow.";
                    this.TextBlockThresholdHelpText3.Text = "Scores higher than the second threshold are graded red.";
                }
            }
        }

        #endregion

        #region Values Changed

        private void TwoColorValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each threshold box follows the same steps. It marks a change, parses the text,
            // stores the number, redraws, then writes the same text back with updating set and
            // puts the caret at the end. Text that fails to parse, such as a lone "-", leaves
            // gradingValues unchanged.
            double number = 0;
            if (!this.updating)
            {
                if (!this.initializing)
                {
                    this.criteriaChanged = true;
                }
                if (double.TryParse(this.TwoColorValue.Text, out number))
                {
                    string previousValue = this.TwoColorValue.Text;

                    // The two-colour box edits MiddleValue, the same field as the three-colour
                    // right box.
                    this.gradingValues.MiddleValue = number;
                    UpdateScales(false);

                    // restore cursor position
                    this.updating = true;
                    this.TwoColorValue.Text = previousValue;
                    this.TwoColorValue.Focus();
                    this.TwoColorValue.SelectionLength = 0;
                    this.TwoColorValue.Select(this.TwoColorValue.Text.Length, 0);
                    this.updating = false;
                }
            }
        }

        private void ThreeColorLeftValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            double number = 0;
            if (!this.updating)
            {
                if (!this.initializing)
                {
                    this.criteriaChanged = true;
                }

                if (double.TryParse(this.ThreeColorLeftValue.Text, out number))
                {
                    string previousValue = this.ThreeColorLeftValue.Text;

                    // The three-colour left box edits LeftValue.
                    this.gradingValues.LeftValue = number;
                    UpdateScales(false);
                
                    // restore cursor position
                    this.updating = true;
                    this.ThreeColorLeftValue.Text = previousValue;
                    this.ThreeColorLeftValue.Focus();
                    this.ThreeColorLeftValue.SelectionLength = 0;
                    this.ThreeColorLeftValue.Select(this.ThreeColorLeftValue.Text.Length, 0);
                    this.updating = false;
                }
            }
        }

        private void ThreeColorRightValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            double number = 0;
            if (!this.updating)
            {
                if (!this.initializing)
                {
                    this.criteriaChanged = true;
                }

                if (double.TryParse(this.ThreeColorRightValue.Text, out number))
                {
                    string previousValue = this.ThreeColorRightValue.Text;

                    // The three-colour right box edits MiddleValue, matching SetGradingValues,
                    // which shows middle in this box.
                    this.gradingValues.MiddleValue = number;
                    UpdateScales(false);
                    // restore cursor position
                    this.updating = true;
                    this.ThreeColorRightValue.Text = previousValue;
                    this.ThreeColorRightValue.Focus();
                    this.ThreeColorRightValue.SelectionLength = 0;
                    this.ThreeColorRightValue.Select(this.ThreeColorRightValue.Text.Length, 0);
                    this.updating = false;
                }
            }
        }

        private void TextBoxIdealValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            double number = 0;
            if (!this.updating)
            {
                if (!this.initializing)
                {
                    this.criteriaChanged = true;
                }

                if (double.TryParse(this.TextBoxIdealValue.Text, out number))
                {
                    string previousValue = this.TextBoxIdealValue.Text;

                    // The ideal box edits LeftValue, which UpdateScales uses as the centre of the
                    // bands.
                    this.gradingValues.LeftValue = number;
                    UpdateScales(false);

                    // restore cursor position
                    this.updating = true;
                    this.TextBoxIdealValue.Text = previousValue;
                    this.TextBoxIdealValue.Focus();
                    this.TextBoxIdealValue.SelectionLength = 0;
                    this.TextBoxIdealValue.Select(this.TextBoxIdealValue.Text.Length, 0);
                    this.updating = false;
                }
            }
        }

        private void TextBoxGreenRange_TextChanged(object sender, TextChangedEventArgs e)
        {
            double number = 0;
            if (!this.updating)
            {
                if (!this.initializing)
                {
                    this.criteriaChanged = true;
                }

                if (double.TryParse(this.TextBoxGreenRange.Text, out number))
                {
                    string previousValue = this.TextBoxGreenRange.Text;
                    // The green range box edits MiddleValue, the half-width of the green band.
                    this.gradingValues.MiddleValue = number;
                    UpdateScales(false);

                    // restore cursor position
                    this.updating = true;
                    this.TextBoxGreenRange.Text = previousValue;
                    this.TextBoxGreenRange.Focus();
                    this.TextBoxGreenRange.SelectionLength = 0;
                    this.TextBoxGreenRange.Select(this.TextBoxGreenRange.Text.Length, 0);
                    this.updating = false;
                }
            }
        }

        private void TextBoxYellowRange_TextChanged(object sender, TextChangedEventArgs e)
        {
            double number = 0;
            if (!this.updating)
            {
                if (!this.initializing)
                {
                    this.criteriaChanged = true;
                }

                if (double.TryParse(this.TextBoxYellowRange.Text, out number))
                {
                    string previousValue = this.TextBoxYellowRange.Text;
                    // The yellow range box edits RightValue, the extra width of the yellow band on
                    // each side.
                    this.gradingValues.RightValue = number;
                    UpdateScales(false);
                    
                    // restore cursor position
                    this.updating = true;
                    this.TextBoxYellowRange.Text = previousValue;
                    this.TextBoxYellowRange.Focus();
                    this.TextBoxYellowRange.SelectionLength = 0;
                    this.TextBoxYellowRange.Select(this.TextBoxYellowRange.Text.Length, 0);
                    this.updating = false;
                }
            }
        }

        #endregion

        #region Filters

        private void LoadSPAFilters()
        {
            // Filter items are sorted by name. The denominator combo lists all of them; the
            // numerator combo lists only the editable ones.
            SPAInternal.Objects.FilterItemManager filterManager = new SPAInternal.Objects.FilterItemManager();
            List<FilterItem> filters = filterManager.GetFilterItems();
			filters.Sort((a, b) => { return a.Name.CompareTo(b.Name); });
            
            ComboBoxSPAFilterDenominator.ItemsSource = filters;
            ComboBoxSPAFilterDenominator.DisplayMemberPath = "Name";

			ComboBoxSPAFilterNumerator.ItemsSource = (from f in filters where f.Editable == true select f).ToList();
			ComboBoxSPAFilterNumerator.DisplayMemberPath = "Name";
        }

        private void LoadCriteriaPlugins()
        {
            // Each plugin is wrapped and keyed by id(). Dictionary.Add throws if two plugins share
            // an id. The combo list is sorted by CriteriaName.
            List<ISPACriteria> criteriaList = SPAPluginLoader.Instance.GetPluginList<ISPACriteria>(typeof(ISPACriteria));
            List<SPACriteriaWrapper> wrapperList = new List<SPACriteriaWrapper>();
            this.criteriaDict.Clear();
            foreach (ISPACriteria criteria in criteriaList)
            {
                SPACriteriaWrapper wrapper = new SPACriteriaWrapper(criteria);
                wrapperList.Add(wrapper);
                this.criteriaDict.Add(criteria.id(), wrapper);
            }
            wrapperList.Sort((a, b) => { return a.CriteriaName.CompareTo(b.CriteriaName); });
            this.ComboBoxCriteria.ItemsSource = wrapperList;
            this.ComboBoxCriteria.DisplayMemberPath = "CriteriaName";
        }

        #endregion

        private void ButtonSettings_Click(object sender, RoutedEventArgs e)
        {
            if (this.selectedCriteria != null)
            {
                // Uses the combo's current plugin, which can differ from the saved CriteriaId
                // before a save.
                SPACriteriaWrapper wrapper = ComboBoxCriteria.SelectedItem as SPACriteriaWrapper;
                if (wrapper != null)
                {
                    // We want to preserve previous input values if the criteria is the same when changing inputs
                    bool sameCriteria = false;
                    ISPACriteria spaCriteria = wrapper.SPACriteria;
                    if (this.selectedCriteria.CriteriaId == spaCriteria.id())
                    {
                        sameCriteria = true;
                    }

                    if (this.selectedCriteria.CriteriaInputs == null)
                    {
                        this.selectedCriteria.CriteriaInputs = new List<CriteriaInput>();
                    }
                    // For the same plugin, the stored input values are kept and only SubType and
                    // InputName are refreshed by position, after copying the plugin's inputs when
                    // none are stored. Example: two stored inputs and three from the plugin update
                    // the first two and add nothing.
                    List<CriteriaInput> spaInputs = spaCriteria.GetInputs();

                    // Don't wipe settings for same plugin, instead just update the labels
                    if (sameCriteria)
                    {
						// Basically this is used for "Higher is better" criteria were the score is actually the denominator
                        // So if you have an existing stored criteria input that has a CriteriaInputSubType of "Numerator",
                        // but you changed the actual scoring to Higher is better, you would have a "Numerator" lying around
                        // where "Score for criteria..." would be an appropriate label.
						if (this.selectedCriteria.CriteriaInputs.Count == 0) // If we don't have any, we should copy them over
						{
							foreach (CriteriaInput input in spaInputs)
							{
								this.selectedCriteria.CriteriaInputs.Add(input.Clone());
							}
						}

                        for (int i = 0; i < spaInputs.Count; i++)
                        {
                            // Sometimes plugin could give more than one, for example if plugin doesn't require any inputs.
                            // Also if the user added some inputs after updating inputs, this may cause problems on scan.
                            if (i < this.selectedCriteria.CriteriaInputs.Count)
                            {
                                this.selectedCriteria.CriteriaInputs[i].SubType = spaInputs[i].SubType;
                                this.selectedCriteria.CriteriaInputs[i].InputName = spaInputs[i].InputName;
                            }
                        }
                    }
                    else
                    {
                        // A different plugin replaces all stored inputs with clones of its own and
                        // takes over the CriteriaId.
                        this.selectedCriteria.CriteriaInputs.Clear();
                        spaInputs.ForEach(p => this.selectedCriteria.CriteriaInputs.Add(p.Clone()));
                        this.selectedCriteria.CriteriaId = spaCriteria.id();
                    }

                    CriteriaSettingsWindow settingsWindow = new CriteriaSettingsWindow(this.selectedCriteria.CriteriaInputs, this.taskProvider);
                    settingsWindow.Owner = this;
                    // Only an OK result from the settings dialog marks the criteria as changed.
                    if (settingsWindow.ShowDialog() == true)
                    {
                        if (!this.initializing)
                        {
                            this.criteriaChanged = true;
                        }
                    }
                }
            }
        }

        private void TextBoxCriteriaName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The name is written onto the criterion on every edit, not only at save. Code writes
            // under updating are ignored.
            if (!this.updating && this.selectedCriteria != null)
            {
                this.selectedCriteria.Name = this.TextBoxCriteriaName.Text;

                if (!this.initializing)
                {
                    this.criteriaChanged = true;
                }

                if (this.userTyped)
                {
                    this.isNew = false;
                }
            }

            // userTyped is cleared after every change, so it only covers the text change that
            // follows a key press.
            this.userTyped = false;
        }

        private void TextBoxCriteriaDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the isNew bookkeeping happens here; the description itself is written in
            // SaveFromControls.
            if (this.userTyped)
            {
                this.isNew = false;
            }
            this.userTyped = false;
        }

        private string FormatDescriptionForTextBox(string desc)
        {
            string localTextString = desc.Replace("\r\n", Environment.NewLine);
            localTextString = localTextString.Replace("\n", Environment.NewLine);
            return localTextString;
        }

        private void HyperlinkNumerator_Click(object sender, RoutedEventArgs e)
        {
            // Filter names come from filterList, so without a selected project set that yields
            // filters the picker cannot open.
            if (this.selectedCriteria != null)
            {
				if (this.filterList.IsNullOrEmpty())
				{
					App.ShowErrorBox("No filters were loaded.  Please be sure you have a Project item selected so that Project filters may be loaded");
					return;
				}

                SelectFilterWindow window = new SelectFilterWindow(this.filterList, this);
                if (!string.IsNullOrEmpty(this.selectedCriteria.FilterName))
                {
                    window.SelectedFilter = this.selectedCriteria.FilterName;
                }

                if (window.ShowDialog() == true)
                {
                    // The picked name goes straight onto the criterion, and the hyperlink labels
                    // are rebuilt.
                    this.selectedCriteria.FilterName = window.SelectedFilter;
                    if (!this.initializing)
                    {
                        this.criteriaChanged = true;
                    }
                    MakeMeasuringLinks();
                }
            }
        }

        private void HyperlinkDenominator_Click(object sender, RoutedEventArgs e)
        {
            if (this.selectedCriteria != null)
            {
				if (this.filterList.IsNullOrEmpty())
				{
					App.ShowErrorBox("No filters were loaded.  Please be sure you have a Project item selected so that Project filters may be loaded");
					return;
				}

                SelectFilterWindow window = new SelectFilterWindow(this.filterList, this);
                if (!string.IsNullOrEmpty(this.selectedCriteria.AllFilterName))
                {
                    window.SelectedFilter = this.selectedCriteria.AllFilterName;
                }

                if (window.ShowDialog() == true)
                {
                    // The picked denominator goes onto the criterion as AllFilterName.
                    this.selectedCriteria.AllFilterName = window.SelectedFilter;
                    if (!this.initializing)
                    {
                        this.criteriaChanged = true;
                    }
                    MakeMeasuringLinks();
                }
            }
        }

        private void MakeMeasuringLinks()
        {
            if (this.selectedCriteria == null) return;

            // Empty names show the click prompt. The denominator label is only rebuilt while the
            // percentage box is checked.
            string numerator = this.selectedCriteria.FilterName;
            string denominator = this.selectedCriteria.AllFilterName;
            if (string.IsNullOrEmpty(numerator))
            {
                numerator = "<Click to Select Filter>";
            }
            if (string.IsNullOrEmpty(denominator))
            {
                denominator = "<Click to Select Filter>";
            }
            
            this.HyperlinkNumerator.Inlines.Clear();
            this.HyperlinkNumerator.Inlines.Add(new Run(numerator));
            if (this.CheckBoxPercentageOf.IsChecked == true)
            {
                this.HyperlinkDenominator.Inlines.Clear();
                this.HyperlinkDenominator.Inlines.Add(new Run(denominator));
            }
        }
		/// <summary>
		/// Enables the denominator link. The null check covers a call made before the named control
		/// is connected.
		/// </summary>
		private void CheckBoxPercentageOf_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.initializing)
            {
                this.criteriaChanged = true;
            }
            if (this.HyperlinkDenominator != null)
            {
                this.HyperlinkDenominator.IsEnabled = true;
            }
        }

		/// <summary>
		/// Disables the denominator link; AllFilterName itself is kept on the criterion.
		/// </summary>
		private void CheckBoxPercentageOf_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.initializing)
            {
                this.criteriaChanged = true;
            }
            if (this.HyperlinkDenominator != null)
            {
                this.HyperlinkDenominator.IsEnabled = false;
            }
        }

        private void UpdateColorBlocks()
        {
            // Repaints the colour swatches for the current grading type. Ideal and NoGrade leave
            // them as they are.
            switch (this.gradingValues.GradingType)
            {
                case GradingType.HigherIsBetter:
                    this.TwoColorLeft.Fill = (System.Windows.Media.Brush)this.FindResource("RedScoreCircleBrush");
                    this.TwoColorMiddle.Fill = (System.Windows.Media.Brush)this.FindResource("GreenScoreCircleBrush");
                    this.ThreeColorLeft.Fill = (System.Windows.Media.Brush)this.FindResource("RedScoreCircleBrush");
                    this.ThreeColorMiddle.Fill = (System.Windows.Media.Brush)this.FindResource("YellowScoreCircleBrush");
                    this.ThreeColorRight.Fill = (System.Windows.Media.Brush)this.FindResource("GreenScoreCircleBrush");

                    this.LeftRectangle.Fill = System.Windows.Media.Brushes.Red;
                    this.RightRectangle.Fill = System.Windows.Media.Brushes.Green;
                    this.ThreeColorLeftRectangle.Fill = System.Windows.Media.Brushes.Red;
                    this.ThreeColorMiddleRectangle.Fill = System.Windows.Media.Brushes.Yellow;
                    this.ThreeColorRightRectangle.Fill = System.Windows.Media.Brushes.Green;
                    break;
                case GradingType.LowerIsBetter:
                    this.TwoColorLeft.Fill = (System.Windows.Media.Brush)this.FindResource("GreenScoreCircleBrush");
                    this.TwoColorMiddle.Fill = (System.Windows.Media.Brush)this.FindResource("RedScoreCircleBrush");
                    this.ThreeColorLeft.Fill = (System.Windows.Media.Brush)this.FindResource("GreenScoreCircleBrush");
                    this.ThreeColorMiddle.Fill = (System.Windows.Media.Brush)this.FindResource("YellowScoreCircleBrush");
                    this.ThreeColorRight.Fill = (System.Windows.Media.Brush)this.FindResource("RedScoreCircleBrush");

                    this.LeftRectangle.Fill = System.Windows.Media.Brushes.Green;
                    this.RightRectangle.Fill = System.Windows.Media.Brushes.Red;
                    break;
                case GradingType.Compliant:
                    this.TwoColorLeft.Fill = (System.Windows.Media.Brush)this.FindResource("GreenScoreCircleBrush");
                    this.TwoColorMiddle.Fill = (System.Windows.Media.Brush)this.FindResource("RedScoreCircleBrush");
                    break;
                case GradingType.Ideal:
                case GradingType.NoGrade:
                    break;
            }
        }

        private void ColorsChanged(bool twoColors)
        {
            // show the right number of color indicators
            if (twoColors)
            {
                if (RadioButtonIdealValue.IsChecked == true)
                {
                    this.IdealThresholds.Visibility = System.Windows.Visibility.Visible;
                    this.TwoColorIdealGraphics.Visibility = System.Windows.Visibility.Visible;
                    this.ThreeColorIdealGraphics.Visibility = System.Windows.Visibility.Collapsed;
                    this.IdealControls.Visibility = System.Windows.Visibility.Visible;
                    this.NormalThreeColorThresholds.Visibility = System.Windows.Visibility.Collapsed;
                    this.NormalTwoColorThresholds.Visibility = System.Windows.Visibility.Collapsed;
                    this.TextBoxYellowRange.IsEnabled = false;
					this.TextBlockYellowRange.IsEnabled = false;
                    SetIdealHelpText(true);
                    UpdateColorBlocks();
                }
                else
                {
					this.IdealThresholds.Visibility = System.Windows.Visibility.Collapsed;
                    this.NormalThreeColorThresholds.Visibility = System.Windows.Visibility.Collapsed;
                    this.NormalTwoColorThresholds.Visibility = System.Windows.Visibility.Visible;
                    UpdateColorBlocks();
                }
            }
            else
            {
                if (RadioButtonIdealValue.IsChecked == true)
                {
                    this.IdealThresholds.Visibility = System.Windows.Visibility.Visible;
                    this.TwoColorIdealGraphics.Visibility = System.Windows.Visibility.Collapsed;
                    this.ThreeColorIdealGraphics.Visibility = System.Windows.Visibility.Visible;
                    this.IdealControls.Visibility = System.Windows.Visibility.Visible;
                    this.NormalThreeColorThresholds.Visibility = System.Windows.Visibility.Collapsed;
                    this.NormalTwoColorThresholds.Visibility = System.Windows.Visibility.Collapsed;
                    this.TextBoxYellowRange.IsEnabled = true;
					this.TextBlockYellowRange.IsEnabled = true;
                    SetIdealHelpText(false);
                    UpdateColorBlocks();
                }
                else
                {
					this.IdealThresholds.Visibility = System.Windows.Visibility.Collapsed;
                    this.NormalThreeColorThresholds.Visibility = System.Windows.Visibility.Visible;
                    this.NormalTwoColorThresholds.Visibility = System.Windows.Visibility.Collapsed;
                    UpdateColorBlocks();
                }
            }

            // Remembers the choice for higher- and lower-is-better, so switching between grading
            // types brings it back.
            if (RadioButtonHigherIsBetter.IsChecked == true)
            {
                rememberedColorSelection.Upsert(GradingType.HigherIsBetter, (RadioButtonTwoColors.IsChecked == true));
            }

            if (RadioButtonLowerIsBetter.IsChecked == true)
            {
                rememberedColorSelection.Upsert(GradingType.LowerIsBetter, (RadioButtonTwoColors.IsChecked == true));
            }
        }

        private void RadioButtonThreeColors_Click(object sender, RoutedEventArgs e)
        {
            if (!this.initializing)
            {
                this.criteriaChanged = true;
            }
            // The working colour count changes first, so later panel choices based on
            // ScoreColorCount see it.
            this.gradingValues.ScoreColorCount = 3;
            ColorsChanged(false);
        }

        private void RadioButtonTwoColors_Click(object sender, RoutedEventArgs e)
        {
            if (!this.initializing)
            {
                this.criteriaChanged = true;
            }
			this.gradingValues.ScoreColorCount = 2;
            ColorsChanged(true);
        }

		private void buttonAddPrerequisite_Click(object sender, RoutedEventArgs e)
		{
			// The new row uses the marker FilterId and is not added to the criterion.
			// SaveFromControls keeps it only after a criterion has been picked in the row.
			PrerequisiteCriteriaItem prerequisiteCriteria = new PrerequisiteCriteriaItem();
			prerequisiteCriteria.FilterId = "NullFilterId";
			prerequisiteCriteria.IsEqual = true;
			prerequisiteCriteria.ScoreCardColor = ScorecardColors.Red;
			this.DataGrid.Items.Add(new PrerequisiteGridItem(prerequisiteCriteria, ""));
		}

		private void buttonRemovePrerequisite_Click(object sender, RoutedEventArgs e)
		{
			// A row that was already saved is also removed from the criterion's list; the grid row
			// goes either way.
			if (this.DataGrid.SelectedItem != null)
			{
				PrerequisiteGridItem row = this.DataGrid.SelectedItem as PrerequisiteGridItem;
				if (this.selectedCriteria != null && row.PrerequisiteItem.FilterId != "NullFilterId")
				{
					this.selectedCriteria.PrerequisiteCriteria.Remove(row.PrerequisiteItem);
				}
				this.DataGrid.Items.Remove(this.DataGrid.SelectedItem);
			}
		}

		private void PrerequisiteFilterNameEdit_Loaded(object sender, RoutedEventArgs e)
		{
			ComboBox filterNameCombo = e.Source as ComboBox;
            // Offers every known criterion except the selected one. The current text is matched
            // back to an item by name, and Find takes the first of any duplicate names.
            List<Criteria> criteriaFilter = (from p in this.criteriaByFilterId select p.Value).ToList();
            criteriaFilter.Remove(this.selectedCriteria); // Cannot get itself as a prerequisite
			filterNameCombo.ItemsSource = criteriaFilter;
			filterNameCombo.DisplayMemberPath = "Name";
			if (filterNameCombo.Text != "")
			{
				filterNameCombo.SelectedItem = criteriaFilter.Find(p => p.Name == filterNameCombo.Text);
			}
		}

		private void PrerequisiteEqualEdit_Loaded(object sender, RoutedEventArgs e)
		{
			ComboBox equalCombo = e.Source as ComboBox;
			// Any text other than "not equal", including empty, shows "equals".
			if (equalCombo.Text != "" && equalCombo.Text == "not equal")
			{
				equalCombo.SelectedIndex = 1;
			}
			else
			{
				equalCombo.SelectedIndex = 0;
			}
		}

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
			// An invalid form cancels the close and shows the reason.
			if (this.selectedCriteria != null)
            {
				string error = "";
                if (!SaveFromControls(out error))
                {
                    e.Cancel = true;
					App.ShowErrorBox(error);
					return;
                }
            }

            // A false result from the prompt runs SaveCriteria, and failed validation cancels the
            // close. Any other result closes without saving.
            if (criteriaChanged)
            {
                ConfirmationPopup popup = new ConfirmationPopup();
                bool? result = popup.ShowConfirmation(this, Globals.ApplicationTitle, "You have made changes to criteria and have not saved them.  What would you like to do?", "Close WITHOUT Saving", "Save and Close");
                if (result == false && !SaveCriteria())
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Position, size and maximized state are saved only when the close goes ahead;
            // LoadWindowSettings reads them back.
            Properties.Settings.Default.Criteria_WinPosition = new System.Drawing.Point((int)this.Left, (int)this.Top);
            Properties.Settings.Default.Criteria_WinSize = new System.Drawing.Size((int)this.Width, (int)this.Height);
            Properties.Settings.Default.Criteria_WinMaximized = (this.WindowState == WindowState.Maximized) ? true : false;
            Properties.Settings.Default.Save();
        }

        #endregion

		private void buttonSave_Click(object sender, RoutedEventArgs e)
		{
			string errorMsg = "";
			// criteriaChanged clears only when both the control save and the library validation
			// pass. SaveCriteria shows its own errors. With nothing selected there are no controls
			// to save, so the library alone is saved.
			if ((this.selectedCriteria == null || SaveFromControls(out errorMsg)) && SaveCriteria())
			{
				this.criteriaChanged = false;
			}
			if (!string.IsNullOrEmpty(errorMsg))
			{
				App.ShowErrorBox(errorMsg);
			}
		}

		private bool SaveCriteria()
		{
			// Validates the category control's list with duplicates removed and shows every error
			// at once, separated by CRLF. Only a clean list is written through the category
			// control.
			List<string> topLevelErrors = SPAInternal.Objects.CriteriaFileManager.ValidateCriteria(this.criteriaCategoriesControl.CriteriaList.Distinct().ToList());
			if (!topLevelErrors.IsNullOrEmpty())
			{
				App.ShowErrorBox("Criteria validation errors: " + string.Join("\r\n", topLevelErrors.ToArray()));
				return false;
			}
			else
			{
				this.criteriaCategoriesControl.SaveCriteriaChanges();
				return true;
			}
		}

		private void buttonClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void buttonCopy_Click(object sender, RoutedEventArgs e)
		{	
			string errorMsg = "";
			// The copy is made from the saved values, so the form must validate first.
			if (!SaveFromControls(out errorMsg))
			{
				App.ShowErrorBox(errorMsg);
				return;
			}

			// The copy gets ", copy" appended to its name and a new FilterId, then becomes the
			// selection.
			Criteria newCriteria = new Criteria(this.selectedCriteria);
			newCriteria.Name = newCriteria.Name + ", copy";
			newCriteria.FilterId = Guid.NewGuid().ToString();

			this.criteriaChanged = true;
			this.criteriaCategoriesControl.AddNewCriteria(newCriteria);
			this.criteriaCategoriesControl.SetSelection(newCriteria);
		}

		private void ComboBoxCriteria_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.ComboBoxCriteria.SelectedItem == null) return;

			SPACriteriaWrapper wrapper = this.ComboBoxCriteria.SelectedItem as SPACriteriaWrapper;
			// The settings button follows the chosen plugin's HasInputs.
			this.ButtonSettings.IsEnabled = wrapper.HasInputs;

			// For a criterion New made, choosing a plugin fills its name, description and default
			// grading. The name is written onto the criterion directly, because updating
			// suppresses the name handler.
			if (this.isNew && wrapper != null)
			{
				this.updating = true; // update of criteria name and such shouldn't set criteriaChanged = true
				this.TextBoxCriteriaName.Text = wrapper.CriteriaName;
				this.TextBoxCriteriaDescription.Text = wrapper.Description;
				this.selectedCriteria.Name = this.TextBoxCriteriaName.Text;
				ScoringStructure defaults = wrapper.SPACriteria.GetDefaultScoring();

				SetGradingValues(defaults.Left, defaults.Middle, defaults.Right, defaults.GradeType, defaults.ColorCount, wrapper.SPACriteria.CriteriaScoreType());
				this.updating = false;
			}
		}

		private void HyperLinkIndicatorsHelp_Click(object sender, RoutedEventArgs e)
		{
			// The popup opens relative to its text block, and StaysOpen false closes it when the
			// user clicks elsewhere.
			this.popupIndicatorsHelp.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
			this.popupIndicatorsHelp.PlacementTarget = this.textBlockWhatAreThese;
			this.popupIndicatorsHelp.IsOpen = true;
			this.popupIndicatorsHelp.StaysOpen = false;
		}

		private void buttonWhatHelpClose_Click(object sender, RoutedEventArgs e)
		{
			this.popupIndicatorsHelp.IsOpen = false;
		}

		private void HyperlinkWhichScale_Click(object sender, RoutedEventArgs e)
		{
			// Opens the scoring help popup next to its text block in the same way.
			this.popupScoringHelp.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
			this.popupScoringHelp.PlacementTarget = this.textBlockWhichScale;
			this.popupScoringHelp.IsOpen = true;
			this.popupScoringHelp.StaysOpen = false;
		}

		private void buttonWhatScaleClose_Click(object sender, RoutedEventArgs e)
		{
			this.popupScoringHelp.IsOpen = false;
		}

		private void PrerequisiteFilterNameEdit_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems != null && e.AddedItems.Count > 0)
			{
				// The picked criterion's FilterId replaces the FilterId of the grid's selected
				// row, which also turns a placeholder row into a real one.
				Criteria addedFilter = e.AddedItems[0] as Criteria;
				PrerequisiteGridItem row = this.DataGrid.SelectedItem as PrerequisiteGridItem;

				if (addedFilter != null && row != null)
				{
					row.PrerequisiteItem.FilterId = addedFilter.FilterId;
					this.criteriaChanged = true;
				}
			}
		}

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // Only criteria whose CriteriaId has a loaded plugin can be reset to that plugin's
            // name, description and grading, with justification turned off.
            if (!string.IsNullOrEmpty(this.selectedCriteria.CriteriaId) && this.criteriaDict.ContainsKey(this.selectedCriteria.CriteriaId))
            {
                SPACriteriaWrapper wrapper = this.criteriaDict[this.selectedCriteria.CriteriaId];

                this.selectedCriteria.Description = wrapper.Description;
                this.selectedCriteria.Name = wrapper.CriteriaName;

                SetDefaultGrading(this.selectedCriteria, wrapper.SPACriteria);
                this.criteriaChanged = true;

                this.selectedCriteria.AllowsJustification = false;
                this.selectedCriteria.JustificationAffectsScoring = false;
                this.selectedCriteria.JustificationField = "Text1";
                // Refills the form from the reset criterion.
                this.UpdateControls();
            }
        }

        private void RadioButtonSPAFilters_Click(object sender, RoutedEventArgs e)
        {
            // Switches to the filter-item source and re-enables the scoring group.
            if (!this.initializing)
            {
                this.criteriaChanged = true;
            }
            UpdateScoringGroup();
        }

		/// <summary>
		/// Enables the denominator combo. The null check covers a call made before the named
		/// control is connected.
		/// </summary>
		private void CheckBoxSPAFilterPercentageOf_Checked(object sender, RoutedEventArgs e)
		{
			if (!this.initializing)
			{
				this.criteriaChanged = true;
			}
            if (this.ComboBoxSPAFilterDenominator != null)
            {
                this.ComboBoxSPAFilterDenominator.IsEnabled = true;
            }
		}

		private void CheckBoxSPAFilterPercentageOf_Unchecked(object sender, RoutedEventArgs e)
		{
			if (!this.initializing)
			{
				this.criteriaChanged = true;
			}
            if (this.ComboBoxSPAFilterDenominator != null)
            {
                this.ComboBoxSPAFilterDenominator.IsEnabled = false;
            }
		}

		private void ComboBoxSPAFilterNumerator_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            // Stores the chosen item's ID as text, or an empty string when the combo is cleared.
            // SaveFromControls checks these for percent scores.
            if (this.selectedCriteria != null)
            {
                if (this.ComboBoxSPAFilterNumerator.SelectedItem != null)
                {
                    this.selectedCriteria.CustomFilterID = ((FilterItem)this.ComboBoxSPAFilterNumerator.SelectedItem).ID.ToString();
                }
                else
                {
                    this.selectedCriteria.CustomFilterID = "";
                }
                if (!this.initializing)
                {
                    this.criteriaChanged = true;
                }
            }
		}

		private void ComboBoxSPAFilterDenominator_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            // Same as the numerator, for AllCustomFilterID.
            if (this.selectedCriteria != null)
            {
                if (this.ComboBoxSPAFilterDenominator.SelectedItem != null)
                {
                    this.selectedCriteria.AllCustomFilterID = ((FilterItem)this.ComboBoxSPAFilterDenominator.SelectedItem).ID.ToString();
                }
                else
                {
                    this.selectedCriteria.AllCustomFilterID = "";
                }
                if (!this.initializing)
                {
                    this.criteriaChanged = true;
                }
            }
		}

        private void TextBoxCriteriaName_KeyUp(object sender, KeyEventArgs e)
        {
            // Flags that the next text change in either box follows a key press.
            this.userTyped = true;
        }

        private void TextBoxCriteriaDescription_KeyUp(object sender, KeyEventArgs e)
        {
            this.userTyped = true;
        }

		private void hyperlinkNewCriteriaAdd_Click(object sender, RoutedEventArgs e)
		{
			// The window lists plugins that no library criterion uses; each one picked becomes a
			// new criterion built from its defaults.
			List<string> missingCriteria = GetMissingCriteriaIds();
			MissingAvailableCriteriaWindow window = new MissingAvailableCriteriaWindow(missingCriteria);
			if (window.ShowDialog() == true)
			{
				foreach (ISPACriteria criteria in window.SelectedCriteria)
				{
					this.criteriaCategoriesControl.AddNewCriteria(CreateCriteriaFromPlugin(criteria));
				}
				// Unsaved until a save, so closing asks about them.
				this.criteriaChanged = true;
				// InitializeCriteria reloads every lookup and the filter list, and rechecks what
				// is still missing.
				this.InitializeCriteria();
				// The reload reads only the saved library, so the unsaved criteria are put back.
				foreach (Criteria criteria in this.criteriaCategoriesControl.CriteriaList)
				{
					if (!this.criteriaByFilterId.ContainsKey(criteria.FilterId))
					{
						this.criteriaByFilterId.Add(criteria.FilterId, criteria);
					}
				}
			}
		}

		/// <summary>
		/// Gives the criterion the plugin's default grading and score type.
		/// </summary>
		private static void SetDefaultGrading(Criteria criteria, ISPACriteria spaCriteria)
		{
			// The default grading, thresholds and colour count come from the plugin; the score
			// type comes from CriteriaScoreType.
			ScoringStructure defaults = spaCriteria.GetDefaultScoring();
			criteria.Grading = defaults.GradeType;
			criteria.LeftValue = defaults.Left;
			criteria.MiddleValue = defaults.Middle;
			criteria.EndValue = defaults.Right;
			criteria.ScoreColorCount = defaults.ColorCount;
			criteria.ScoreType = spaCriteria.CriteriaScoreType();
		}

		internal static Criteria CreateCriteriaFromPlugin(ISPACriteria spaCriteria)
		{
            // Builds a library-sourced criterion with a new FilterId and the plugin's name,
            // description and default grading. ReadOnly and CountOnly are false.
            ScoringStructure defaults = spaCriteria.GetDefaultScoring();
			return new Criteria
			{
				FilterId = Guid.NewGuid().ToString(),
				CriteriaId = spaCriteria.id(),
				Description = spaCriteria.Description(),
				Name = spaCriteria.CriteriaName(),
                Grading = defaults.GradeType,
                LeftValue = defaults.Left,
                MiddleValue = defaults.Middle,
				ReadOnly = false,
				ScoreColorCount = defaults.ColorCount,
				ScoreType = spaCriteria.CriteriaScoreType(),
				ScoringSource = SPACommon.ScoringSource.SPACriteria,
				EndValue = defaults.Right,
				CountOnly = false
			};
		}

        private void LoadWindowSettings()
        {
            // The saved size is always applied. Position is restored only when both coordinates
            // are above zero, so a saved point of (0, 200) keeps the default placement.
            System.Drawing.Size size = Properties.Settings.Default.Criteria_WinSize;
            Width = size.Width;
            Height = size.Height;
            System.Drawing.Point pos = Properties.Settings.Default.Criteria_WinPosition;
            if (pos.X > 0 && pos.Y > 0)
            {
                this.Left = pos.X;
                this.Top = pos.Y;
            }
            WindowState = Properties.Settings.Default.Criteria_WinMaximized ? WindowState.Maximized : WindowState.Normal;
        }

        private void textBoxOverallScoreWeight_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed characters that fail IsTextAllowed are swallowed before they reach the weight
            // box.
            e.Handled = !IsTextAllowed(e.Text);
        }
	}
}
