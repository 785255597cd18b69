/*
 * Base for the output renderers. Its default members offer no settings, no display and no file,
 * and its RenderOutput does the shared work. A render keeps the report and builds its tables
 * through ReportBase.BuildTables; subclasses then read them from Report and Tables when producing
 * their file or display. All renderers write to one shared log.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SPACommon;
using SPACommon.Objects;

namespace SPAInternal.Reports
{
    /// <summary>
    /// What the built-in output renderers share: the run's tables, one output per run and the
    /// renderers' log.
    /// </summary>
    public abstract class RendererBase : IOutputRenderer
    {
        /// <summary>
        /// Static, so every renderer instance writes to the same renderers.log.
        /// </summary>
        protected static readonly Logger Log = new Logger("renderers.log");

        protected RendererBase()
        {
            LastError = "";
            FinalOutputs = new List<OutputDefinition>();
        }

        public abstract string Id { get; }

        public abstract string RendererName { get; }

        public abstract string SmallImageFileName { get; }

        public string LastError { get; protected set; }

        public virtual bool HasCustomSettings
        {
            get { return false; }
        }

        public virtual bool HasDefaultSettings
        {
            get { return false; }
        }

        public List<OutputDefinition> FinalOutputs { get; protected set; }

        public event OutputRequestEventHandler OutputRequest;

        /// <summary>
        /// The report last rendered and its tables.
        /// </summary>
        protected ReportOutput Report { get; private set; }

        protected List<ReportTable> Tables { get; private set; }

        public virtual Dictionary<string, string> GetDefaultSettings(string reportTypeId)
        {
            // Returns null rather than an empty dictionary when there are no default settings.
            return null;
        }

        public virtual bool ShowCustomSettingsForm(ref Dictionary<string, string> settings)
        {
            return false;
        }

        public virtual void Initialize(Dictionary<string, string> settings)
        {
        }

        /// <summary>
        /// Builds the report's tables and defines one output for the run.
        /// </summary>
        public virtual bool RenderOutput(ReportOutput report, FinalReportOutputInformation information)
        {
            // Reset first, so a failed render leaves no outputs, while Report and Tables keep the
            // last successful run's values.
            FinalOutputs = new List<OutputDefinition>();
            if (report.ProjectKeys.IsNullOrEmpty())
            {
                LastError = "The report " + report.ReportName + " has no projects";
                Log.WriteLogLine(LogType.Error, RendererName + ": " + LastError);
                return false;
            }

            // Set only after the check, so a subclass reading them after a true result sees this
            // report.
            Report = report;
            Tables = ReportBase.BuildTables(report);
            // A single output per run, named by the joined project keys.
            FinalOutputs.Add(new OutputDefinition
            {
                DisplayName = string.Join(", ", report.ProjectKeys.Select(p => p.ToString())),
                SmallImageFile = SmallImageFileName
            });
            // The count logged is the number of tables built.
            Log.WriteLogLine(LogType.Info, RendererName + " rendered " + report.ReportName + " for " + Tables.Count + " projects");
            return true;
        }

        public virtual UserControl DoOutputDisplay(OutputDefinition output)
        {
            // Default for renderers without a display: returns null and sets LastError.
            LastError = RendererName + " has no display";
            return null;
        }

        public virtual bool DoOutputFile(OutputDefinition output)
        {
            LastError = RendererName + " writes no file";
            return false;
        }

        protected void RaiseOutputRequest(RendererEventArgs e)
        {
            // Copying the handler first means a subscriber removed between the null check and the
            // call cannot cause a null reference.
            OutputRequestEventHandler handler = OutputRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
