using System;
using System.Collections.Generic;
using System.Windows.Controls;
using SPACommon;

namespace SPAInternal.Reports
{
    /// <summary>
    /// What the built-in reports share.
    /// </summary>
    public abstract class ReportBase : ISPAReport
    {
        protected ReportBase()
        {
            LastError = "";
            FinalOutputs = new List<OutputDefinition>();
        }

        public abstract string Id { get; }

        public abstract string ReportName { get; }

        public string LastError { get; protected set; }

        public virtual bool BuiltInRenderer
        {
            get { return false; }
        }

        public virtual bool NeedsReportSettings
        {
            get { return true; }
        }

        public virtual bool HasCustomReportSettingsControl
        {
            get { return false; }
        }

        public virtual bool RequiresInitialSetup
        {
            get { return false; }
        }

        public abstract IEnumerable<string> SupportedRenderers { get; }

        public List<OutputDefinition> FinalOutputs { get; protected set; }

        public virtual UserControl GetCustomReportSettingsControl(string reportItemId)
        {
            return null;
        }

        public virtual object GetInitialSettings(string reportItemId)
        {
            return null;
        }

        public virtual bool SaveInitialSettings(string reportItemId)
        {
            return true;
        }

        public virtual bool RunReport(Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> tasks, Dictionary<ExtractedTaskInformation, List<Score>> scores, object settings)
        {
            throw new NotImplementedException("#6");
        }

        public virtual bool DisplayReport()
        {
            throw new NotImplementedException("#6");
        }
    }
}
