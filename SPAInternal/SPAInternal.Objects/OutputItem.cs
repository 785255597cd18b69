using System.Windows.Media;
using SPACommon;

namespace SPAInternal.Objects
{
    /// <summary>
    /// A row of the scoring page: one output of a report.
    /// </summary>
    public class OutputItem
    {
        public IOutputRenderer OutputRenderer { get; set; }

        public string Name { get; set; }

        public string ReportSet { get; set; }

        public string ProjectSets { get; set; }

        public string ErrorText { get; set; }

        public string ErrorWarning { get; set; }

        public ReportItem ReportItem { get; set; }

        public OutputDefinition OutputDefinition { get; set; }

        public ImageSource OutputRendererImage { get; set; }
    }
}
