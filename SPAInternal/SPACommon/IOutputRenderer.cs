using System.Collections.Generic;
using System.Windows.Controls;
using SPACommon.Objects;

namespace SPACommon
{
    /// <summary>
    /// Raised by a renderer when the user asks for the tasks behind a value.
    /// </summary>
    public delegate void OutputRequestEventHandler(IOutputRenderer renderer, RendererEventArgs e);

    /// <summary>
    /// An output renderer: turns a report's output into something the user sees or a file.
    /// </summary>
    public interface IOutputRenderer
    {
        string Id { get; }

        string RendererName { get; }

        string SmallImageFileName { get; }

        string LastError { get; }

        bool HasCustomSettings { get; }

        bool HasDefaultSettings { get; }

        /// <summary>
        /// The outputs the last RenderOutput produced.
        /// </summary>
        List<OutputDefinition> FinalOutputs { get; }

        event OutputRequestEventHandler OutputRequest;

        Dictionary<string, string> GetDefaultSettings(string reportTypeId);

        /// <summary>
        /// Lets the user edit the settings; true when they were changed.
        /// </summary>
        bool ShowCustomSettingsForm(ref Dictionary<string, string> settings);

        void Initialize(Dictionary<string, string> settings);

        bool RenderOutput(ReportOutput report, FinalReportOutputInformation information);

        UserControl DoOutputDisplay(OutputDefinition output);

        bool DoOutputFile(OutputDefinition output);
    }

    /// <summary>
    /// A report plug-in.
    /// </summary>
    public interface ISPAReport
    {
        string Id { get; }

        string ReportName { get; }

        string LastError { get; }

        /// <summary>
        /// True when the report shows itself (RunReport and DisplayReport) instead of going
        /// through output renderers.
        /// </summary>
        bool BuiltInRenderer { get; }

        bool NeedsReportSettings { get; }

        bool HasCustomReportSettingsControl { get; }

        bool RequiresInitialSetup { get; }

        IEnumerable<string> SupportedRenderers { get; }

        List<OutputDefinition> FinalOutputs { get; }

        UserControl GetCustomReportSettingsControl(string reportItemId);

        object GetInitialSettings(string reportItemId);

        bool SaveInitialSettings(string reportItemId);

        bool RunReport(Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> tasks, Dictionary<ExtractedTaskInformation, List<Score>> scores, object settings);

        bool DisplayReport();
    }

    /// <summary>
    /// A displayed output that can be printed.
    /// </summary>
    public interface IOutputHost
    {
        bool CanPrint { get; }

        void Print();
    }

    /// <summary>
    /// One output a renderer or report produced.
    /// </summary>
    public class OutputDefinition
    {
        public string DisplayName { get; set; }

        public string SmallImageFile { get; set; }

        public string OutputFileName { get; set; }

        public bool HasOutputDisplay { get; set; }

        public bool HasOutputFile { get; set; }
    }

    /// <summary>
    /// The request a renderer raises for the tasks behind a value.
    /// </summary>
    public class RendererEventArgs : System.EventArgs
    {
        public enum TaskCategories
        {
            Matched,
            Justified
        }

        public ExtractedTaskInformation Key { get; set; }

        public TaskCategories FilterCategory { get; set; }

        public Score Score { get; set; }

        public Criteria Criteria { get; set; }

        public bool Highlight { get; set; }
    }
}
