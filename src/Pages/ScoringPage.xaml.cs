/*
 * Runs a scoring pass in a WPF page. A task-extraction worker first reads tasks from the chosen
 * project sets, and when it finishes cleanly a second worker scores those tasks against the
 * criteria and filters. When scoring completes, the page pivots the scores by filter, builds a
 * ReportOutput for each eligible report item, and hands it to each target renderer, or runs a
 * built-in report's own RunReport. It then lists the resulting outputs in a grid. The report
 * items, criteria, filters, extracted tasks and the error and warning lists live in fields shared
 * across these steps, so InitializeScoring resets them at the start of a run. Callers learn the
 * outcome only through the bubbling ScoringCompleted event, while DisplayScoringResults carries
 * any on-screen output control; DoUNCEFACTValidation renders outputs directly without extraction
 * or scoring.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;
using SPAInternal.Objects;
using SPA.Controls;

namespace SPA.Pages
{
    /// <summary>
    /// Interaction logic for ScoringPage.xaml
    /// </summary>
    public partial class ScoringPage : MasterPage
    {
        /// <summary>
        /// Bubbling routed event raised once a run ends, whichever way it ends: criteria validation
        /// failure, failed or cancelled extraction, scoring worker completion, or the end of
        /// DoUNCEFACTValidation. Its arguments carry a success flag and the built ReportOutput
        /// list; the list is null on the validation, extraction and worker-exception failures.
        /// </summary>
        public static readonly RoutedEvent ScoringCompletedEvent = EventManager.RegisterRoutedEvent("ScoringCompleted", RoutingStrategy.Bubble, typeof(ScoringCompletedEventHandler), typeof(ScoringPage));

        // Provides class-level handling for the ScoringComplete that allows you to create an event handler in XAML.
        public event ScoringCompletedEventHandler ScoringCompleted
        {
            // The CLR event only forwards to the routed-event store, so handlers attached in XAML
            // and in code share one list.
            add { AddHandler(ScoringCompletedEvent, value); }
            remove { RemoveHandler(ScoringCompletedEvent, value); }
        }

        // Handler for the ScoringCompleted event.
        public delegate void ScoringCompletedEventHandler(object sender, ScoringCompletedEventArgs e);


        /// <summary>
        /// Bubbling routed event that hands a renderer's display UserControl up the element tree;
        /// it is raised from ShowOutput, either when the user opens an output or when a run ends
        /// with exactly one error-free output.
        /// </summary>
        public static readonly RoutedEvent DisplayScoringResultsEvent = EventManager.RegisterRoutedEvent("DisplayScoringResults", RoutingStrategy.Bubble, typeof(DisplayScoringResultsEventHandler), typeof(ScoringPage));

        // Provides class-level handling for the DisplayScoringResults that allows you to create an event handler in XAML.
        public event DisplayScoringResultsEventHandler DisplayScoringResults
        {
            add { AddHandler(DisplayScoringResultsEvent, value); }
            remove { RemoveHandler(DisplayScoringResultsEvent, value); }
        }

        // Handler for the DisplayScoringResults event.
        public delegate void DisplayScoringResultsEventHandler(object sender, DisplayScoringResultsEventArgs e);

        // Evaluated once per scoring run and cached
        public Func<bool> IsJustificationEnabled { private get; set; }
        /// <summary>
        /// Holds the IsJustificationEnabled result taken when scoring starts, so the engine input
        /// and every ReportOutput built afterwards see the same value; false when no delegate is
        /// set.
        /// </summary>
        private bool isJustificationEnabledCached { get; set; }

        /// <summary>
        /// Minimum gap in milliseconds between extraction progress repaints posted by
        /// TaskExtractionUpdate.
        /// </summary>
        private const int uiUpdateFrequency = 300;
        /// <summary>
        /// Set when Cancel stops the scoring worker, so repeated clicks do not request cancellation
        /// again; InitializeScoring clears it.
        /// </summary>
        private bool cancelling;
        /// <summary>
        /// Guards Dispose so the base is disposed and handlers are removed only once, whether
        /// Dispose is called directly or from the Unloaded handler.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Set when extraction starts and used only for the elapsed-seconds log line when
        /// extraction ends.
        /// </summary>
        private DateTime extractionStartDate = DateTime.MinValue;
        /// <summary>
        /// Criteria keyed by FilterId; GenerateReportOutputItem looks report items up here by their
        /// CriteriaId.
        /// </summary>
        private Dictionary<string, Criteria> criteriaDictionary = new Dictionary<string, Criteria>();
        /// <summary>
        /// Scores pivoted by BuildScoringDictionary: filter id, then project key, then that
        /// project's score for the filter.
        /// </summary>
        private Dictionary<string, Dictionary<ExtractedTaskInformation, Score>> scoreDictionary = new Dictionary<string, Dictionary<ExtractedTaskInformation, Score>>();
	    private ScoringInputItems inputs;
        /// <summary>
        /// Set by criteria validation or by either worker's DoWork; the completion handlers read it
        /// to decide whether the run goes on.
        /// </summary>
        private bool hadError = false;
        /// <summary>
        /// Time of the last posted extraction progress update; each run sets it to one minute
        /// before today's midnight, so the first update is always posted.
        /// </summary>
        private DateTime lastUIUpdate;
        private List<ReportSetItem> reportItems;
        /// <summary>
        /// True from the start of a run until the extraction worker completes; it selects which
        /// worker the Cancel button stops.
        /// </summary>
        private bool taskExtraction;
        /// <summary>
        /// Criteria and filters are kept from PerformScore so the extraction completion handler can
        /// start scoring with them.
        /// </summary>
        private List<Criteria> criteriaList;
        private List<FilterItem> spaFilters;
        /// <summary>
        /// Messages shown by the error button, collected from validation, output creation and
        /// extraction failures; only InitializeScoring clears them.
        /// </summary>
        private List<string> errorList = new List<string>();
        /// <summary>
        /// Extraction warnings shown by the warning button; a non-empty list also adds a warning
        /// suffix to the final status text.
        /// </summary>
        private List<string> warningList = new List<string>();
        /// <summary>
        /// Most recent error text; each failure overwrites it, so earlier ones survive only if they
        /// were copied into errorList or onto an output row.
        /// </summary>
        private string lastError = "";
        /// <summary>
        /// Created by each scoring DoWork and left null by DoUNCEFACTValidation, which keeps
        /// ScoresByProject empty.
        /// </summary>
        private ScoringEngine scoringEngine;
        /// <summary>
        /// Grid source for all output rows of the current run; CreateOutputItems appends to it and
        /// Dispose walks it to detach renderer handlers.
        /// </summary>
        private List<OutputItem> outputItems = new List<OutputItem>();
        /// <summary>
        /// Progress counters updated by TaskExtractionUpdate and read by the label update it posts
        /// to the UI thread.
        /// </summary>
        private int taskExtractCount = 0;
        private int totalTaskCount = 0;
        /// <summary>
        /// Runs the scoring engine, with progress reporting and cancellation requests enabled.
        /// </summary>
        private BackgroundWorkerEx backgroundWorker;
        /// <summary>
        /// Reads tasks from the project sets; Cancel stops it through StopImmediately rather than a
        /// cancellation request.
        /// </summary>
        private BackgroundWorkerEx backgroundWorkerTaskExtraction;
        /// <summary>
        /// Project information filled by extraction; the extraction DoWork replaces the whole
        /// dictionary each run.
        /// </summary>
        private Dictionary<string, ProjectInformation> projectInfo = new Dictionary<string, ProjectInformation>();
        /// <summary>
        /// Backing field for ExtractedTasksByProject; the property creates it lazily and each
        /// extraction replaces it.
        /// </summary>
        private Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> extractedTasksByProject;


        /// <summary>
        /// Both workers are created and wired once here and reused for every later run.
        /// </summary>
        public ScoringPage()
        {
            InitializeComponent();
	        InitializeWorkerThreads();
        }

	    private void InitializeWorkerThreads()
	    {
            backgroundWorker = new BackgroundWorkerEx();
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
            backgroundWorker.ProgressChanged += backgroundWorker_ProgressChanged;

            // Progress reporting is off for the extraction worker; progress reaches the UI through
            // TaskExtractionUpdate and the dispatcher instead.
            backgroundWorkerTaskExtraction = new BackgroundWorkerEx();
            backgroundWorkerTaskExtraction.WorkerReportsProgress = false;
            backgroundWorkerTaskExtraction.WorkerSupportsCancellation = true;
            backgroundWorkerTaskExtraction.DoWork += backgroundWorkerTaskExtraction_DoWork;
            backgroundWorkerTaskExtraction.RunWorkerCompleted += backgroundWorkerTaskExtraction_RunWorkerCompleted;
            backgroundWorkerTaskExtraction.ProgressChanged += backgroundWorkerTaskExtraction_ProgressChanged;

            Globals.Log.WriteLogLine(LogType.Detail, "Initializing Worker threads");
	    }

        

        /// <summary>
        /// Renders every report that has its own renderer or a custom settings control against the
        /// bare file names of the project sets, without extracting or scoring tasks, and fills the
        /// grid the same way a scoring run does. It runs synchronously, raises ScoringCompleted
        /// with success true and the built outputs, and returns the negation of anyErrors as it
        /// stands after the loop or an exception.
        /// </summary>
        public bool DoUNCEFACTValidation(List<ProjectSetItem> projectSets, List<ReportSetItem> reportItems)
        {
            this.reportItems = reportItems;
            // Resets the error lists, flags and the error and warning panels left by any earlier
            // run.
            InitializeScoring();
            // Nothing is scored here, so no earlier run's criteria or scores are carried over.
            scoringEngine = null;
            criteriaDictionary.Clear();
            scoreDictionary.Clear();

            taskExtraction = true;
            lastUIUpdate = DateTime.Today.AddMinutes(-1);

            inputs = new ScoringInputItems();
            inputs.ReportItems = reportItems;
            inputs.ExtractedTasksByProject = ExtractedTasksByProject;
            inputs.ProjectInfo = projectInfo;
            this.reportItems = reportItems;

            stackPanelWarning.Visibility = Visibility.Hidden;
            stackPanelError.Visibility = Visibility.Hidden;

            outputItems.Clear();

            List<ReportOutput> outputList = new List<ReportOutput>();
            bool anyErrors = false;
            bool outputError = false;

            try
            {
                // The progress fields show placeholders because no extraction or scoring takes
                // place here.
                TextBlockScoringProgress.Text = "Not Scored";
                TextBlockCriteriaDefinition.Text = "N/A";
                textBlockExtractedTasks.Text = "N/A";

                //project folder unc validation report
                buttonCancel.IsEnabled = false;


                foreach (ReportSetItem reportSetItem in reportItems)
                {
                    foreach (ReportItem reportItem in reportSetItem.ReportItems)
                    {
                        // The report plugin instance is stored on the report item because
                        // ShowOutput later reads it back through the output row.
                        var reportInterface = ReportPluginManager.Instance.GetReportInstance(reportItem.ReportId);
                        reportItem.ReportInterface = reportInterface;

                        // Reports with a built-in renderer and no custom settings control produce
                        // nothing in this method.
                        if (!reportInterface.BuiltInRenderer || reportInterface.HasCustomReportSettingsControl)
                        {
                            ReportOutput report = new ReportOutput();
                            report.ReportName = reportSetItem.Name;
                            report.ReportTypeId = reportItem.ReportId;
                            report.ReportItemId = reportItem.ReportItemId;
                            report.RunDate = DateTime.Now;

                            if (report.ProjectKeys == null)
                            {
                                report.ProjectKeys = new List<ExtractedTaskInformation>();
                            }

                            // One project key per project file across every set, carrying only the
                            // file name and no tasks or project information; two sets of three
                            // files each give six keys.
                            foreach (var projectSet in projectSets)
                            {
                                foreach (var projectFile in projectSet.ProjectFiles)
                                {
                                    report.ProjectKeys.Add(new ExtractedTaskInformation()
                                    {
                                        ProjectItemData = new ProjectItemData() { Name = projectFile.FileName }
                                    });
                                }
                            }
                            // Reports with a custom settings control get no per-criterion output
                            // items. For the others, GenerateReportOutputItem finds both
                            // dictionaries cleared above, so each item it returns carries only
                            // FullScoresByProject, built from an empty table.
                            if (!reportInterface.HasCustomReportSettingsControl)
                            {
                                foreach (var reportOutputItem in reportItem.ReportItems)
                                {
                                    ReportOutputItem individualItem = null;
                                    individualItem = GenerateReportOutputItem(reportOutputItem);
                                    if (individualItem != null)
                                    {
                                        report.OutputItems.Add(individualItem);
                                    }
                                }
                            }
                            outputList.Add(report);

                            foreach (var renderer in reportItem.TargetOutputs)
                            {
                                new PluginManager.PluginLoader();
                                // Looks the target's renderer up by id among the loaded
                                // output-renderer plugins; an id that is not loaded throws
                                // KeyNotFoundException, which the catch below reports, ending all
                                // remaining reports.
                                Dictionary<string, IOutputRenderer> plugins = SPAPluginLoader.Instance.GetPluginList<IOutputRenderer>(typeof(IOutputRenderer)).ToDictionary(p => p.Id, p => p);
                                IOutputRenderer outputRenderer = plugins[renderer.RendererId];

                                // A renderer that needs settings and has none stored gets its
                                // defaults, which are written back onto the target so a later run
                                // finds them set; without defaults the target is recorded as an
                                // error.
                                if (outputRenderer.HasCustomSettings)
                                {
                                    if (renderer.RendererSettings == null || renderer.RendererSettings.Count == 0)
                                    {
                                        if (outputRenderer.HasDefaultSettings)
                                        {
                                            Globals.Log.WriteLogLine(LogType.Detail, "Obtaining default target settings");
                                            renderer.RendererSettings = outputRenderer.GetDefaultSettings(report.ReportTypeId).ToSerializableDictionary();
                                            if (renderer.RendererSettings == null)
                                            {
                                                lastError = "Could not obtain default settings for " + renderer.TargetName;
                                                Globals.Log.WriteLogLine(LogType.Error, lastError);
                                                anyErrors = true;
                                                outputError = true;
                                            }
                                        }
                                        else
                                        {
                                            lastError = "Settings for output " + renderer.TargetName + " have not been defined";
                                            errorList.Add(lastError);
                                            Globals.Log.WriteLogLine(LogType.Error, lastError);
                                            anyErrors = true;
                                            outputError = true;
                                        }
                                    }
                                }
                                // Initialize runs only when settings exist; RenderOutput is called
                                // either way.
                                if (renderer.RendererSettings != null)
                                {
                                    outputRenderer.Initialize(renderer.RendererSettings);
                                }

                                FinalReportOutputInformation finalOutputInfo = new FinalReportOutputInformation();
                                // A failed render does not skip the target: output rows are still
                                // created below, and the failure is attached to the first one.
                                if (!outputRenderer.RenderOutput(report, finalOutputInfo))
                                {
                                    lastError = outputRenderer.LastError;
                                    outputError = true;
                                    anyErrors = true;
                                    Globals.Log.WriteLogLine(LogType.Error, lastError);
                                }

                                // Lets the rendered output ask the page to filter or highlight
                                // tasks in the source project through output_OutputRequest;
                                // Dispose detaches it again.
                                outputRenderer.OutputRequest += output_OutputRequest;

                                Globals.Log.WriteLogLine(LogType.Detail, "Calling RenderOutputControl");

                                // CreateOutputItems adds the rows to the shared grid list and also
                                // returns them, so this target's first row can carry the error.
                                List<OutputItem> items = CreateOutputItems(outputRenderer, null, reportSetItem, reportItem);

                                // The error is moved onto the first row, or into errorList when
                                // the renderer defined no outputs. anyErrors is then cleared so
                                // the next target starts without it, while outputError stays set
                                // and stops the single output from opening automatically.
                                if (anyErrors)
                                {
                                    Globals.Log.WriteLogLine(LogType.Detail, "RenderOutputControl hadError: " + lastError);

                                    if (items.Count == 0)
                                    {
                                        outputError = true;
                                        anyErrors = true;
                                        errorList.Add(String.Format("Unable to define output item for report {0}: {1}", reportItem.ReportName, outputRenderer.LastError));
                                    }
                                    else
                                    {
                                        items[0].ErrorText = lastError;
                                        items[0].ErrorWarning = "Error";
                                    }

                                    anyErrors = false;
                                    outputError = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception abandons the remaining reports, but the grid is still filled and
                // the completion event is still raised below.
                Globals.DisplayAndLogException(ex);
            }

            TextBlockScoringProgress.Text = "Not Scored";
            ProgressBarScoringProgress.Visibility = Visibility.Collapsed;
            DataGrid.ItemsSource = outputItems;

            // With exactly one output and no error, that output opens straight away, just as after
            // a scoring run.
            if ((DataGrid.Items.Count == 1) && (!outputError))
            {
                OutputItem outputItem = DataGrid.Items[0] as OutputItem;
                ShowOutput(outputItem);
            }
            ScoringCompletedEventArgs args = new ScoringCompletedEventArgs(ScoringCompletedEvent, true, outputList);
            RaiseEvent(args);

            return !anyErrors;
        }

        /// <summary>
        /// Starts a full run: warns about the project version when needed, validates the criteria,
        /// then starts the extraction worker and returns. The return value reflects only
        /// validation, because extraction and scoring finish later; callers get the outcome from
        /// ScoringCompleted. The lists passed in are kept in fields and reused when extraction
        /// completes.
        /// </summary>
        public bool PerformScore(List<ProjectSetItem> projectSets, List<ReportSetItem> reportItems, List<Criteria> criteriaList, List<FilterItem> spaFilters)
        {
            // The version check applies only when some project set uses this particular task
            // provider id, compared after ToUpper so that case does not matter.
            if (projectSets.Where(p => p.TaskProviderId.ToUpper() == "E42E8CE9-86BB-4E9A-9241-A5DA8D04CCD7").Count() > 0)
            {
                if (!ProjectUtils.IsRequiredProjectVersion())
                {
                    // The warning dialog is modal; its DoNotShowAgain choice turns the setting off
                    // and is saved at once, so later runs skip the warning.
                    if (SPA.Properties.Settings.Default.WarnOnRequiredVersion)
                    {
                        App.AppWindow.Activate();
                        SPA.Windows.ProjectVersionWarningWindow pww = new SPA.Windows.ProjectVersionWarningWindow();
                        pww.ShowDialog();

                        SPA.Properties.Settings.Default.WarnOnRequiredVersion = !pww.DoNotShowAgain;
                        SPA.Properties.Settings.Default.Save();
                    }
                }
            }

            this.criteriaList = criteriaList;
            this.reportItems = reportItems;
            this.spaFilters = spaFilters;
            // Runs before validation so a previous run's errors and flags do not carry into this
            // one.
            InitializeScoring();

            // taskExtraction makes the Cancel button target the extraction worker until that
            // worker completes.
            taskExtraction = true;
            lastUIUpdate = DateTime.Today.AddMinutes(-1);

            bool shouldRunReports = false;

            // Every validation message is kept; a non-empty list ends the run here with a failed
            // ScoringCompleted and no outputs, before any worker starts.
            List<string> validationErrors = CriteriaFileManager.ValidateCriteria(criteriaList);
            if (validationErrors.Count > 0)
            {
                hadError = true;
                errorList.AddRange(validationErrors);
                backgroundWorker.CancelAsync();
                ShowErrorsWarnings();
                TextBlockScoringProgress.Text = "Criteria validation error";
                Globals.Log.WriteLogLine(LogType.Error, "Criteria validation errors: " + string.Join("\r\n", errorList.ToArray()));

                ProgressBarScoringProgress.Visibility = Visibility.Collapsed;
                buttonCancel.IsEnabled = false;
                RaiseEvent(new ScoringCompletedEventArgs(ScoringCompletedEvent, false, null));
                return false;
            }
            else
            {
                if (!shouldRunReports)
                {
                    if (projectInfo != null)
                    {
                        // Results of the previous extraction are cleared before the worker starts;
                        // the worker then replaces both dictionaries with new ones.
                        projectInfo.Clear();
                    }
                    ExtractedTasksByProject.Clear();

                    // The project sets travel to the worker as its argument; scoring continues in
                    // the extraction completion handler.
                    backgroundWorkerTaskExtraction.RunWorkerAsync(projectSets);
                }
                else
                {
                    PerformScore(reportItems, criteriaList, spaFilters);
                }
            }

            return !hadError;
        }

        /// <summary>
        /// Starts the scoring worker with the extracted tasks; the extraction completion handler
        /// calls it once tasks are in place. The criteria list must be non-null with unique
        /// FilterId values, since ToDictionary throws on a duplicate key. It returns immediately,
        /// and the result arrives through the scoring worker's completion handler.
        /// </summary>
        public bool PerformScore(List<ReportSetItem> reportItems, List<Criteria> criteriaList, List<FilterItem> spaFilters)
        {
            inputs = new ScoringInputItems();
            inputs.ReportItems = reportItems;
            inputs.CriteriaList = criteriaList;
            inputs.ExtractedTasksByProject = ExtractedTasksByProject;
            inputs.ProjectInfo = projectInfo;
            inputs.SPAFilters = spaFilters;
            // The delegate is called once here; every later step reads only the cached value.
            isJustificationEnabledCached = IsJustificationEnabled != null ? IsJustificationEnabled() : false;
            inputs.JustificationEnabled = isJustificationEnabledCached;            
            
            this.reportItems = reportItems;
            this.criteriaList = criteriaList;

            stackPanelWarning.Visibility = Visibility.Hidden;
            stackPanelError.Visibility = Visibility.Hidden;

            // Report items find their criterion by CriteriaId, so a CriteriaId must equal some
            // criterion's FilterId to be scored.
            criteriaDictionary = criteriaList.ToDictionary(p => p.FilterId, p => p);

            backgroundWorker.RunWorkerAsync(inputs);

            return !hadError;
        }

        /// <summary>
        /// Same as the three-argument overload, with no SPA filters.
        /// </summary>
        public bool PerformScore(List<ReportSetItem> reportItems, List<Criteria> criteriaList)
        {
            return PerformScore(reportItems, criteriaList, null);
        }

        /// <summary>
        /// Clears per-run error state and enables Cancel; PerformScore(projectSets…) and
        /// DoUNCEFACTValidation call it at their start, and DoUNCEFACTValidation disables Cancel
        /// again afterwards.
        /// </summary>
        private void InitializeScoring()
        {
            lastError = "";
            hadError = false;
            cancelling = false;
            errorList.Clear();
            warningList.Clear();

            stackPanelWarning.Visibility = Visibility.Hidden;
            stackPanelError.Visibility = Visibility.Hidden;

            Globals.Log.WriteLogLine(LogType.Detail, "Initializing Scoring");
            TextBlockScoringProgress.Text = "Loading Tasks...";
	        this.buttonCancel.IsEnabled = true;
        }

        public override string PageTitle
        {
            get { return "Scoring Analysis"; }
            // The title is fixed and assignments are ignored.
            set { }
        }
        
        /// <summary>
        /// Cancel acts on whichever worker is current. During extraction the worker is stopped with
        /// StopImmediately; during scoring a cancellation request is sent and the cancelling flag
        /// blocks repeat requests. The button is disabled in both cases.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            if(taskExtraction)
            {
                if (backgroundWorkerTaskExtraction.IsBusy && !cancelling)
                {
                    Globals.Log.WriteLogLine(LogType.Detail, "Cancel clicked during task extraction, aborting task extraction thread");
                    buttonCancel.IsEnabled = false;
                    backgroundWorkerTaskExtraction.StopImmediately();
                }
            }
            else
            {
                if (backgroundWorker.IsBusy && !cancelling)
                {
                    Globals.Log.WriteLogLine(LogType.Detail, "Cancel clicked during scoring, aborting scoring thread");
                    buttonCancel.IsEnabled = false;
                    cancelling = true;
                    backgroundWorker.CancelAsync();
                }
            }
        }

        /// <summary>
        /// Runs the scoring engine on the worker with the inputs PerformScore built. A false result
        /// only records the error here; the completion handler reads the engine's own HadError and
        /// LastError to decide what to show.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ScoringInputItems inputs = (ScoringInputItems)e.Argument;

            Globals.Log.WriteLogLine(LogType.Detail, "In scoring thread's worker function DoWork");

            // The engine receives the worker and is stored in the field, so the completion handler
            // and ScoresByProject read this run's engine.
            scoringEngine = new ScoringEngine(backgroundWorker);
            scoringEngine.IsJustificationEnabled = inputs.JustificationEnabled;

            if (!scoringEngine.PerformScore(inputs))
            {
                hadError = true;
                lastError = scoringEngine.LastError;
            }
        }

        /// <summary>
        /// Progress updates are ignored once cancellation is pending, so the bar stops moving after
        /// Cancel. UserState must be a ScoringProgress, or the cast throws; its TaskName is shown
        /// in the criteria definition line.
        /// </summary>
        void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (!backgroundWorker.CancellationPending)
            {
                ScoringProgress progress = (ScoringProgress)e.UserState;
                TextBlockScoringProgress.Text = "Scoring";
                TextBlockCriteriaDefinition.Text = progress.TaskName;
                ProgressBarScoringProgress.Value = e.ProgressPercentage;

                Globals.Log.WriteLogLine(LogType.Detail, "Scoring thread - progress changed" + progress.TaskName);
            }
            else
            {
                Globals.Log.WriteLogLine(LogType.Detail, "Scoring thread - cancellation pending");
            }
        }

        /// <summary>
        /// Finishes a scoring run. A worker exception or an engine error ends the run with a failed
        /// ScoringCompleted. Otherwise the scores are pivoted, eligible reports are rendered by
        /// each target renderer, built-in reports run their own RunReport, and the grid is filled.
        /// A cancelled run skips the output work but still binds the emptied grid and raises the
        /// event with success false.
        /// </summary>
        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Rows from any previous run are dropped before new ones are added.
            outputItems.Clear();

            List<ReportOutput> outputList = new List<ReportOutput>();
            bool anyErrors = false;
            bool outputError = false;
            // Set only when scoring succeeded with an empty task list; it replaces the final
            // status text.
            bool noTasks = false;

            Globals.Log.WriteLogLine(LogType.Detail, "Scoring thread exited");

            if (e.Error != null)	// is there an error?
            {
                // The worker's exception goes into errorList in full, so the error button can show
                // it.
                TextBlockScoringProgress.Text = "Error: " + e.Error.Message;
                Globals.Log.WriteLogLine(LogType.Error, "Scoring error: " + e.Error.ToFormattedExceptionString());
                ProgressBarScoringProgress.Visibility = Visibility.Collapsed;

                errorList.Add(e.Error.ToFormattedExceptionString());
                ShowErrorsWarnings();
                RaiseEvent(new ScoringCompletedEventArgs(ScoringCompletedEvent, false, null));
            }
            else
            {
                if (!e.Cancelled)
                {
                    Globals.Log.WriteLogLine(LogType.Detail, "Scoring thread NOT cancelled");

                    // An engine-reported error ends the run without outputs: ScoringCompleted
                    // reports failure with the still-empty output list, and the error panels are
                    // not updated.
                    if (scoringEngine.HadError)
                    {
                        TextBlockScoringProgress.Text = "Error: " + scoringEngine.LastError;
                        Globals.Log.WriteLogLine(LogType.Error, "Scoring error: " + scoringEngine.LastError);
                        ProgressBarScoringProgress.Visibility = Visibility.Collapsed;
                        RaiseEvent(new ScoringCompletedEventArgs(ScoringCompletedEvent, false, outputList));
                        return;
                    }
                    else
                    {
                        Globals.Log.WriteLogLine(LogType.Detail, "Scoring completed, generating outputs");

                        try
                        {
                            // Must run before any GenerateReportOutputItem call, since those read
                            // the pivoted scores.
                            BuildScoringDictionary();
                            TextBlockScoringProgress.Text = "Generating outputs, please wait...";
                            // Output generation runs inside this handler, so Cancel is disabled
                            // from here on.
                            buttonCancel.IsEnabled = false;
                            Globals.Log.WriteLogLine(LogType.Info, "Generating outputs");
                            Globals.Log.WriteLogLine(LogType.Info, "Scoring engine had error: " + scoringEngine.HadError);
                            Globals.Log.WriteLogLine(LogType.Detail, "Task count: " + scoringEngine.Tasks.Count);
                            // With no tasks nothing is rendered, and the status text is replaced
                            // further down.
                            if (scoringEngine.Tasks.Count > 0)
                            {
                                foreach (ReportSetItem reportSetItem in reportItems)
                                {
                                    Globals.Log.WriteLogLine(LogType.Detail, "Reading report set: " + reportSetItem.Name);
                                    foreach (ReportItem reportItem in reportSetItem.ReportItems)
                                    {
                                        Globals.Log.WriteLogLine(LogType.Detail, "Generating report item: " + reportItem.ReportName);
                                        var reportInterface = ReportPluginManager.Instance.GetReportInstance(reportItem.ReportId);
                                        reportItem.ReportInterface = reportInterface;

                                        // Reports with their own renderer, or with a custom
                                        // settings control, get a ReportOutput passed to each
                                        // target renderer; other reports run through their own
                                        // RunReport in the else branch.
                                        if (!reportInterface.BuiltInRenderer || reportInterface.HasCustomReportSettingsControl)
                                        {
                                            ReportOutput report = new ReportOutput();
                                            report.ReportName = reportSetItem.Name;
                                            report.ReportTypeId = reportItem.ReportId;
                                            report.RunDate = DateTime.Now;
                                            report.ReportItemId = reportItem.ReportItemId;                                            

                                            // The task list is non-empty here, so the first and
                                            // last tasks exist. The status date comes from the
                                            // first task, and SummaryTasks and NonSummaryTasks
                                            // split TotalTasks: 10 tasks with 3 summary tasks give
                                            // 3 and 7.
                                            report.StatusDate = scoringEngine.Tasks[0].StatusDate;
                                            report.TotalTasks = scoringEngine.Tasks.Count();
                                            report.FirstTaskName = scoringEngine.Tasks.First().Name;
                                            report.LastTaskName = scoringEngine.Tasks.Last().Name;
                                            report.SummaryTasks = scoringEngine.Tasks.Count(p => p.Summary);
                                            report.NonSummaryTasks = scoringEngine.Tasks.Count(p => !p.Summary);
                                            report.JustificationEnabled = isJustificationEnabledCached;

                                            // ProjectKeys lists every project that has scores, and
                                            // Tasks holds each engine task passed through
                                            // BelrovelTask.FromIBelrovelTask.
                                            report.ProjectKeys = scoringEngine.Scores.Keys.ToList();
                                            report.Tasks = new List<BelrovelTaskBase>();
                                            scoringEngine.Tasks.ForEach(p => report.Tasks.Add(BelrovelTask.FromIBelrovelTask(p)));

                                            List<BelrovelTask> belrovelTasks = new List<BelrovelTask>();
                                            foreach (var task in scoringEngine.Tasks)
                                            {
                                                BelrovelTask newtask = new BelrovelTask();
                                                newtask.Convert(task, "", null);
                                                belrovelTasks.Add(newtask);
                                            }

                                            // Items whose criterion has no scores come back null
                                            // and are dropped; GenerateReportOutputItem has
                                            // already put the message in errorList.
                                            foreach (var reportOutputItem in reportItem.ReportItems)
                                            {
                                                ReportOutputItem individualItem = null;
                                                individualItem = GenerateReportOutputItem(reportOutputItem);
                                                if (individualItem != null)
                                                {
                                                    report.OutputItems.Add(individualItem);
                                                }
                                            }
                                            outputList.Add(report);

                                            foreach (var rendererItem in reportItem.TargetOutputs)
                                            {
                                                // A new instance of the plugin's type is created for
                                                // each target, so each output row keeps its own
                                                // renderer with its own settings. An unknown
                                                // renderer id throws KeyNotFoundException, which the
                                                // outer catch reports, abandoning the remaining
                                                // reports.
                                                Dictionary<string, IOutputRenderer> plugins = SPAPluginLoader.Instance.GetPluginList<IOutputRenderer>(typeof(IOutputRenderer)).ToDictionary(p => p.Id, p => p);
                                                IOutputRenderer outputRenderer = (IOutputRenderer)SPAPluginLoader.Instance.CreateInstance(plugins[rendererItem.RendererId].GetType());
                                                if (outputRenderer.HasCustomSettings)
                                                {
                                                    // Missing settings are filled from the renderer's
                                                    // defaults for this report type and stored back on
                                                    // the target, so a later run finds them set.
                                                    if (rendererItem.RendererSettings == null || rendererItem.RendererSettings.Count == 0)
                                                    {
                                                        if (outputRenderer.HasDefaultSettings)
                                                        {
                                                            Globals.Log.WriteLogLine(LogType.Detail, "Obtaining default target settings");
                                                            rendererItem.RendererSettings = outputRenderer.GetDefaultSettings(report.ReportTypeId).ToSerializableDictionary();
                                                            // If the report is designed with default settings then they must be available or reject the load of the report
                                                            if (rendererItem.RendererSettings == null)
                                                            {
                                                                lastError = "Could not obtain default settings for " + rendererItem.TargetName;
                                                                Globals.Log.WriteLogLine(LogType.Error, lastError);
                                                                anyErrors = true;
                                                                outputError = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            lastError = "Settings for output " + rendererItem.TargetName + " have not been defined";
                                                            errorList.Add(lastError);
                                                            Globals.Log.WriteLogLine(LogType.Error, lastError);
                                                            anyErrors = true;
                                                            outputError = true;
                                                        }                                                   
                                                    }
                                                }
                                                // Initialize runs only when settings exist;
                                                // RenderOutput is called either way.
                                                if (rendererItem.RendererSettings != null)
                                                {
                                                    Globals.Log.WriteLogLine(LogType.Detail, "Calling renderer.Initialize()");
                                                    outputRenderer.Initialize(rendererItem.RendererSettings);
                                                }

                                                FinalReportOutputInformation finalOutputInfo = new FinalReportOutputInformation();
                                                Globals.Log.WriteLogLine(LogType.Detail, "Calling renderer.RenderOutput()");
                                                // A failed render is recorded, but the target still
                                                // gets its output rows so the failure can be shown
                                                // on the first one.
                                                if (!outputRenderer.RenderOutput(report, finalOutputInfo))
                                                {
                                                    lastError = outputRenderer.LastError;
                                                    outputError = true;
                                                    anyErrors = true;
                                                    Globals.Log.WriteLogLine(LogType.Error, lastError);
                                                }

                                                // The rendered output can now ask the page to filter
                                                // tasks in the source project; Dispose detaches the
                                                // handler.
                                                outputRenderer.OutputRequest += output_OutputRequest;

                                                Globals.Log.WriteLogLine(LogType.Detail, "Calling RenderOutputControl");

                                                List<OutputItem> items = CreateOutputItems(outputRenderer, null, reportSetItem, reportItem);

                                                // The error is moved onto the first row, or into
                                                // errorList when the renderer defined no outputs.
                                                // anyErrors is cleared so later targets start clean,
                                                // while outputError keeps the status at ", With
                                                // Errors" and stops a single output from opening
                                                // automatically.
                                                if (anyErrors)
                                                {
                                                    Globals.Log.WriteLogLine(LogType.Detail, "RenderOutputControl hadError: " + lastError);

                                                    if (items.Count == 0)
                                                    {
                                                        outputError = true;
                                                        anyErrors = true;
                                                        errorList.Add(String.Format("Unable to define output item for report {0}: {1}", reportItem.ReportName, outputRenderer.LastError));
                                                    }
                                                    else
                                                    {
                                                        items[0].ErrorText = lastError;
                                                        items[0].ErrorWarning = "Error";
                                                    }

                                                    anyErrors = false;
                                                    outputError = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Built-in reports receive the extracted tasks and,
                                            // for each project, its scores as a plain list with
                                            // the filter ids dropped.
                                            Dictionary<ExtractedTaskInformation, List<Score>> scoresByProject = scoringEngine.Scores.ToDictionary(p => p.Key, p => p.Value.Values.ToList());
                                            Globals.Log.WriteLogLine(LogType.Detail, "Calling RunReport on designer report item: " + reportInterface.ReportName);
                                            if (!reportInterface.RunReport(ExtractedTasksByProject, scoresByProject, null))
                                            {
                                                anyErrors = true;
                                                outputError = true;
                                                Globals.Log.WriteLogLine(LogType.Error, reportInterface.LastError);
                                                lastError = reportInterface.LastError;
                                            }

                                            // No renderer is attached here, so the rows take their
                                            // definitions and images from the report's
                                            // FinalOutputs as left by RunReport.
                                            List<OutputItem> items = CreateOutputItems(null, reportInterface.FinalOutputs, reportSetItem, reportItem);
                                            if (items.Count == 0)
                                            {
                                                string errorMessage = String.Format("Unable to define output item for report {0}: {1}", reportItem.ReportName, reportInterface.LastError);
                                                outputError = true;
                                                // The error goes to errorList, so the next report item starts clean.
                                                anyErrors = false;
                                                errorList.Add(errorMessage);
                                            }
                                            else if (anyErrors) //hadError from RunReport
                                            {
                                                // RunReport's failure is shown on the first row of
                                                // this report item.
                                                items[0].ErrorWarning = "Error";
                                                items[0].ErrorText = lastError;

                                                outputError = true;
                                                anyErrors = false;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Globals.Log.WriteLogLine(LogType.Info, "No tasks");
                                noTasks = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception abandons the remaining output generation; the status,
                            // grid and event below still run.
                            Globals.DisplayAndLogException(ex);
                        }

                        // The status text is built from the flags. For example, outputError with
                        // one warning gives "Scoring Completed, With Errors and Warnings", and
                        // warnings alone give "Scoring Completed, With Warnings".
                        TextBlockScoringProgress.Text = "Scoring Completed";
                        Globals.Log.WriteLogLine(LogType.Info, "Scoring Completed");
                        if (outputError)
                        {
                            TextBlockScoringProgress.Text += ", With Errors";
                        }
                        if (warningList.Count > 0)
                        {
                            TextBlockScoringProgress.Text += outputError ? " and Warnings" : ", With Warnings";
                        }
                        Globals.Log.WriteLogLine(LogType.Detail, TextBlockScoringProgress.Text);
                    }
                }
                else
                {
                    Globals.Log.WriteLogLine(LogType.Detail, "Scoring Cancelled");
                    TextBlockScoringProgress.Text = "Scoring Cancelled";
                }

                // Replaces whatever completion text was set above.
                if (noTasks)
                {
                    TextBlockScoringProgress.Text = "No Tasks Found, No Outputs Generated";
                }

                ProgressBarScoringProgress.Visibility = Visibility.Collapsed;

                ShowErrorsWarnings();
                DataGrid.ItemsSource = outputItems;

                // A single error-free output opens at once instead of waiting for a click.
                if ((DataGrid.Items.Count == 1) && (!outputError))
                {
                    OutputItem outputItem = DataGrid.Items[0] as OutputItem;
                    ShowOutput(outputItem);
                }
                // Success means only that the run was not cancelled, even when outputs had errors;
                // the error details are on the rows and in errorList.
                ScoringCompletedEventArgs args = new ScoringCompletedEventArgs(ScoringCompletedEvent, !e.Cancelled, outputList);
                Globals.Log.WriteLogLine(LogType.Detail, "Raising the scoring completed event");
                RaiseEvent(args);
            }
        }

        /// <summary>
        /// Only reveals the panels; InitializeScoring and the run entry points hide them, so they
        /// stay visible until the next run starts.
        /// </summary>
        private void ShowErrorsWarnings()
        {
            if (errorList.Count > 0)
            {
                stackPanelError.Visibility = Visibility.Visible;
            }

            if (warningList.Count > 0)
            {
                stackPanelWarning.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Creates one grid row per output definition and appends it to the shared outputItems
        /// list; the rows are also returned so the caller can mark the first one with an error.
        /// Rows of singleton report sets are named after the set with an empty set column, and
        /// other rows use the report item name plus the set name.
        /// </summary>
        private List<OutputItem> CreateOutputItems(IOutputRenderer renderer, List<OutputDefinition> outputDefinitions, ReportSetItem reportSet, ReportItem reportItem)
        {
            List<OutputItem> createdItems = new List<OutputItem>();

            List<OutputDefinition> definitions = null;

            if (renderer != null)
            {
                definitions = renderer.FinalOutputs;
            }
            else
            {
                definitions = outputDefinitions;
            }

            // definitions come from the renderer's FinalOutputs when a renderer is given,
            // otherwise from outputDefinitions. A null list throws here, and the exception is
            // caught by the caller's try block.
            foreach (OutputDefinition d in definitions)
            {
                OutputItem oi = new OutputItem();

                oi.OutputRenderer = renderer;
                oi.ProjectSets = d.DisplayName;

                if (reportSet.Singleton)
                {
                    oi.Name = reportSet.Name;
                    oi.ReportSet = "";
                }
                else
                {
                    oi.Name = reportItem.ReportName;
                    oi.ReportSet = reportSet.Name;
                }
                oi.ReportItem = reportItem;
                oi.OutputDefinition = d;

                if (renderer != null)
                {
                    // Renderer rows use the renderer's small image, and built-in report rows use
                    // the definition's image file.
                    oi.OutputRendererImage = DecodeImage(renderer);
                }
                else
                {
                    oi.OutputRendererImage = DecodeImageFile(d.SmallImageFile);
                }
                outputItems.Add(oi);
                createdItems.Add(oi);
            }

            return createdItems;
        }

        /// <summary>
        /// Builds a relative URI into the SPAInternal assembly's assets/images folder, using the
        /// file name as given.
        /// </summary>
        private ImageSource DecodeImageFile(string fileName)
        {
            string uri = "/SPAInternal;component/assets/images/" + fileName;
            return new BitmapImage(new Uri(uri, UriKind.Relative));
        }

        /// <summary>
        /// Returns null when there is no renderer or the renderer names no small image, leaving the
        /// row without an icon.
        /// </summary>
        private ImageSource DecodeImage(IOutputRenderer renderer)
        {
            ImageSource image = null;

            if (renderer != null && !String.IsNullOrEmpty(renderer.SmallImageFileName))
            {
                string uri = "/SPAInternal;component/assets/images/" + renderer.SmallImageFileName;
                BitmapImage bitmap = new BitmapImage(new Uri(uri, UriKind.Relative));
                if (bitmap != null)
                {
                    image = bitmap;
                }
            }
            return image;
        }

        /// <summary>
        /// Opens the output of the selected grid row; nothing happens without a selection.
        /// </summary>
        void hyperlinkLaunchReport_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OutputItem selectedOutput = DataGrid.SelectedItem as OutputItem;

            if (selectedOutput != null)
            {
                ShowOutput(selectedOutput);
            }
        }

        /// <summary>
        /// Shows the selected row's stored error text in a modal error window.
        /// </summary>
        void hyperlinkShowErrorWarning_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OutputItem selectedOutput = DataGrid.SelectedItem as OutputItem;

            if (selectedOutput != null)
            {
                SPA.Windows.ErrorWindow ew = new SPA.Windows.ErrorWindow();
                ew.ErrorText = selectedOutput.ErrorText;
                ew.ShowDialogHandlingRPC();
            }
        }

        /// <summary>
        /// Opens one output. Reports without a built-in renderer use the row's renderer: its
        /// display control is raised through DisplayScoringResults, and its file output is written
        /// when a file name is set. Built-in reports display themselves. Failures and exceptions
        /// are written onto the row as ErrorWarning "Error" with an ErrorText.
        /// </summary>
        private void ShowOutput(OutputItem targetOutput)
        {
            try
            {
                if (!targetOutput.ReportItem.ReportInterface.BuiltInRenderer)
                {
                    IOutputRenderer outputRenderer = targetOutput.OutputRenderer;
                    if (outputRenderer != null)
                    {
                        if (targetOutput.OutputDefinition.HasOutputDisplay)
                        {
                            UserControl control = outputRenderer.DoOutputDisplay(targetOutput.OutputDefinition);
                            DisplayScoringResultsEventArgs args = new DisplayScoringResultsEventArgs(DisplayScoringResultsEvent, control);
                            RaiseEvent(args);
                        }

                        // A file is produced only when the definition asks for one and names a
                        // file; a failed write marks the row.
                        if (targetOutput.OutputDefinition.HasOutputFile && !String.IsNullOrEmpty(targetOutput.OutputDefinition.OutputFileName))
                        {
                            if (!outputRenderer.DoOutputFile(targetOutput.OutputDefinition))
                            {
                                targetOutput.ErrorText = outputRenderer.LastError;
                                targetOutput.ErrorWarning = "Error";

                                // Resetting ItemsSource makes the grid rebuild its rows, so the
                                // new error text appears.
                                DataGrid.ItemsSource = null;
                                DataGrid.ItemsSource = outputItems;
                            }
                        }
                    }
                    else if(targetOutput.OutputDefinition.HasOutputDisplay)
                    {
                        UserControl control = outputRenderer.DoOutputDisplay(targetOutput.OutputDefinition);
                        DisplayScoringResultsEventArgs args = new DisplayScoringResultsEventArgs(DisplayScoringResultsEvent, control);
                        RaiseEvent(args);
                    }
                }
                else
                {
                    if (!targetOutput.ReportItem.ReportInterface.DisplayReport())
                    {
                        targetOutput.ErrorWarning = "Error";
                        targetOutput.ErrorText = targetOutput.ReportItem.ReportInterface.LastError;

                        DataGrid.ItemsSource = null;
                        DataGrid.ItemsSource = outputItems;
                    }
                }
            }
            catch (Exception ex)
            {
                targetOutput.ErrorWarning = "Error";
                targetOutput.ErrorText = ex.ToFormattedExceptionString();
            }
        }

        /// <summary>
        /// Handles a rendered output's request to show tasks in the source project. The task
        /// provider named by the request key is made to open that project. It then filters or
        /// highlights either the matched tasks or, for the other category, the justified tasks
        /// using the criterion's justification field. The cursor is restored in finally, including
        /// on the early return after a filter failure.
        /// </summary>
        void output_OutputRequest(IOutputRenderer renderer, RendererEventArgs e)
        {
            ITaskProvider taskProvider = TaskProviderPluginManager.Instance.GetTaskProviderById(e.Key.TaskProviderId);
            if (taskProvider == null)
            {
                MessageBox.Show("Error loading task provider.  Cannot complete this request.");
                return;
            }
            try
            {
                Cursor = Cursors.Wait;
                taskProvider.SetActiveProject(e.Key.ProjectItemData);

                string justificationField = string.Empty;
                List<TaskInformation> tasksToHighlight = null;
                List<string> ids = null;

                // Matched requests pass an empty justification field; any other category uses the
                // criterion's justification field.
                if (e.FilterCategory == RendererEventArgs.TaskCategories.Matched)
                {
                    tasksToHighlight = e.Score.MatchedTasks;
                    ids = e.Score.MatchedIds;
                }
                else
                {
                    justificationField = e.Criteria.JustificationField;
                    tasksToHighlight = e.Score.JustifiedTasks;
                    ids = e.Score.JustifiedIds;
                }

                Globals.Log.WriteLogLine(LogType.Info, "The tasks that match are:");
                // Each task to be marked is logged by name before the provider call.
                tasksToHighlight.ForEach(p => Globals.Log.WriteLogLine(LogType.Info, p.TaskName));

                if (!taskProvider.PerformFilterOnTasks(ids, e.Highlight, justificationField))
                {
                    App.ShowErrorBox(taskProvider.LastError);
                    return;
                }
                else
                {
                    // Tasks the provider could not mark are listed in a modal window; a success
                    // with none is silent.
                    if (taskProvider.ErrorTasks != null && taskProvider.ErrorTasks.Count > 0)
                    {
                        SPA.Windows.ErrorMarkingWindow emw = new SPA.Windows.ErrorMarkingWindow(taskProvider.ErrorTasks);
                        emw.ShowDialog();
                    }
                }
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Continues a run after extraction. taskExtraction is cleared first, so Cancel now targets
        /// the scoring worker.
        /// </summary>
        void backgroundWorkerTaskExtraction_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            taskExtraction = false;
            App.AppWindow.Activate();
            Globals.Log.WriteLogLine(LogType.Detail, "Task Extraction thread completed.  Cancelled: " + e.Cancelled);

            // On a clean extraction, scoring starts with the report items, criteria and filters
            // stored by the call that started the extraction. That call's ScoringCompleted event is
            // raised later, when the scoring worker finishes.
            if (!e.Cancelled && !hadError)
            {
                Globals.Log.WriteLogLine(LogType.Detail, "Calling PerformScore()");

                PerformScore(reportItems, criteriaList, spaFilters);
                return;
            }
            else
            {
                // Cancelled or failed extraction clears outputs and raises ScoringCompleted as
                // unsuccessful, without outputs, since scoring never started.
                outputItems.Clear();
                // A failed read puts the extraction worker's lastError into errorList and shows
                // the error panel; a cancelled read only changes the status text.
                if (hadError)
                {
                    TextBlockScoringProgress.Text = "Error during task read.  Scoring stopped.";
                    errorList.Add(lastError);
                    ShowErrorsWarnings();
                }
                else
                {
                    TextBlockScoringProgress.Text = "Scoring Cancelled";
                }
                buttonCancel.IsEnabled = false;
                RaiseEvent(new ScoringCompletedEventArgs(ScoringCompletedEvent, false, null));
            }

            // Reached only on the cancelled or failed path, because the success branch returns
            // above; the elapsed time is truncated to whole seconds.
            Globals.Log.WriteLogLine(LogType.Info, String.Format("Task Extraction finished in {0} seconds", (int)(DateTime.Now - extractionStartDate).TotalSeconds));
        }

        /// <summary>
        /// Builds the output item for one report cell. A CriteriaId with no matching criterion
        /// still yields an item, with only FullScoresByProject set and no row, column or sort
        /// order. A known criterion without scores adds a message to errorList and yields null,
        /// which callers skip. Otherwise the item gets its position, the criterion and every
        /// project's score for that criterion.
        /// </summary>
        private ReportOutputItem GenerateReportOutputItem(ReportItemInformation reportItemInformation)
        {
            ReportOutputItem item = new ReportOutputItem();

            if (criteriaDictionary.ContainsKey(reportItemInformation.CriteriaId))
            {
                Criteria criteria = criteriaDictionary[reportItemInformation.CriteriaId];

                item.RowNumber = reportItemInformation.RowNumber;
                item.ColumnNumber = reportItemInformation.ColumnNumber;
                item.SortOrder = reportItemInformation.SortOrder;

                if (!scoreDictionary.ContainsKey(reportItemInformation.CriteriaId))
                {
                    errorList.Add(string.Format("Missing scoring item for report criteria: {0}", criteria.Name));
                    return null;
                }
                item.Score = scoreDictionary[reportItemInformation.CriteriaId].ToSerializableDictionary();
                item.Criteria = criteria;
            }

            // Every item carries the complete per-project scores, whatever its criterion; none
            // before a scoring run.
            item.FullScoresByProject = ScoresByProject.ToSerializableDictionary();

            return item;
        }

        /// <summary>
        /// This builds a dictionary where the filter id is the key and it returns a dictionary where the extracted task info is the key and the score is the object in that case.
        /// This was done to prevent duplcating the ScoredProject which contains an XML report that can be quite large
        /// </summary>
        private void BuildScoringDictionary()
        {
            // Rebuilt from scratch on each call, so a filter that is absent from this run leaves
            // no stale entry.
            scoreDictionary.Clear();

            // For example, projects A and B each scored on filters F1 and F2 give F1 → {A, B} and
            // F2 → {A, B}. Add never meets a duplicate, because each project and filter pair
            // occurs once in the engine's nested dictionaries.
            foreach (var key in scoringEngine.Scores.Keys)
            {
                foreach (var filter in scoringEngine.Scores[key].Keys)
                {
                    if (!scoreDictionary.ContainsKey(filter))
                    {
                        scoreDictionary.Add(filter, new Dictionary<ExtractedTaskInformation, Score>());
                    }
                    Dictionary<ExtractedTaskInformation, Score> dictionary = scoreDictionary[filter];

                    dictionary.Add(key, scoringEngine.Scores[key][filter]);
                }
            }

        }
        
        /// <summary>
        /// Runs on the extraction worker. It fills new task and project-information dictionaries
        /// from the project sets and records errors and warnings for the completion handler. A
        /// false result counts as an error only when the abstracter lists one, and the first
        /// message becomes lastError; exceptions are recorded the same way.
        /// </summary>
        private void backgroundWorkerTaskExtraction_DoWork(object sender, DoWorkEventArgs e)
        {
            TaskAbstracter abstracter = new TaskAbstracter();
            try
            {
                List<ProjectSetItem> projectItems = e.Argument as List<ProjectSetItem>;
                extractedTasksByProject = new Dictionary<ExtractedTaskInformation, List<IBelrovelTask>>();
                abstracter.TaskExtractionEvent += TaskExtractionUpdate;
                projectInfo = new Dictionary<string, ProjectInformation>();
                taskExtractCount = 0;

                Globals.Log.WriteLogLine(LogType.Info, "Task extraction began at " + DateTime.Now.ToShortTimeString());
                extractionStartDate = DateTime.Now;
                
                if (!abstracter.ExtractTasks(extractedTasksByProject, projectInfo, projectItems, true))
                {
                    if (abstracter.ErrorList.Count > 0)
                    {
                        hadError = true;
                        lastError = abstracter.ErrorList[0];
                        return;
                    }
                }

                // Reached only when no error was recorded above; these warnings feed the status
                // suffix and the warning button.
                if (abstracter.WarningList.Count > 0)
                {
                    warningList.AddRange(abstracter.WarningList);
                }
            }
            catch (Exception ex)
            {
                // An exception counts as an error even when the abstracter listed none.
                hadError = true;
                lastError = ex.ToFormattedExceptionString();
            }
            finally
            {
                abstracter.TaskExtractionEvent -= TaskExtractionUpdate;
            }
        }

        /// <summary>
        /// Called for each extraction event. The counters are updated on the calling thread, and a
        /// label update is posted to the UI thread at most once per uiUpdateFrequency milliseconds,
        /// except that the last task and the start of a new file are always posted.
        /// </summary>
        private void TaskExtractionUpdate(object sender, TaskExtractionArgs e)
        {
            //This method gets called in the context of the worker thread, but we are updating the user inteface
            //in here.  To do this another thread has to be spawned (in this case we are just using the Dispatcher)
            //This will force the code inside it to be executed in the context of the UI thread.
            Dispatcher currDispatcher = TextBlockScoringProgress.Dispatcher;

            // The closure reads the counter fields when the UI thread runs it, not when it is
            // posted, so it shows the latest values.
            ThreadStart updateLabels = () =>
            {
                TextBlockScoringProgress.Text = "Project: " + e.ProjectName + "\n" + e.StatusText;
                // Until a file reports its task count, the line reads "Pending".
                if (totalTaskCount > 0)
                {
                    // On the last task the full total is shown; otherwise the line shows the
                    // current count, the total and a percentage formatted with p0, with no decimal
                    // places.
                    textBlockExtractedTasks.Text = e.LastTask
                                                       ? String.Format("Successfully extracted {0} tasks, (100 %)", totalTaskCount)
                                                       : String.Format("Extracting task {0} of {1}, ({2})", taskExtractCount, totalTaskCount, ((decimal)taskExtractCount).Percent(totalTaskCount).ToString("p0"));
                }
                else
                {
                    textBlockExtractedTasks.Text = "Pending";
                }
            };

            //Determine if any updates are warranted
            if (e.TaskExtracted)
            {
                // Order matters: a new file resets the count to 1 after any increment, and a
                // positive TaskCount then sets the total. After 5 of 10 tasks, a NewFile event
                // with TaskCount 8 leaves 1 of 8.
                taskExtractCount++;
            }

            if (e.NewFile)
            {
                taskExtractCount = 1;
                totalTaskCount = 0;
            }

            if (e.TaskCount > 0)
            {
                totalTaskCount = e.TaskCount;
            }

            // With the last post at 10:00:00.000, an ordinary event at 10:00:00.300 is not posted
            // and one at 10:00:00.301 is.
            if ((lastUIUpdate.AddMilliseconds(uiUpdateFrequency) < DateTime.Now) || e.LastTask || e.NewFile)
            {
                // Send is the highest dispatcher priority, so the label update runs ahead of other
                // queued UI work.
                currDispatcher.BeginInvoke(DispatcherPriority.Send, updateLabels);
                lastUIUpdate = DateTime.Now;
            }
        }

        void backgroundWorkerTaskExtraction_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// This page offers no printing, and Print does nothing.
        /// </summary>
        public override bool CanPrint
        {
            get
            {
                return false;
            }
        }

        public override void Print()
        {
            return;
        }

        /// <summary>
        /// Each warning goes on its own line in a modal error window.
        /// </summary>
        private void buttonWarning_Click(object sender, RoutedEventArgs e)
        {
            SPA.Windows.ErrorWindow ew = new SPA.Windows.ErrorWindow();
            ew.ErrorText = string.Join(Environment.NewLine, warningList.ToArray());
            ew.ShowDialogHandlingRPC();
        }

        private void buttonError_Click(object sender, RoutedEventArgs e)
        {
            SPA.Windows.ErrorWindow ew = new SPA.Windows.ErrorWindow();
            ew.ErrorText = string.Join(Environment.NewLine, errorList.ToArray());
            ew.ShowDialogHandlingRPC();
        }


        /// <summary>
        /// Disposes the base once, then detaches the OutputRequest handler from every row's
        /// renderer and removes the button click handlers.
        /// </summary>
        public override void Dispose()
        {
            if (disposed == false)
            {
                disposed = true;
                base.Dispose();                

                foreach (var o in outputItems)
                {
                    if (o != null && o.OutputRenderer != null)
                    {
                        o.OutputRenderer.OutputRequest -= output_OutputRequest;
                    }
                }
                buttonCancel.Click -= buttonCancel_Click;
                buttonError.Click -= buttonError_Click;
                buttonWarning.Click -= buttonWarning_Click;
            }
        }

        /// <summary>
        /// Detaches itself before disposing, so a later Unloaded does not run it again.
        /// </summary>
        private void ScoringPage_Unloaded(object sender, RoutedEventArgs e)
        {
            if (disposed == false)
            {
                this.Unloaded -= ScoringPage_Unloaded;
                Dispose();
            }                
        }

        /// <summary>
        /// Never returns null, because it creates an empty dictionary on first read. Extraction
        /// replaces the backing dictionary, so scoring inputs must be read through this property
        /// after extraction completes.
        /// </summary>
        public Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> ExtractedTasksByProject
        {
            get
            {
                if (extractedTasksByProject == null)
                {
                    extractedTasksByProject = new Dictionary<ExtractedTaskInformation, List<IBelrovelTask>>();
                }
                return extractedTasksByProject;
            }
        }

        /// <summary>
        /// Read by GenerateReportOutputItem to fill every report output item's full score table.
        /// </summary>
        public Dictionary<ExtractedTaskInformation, List<Score>> ScoresByProject
        {
            get
            {
                // Empty until a scoring run has created the engine.
                return scoringEngine != null ? scoringEngine.ScoresByProject : new Dictionary<ExtractedTaskInformation, List<Score>>();
            }
        }

        public ScoringResultsPage ResultsPage
        {
            get;
            set;
        }
    }
}
