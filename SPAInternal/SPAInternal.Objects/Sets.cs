using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using SPACommon;

namespace SPAInternal.Objects
{
    public enum SetItemType
    {
        Project,
        Report
    }

    /// <summary>
    /// A saved set the user works with: a project set or a report set.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ProjectSetItem))]
    [XmlInclude(typeof(ReportSetItem))]
    public abstract class SetBase
    {
        protected SetBase()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// A set of one item, shown under that item's name.
        /// </summary>
        public bool Singleton { get; set; }

        public abstract SetItemType SetType { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Projects read through one task provider.
    /// </summary>
    [Serializable]
    public class ProjectSetItem : SetBase
    {
        public ProjectSetItem()
        {
            ProjectFiles = new List<ProjectFileSet>();
            TaskProviderId = "";
        }

        public List<ProjectFileSet> ProjectFiles { get; set; }

        public string TaskProviderId { get; set; }

        public override SetItemType SetType
        {
            get { return SetItemType.Project; }
        }
    }

    /// <summary>
    /// The reports a score produces.
    /// </summary>
    [Serializable]
    public class ReportSetItem : SetBase
    {
        public ReportSetItem()
        {
            ReportItems = new List<ReportItem>();
        }

        public List<ReportItem> ReportItems { get; set; }

        public override SetItemType SetType
        {
            get { return SetItemType.Report; }
        }
    }

    /// <summary>
    /// One project of a project set, with its prefilter.
    /// </summary>
    [Serializable]
    public class ProjectFileSet
    {
        public ProjectFileSet()
        {
            QuickFilterName = "";
            QuickFilterValue = "";
            OperatorType = "";
            CustomFilterName = "";
        }

        public string FileName { get; set; }

        /// <summary>
        /// The task provider's reference to the project (ProjectItemData.ProjectData).
        /// </summary>
        public string Identifier { get; set; }

        public bool UsingPrefilter { get; set; }

        public bool UseQuickFilter { get; set; }

        /// <summary>
        /// A CriteriaFieldType name.
        /// </summary>
        public string QuickFilterName { get; set; }

        /// <summary>
        /// One of "=", "&lt;&gt;", "&lt;", "&gt;", "&lt;=", "&gt;=".
        /// </summary>
        public string OperatorType { get; set; }

        public string QuickFilterValue { get; set; }

        public bool UseSPAFilter { get; set; }

        /// <summary>
        /// A custom filter's name when UseSPAFilter, else a project filter's name.
        /// </summary>
        public string CustomFilterName { get; set; }

        public ProjectItemData CreateProjectItemData()
        {
            return new ProjectItemData { Name = FileName, ProjectData = Identifier };
        }
    }

    /// <summary>
    /// A row of the project set page.
    /// </summary>
    public class FileItem
    {
        public FileItem(string fullName, bool usingPrefilter)
        {
            FullName = fullName;
            UsingPrefilter = usingPrefilter;
        }

        public string FullName { get; set; }

        public bool UsingPrefilter { get; set; }
    }

    /// <summary>
    /// A node of the main window's sets tree.
    /// </summary>
    public class TreeSetItem : INotifyPropertyChanged
    {
        private bool isChecked;
        private bool isSelected;

        public TreeSetItem()
        {
            Children = new ObservableCollection<TreeSetItem>();
        }

        public SetBase SetItem { get; set; }

        public ObservableCollection<TreeSetItem> Children { get; set; }

        /// <summary>
        /// The text shown: a root's title, a set's name or a report's name.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// The report a node under a report set stands for; its SetItem is null.
        /// </summary>
        public ReportItem ReportItem { get; set; }

        /// <summary>
        /// Whether Score uses the node's set.
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; OnPropertyChanged("IsChecked"); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// A report of a report set: which report, its criteria and where it is output.
    /// </summary>
    [Serializable]
    public class ReportItem
    {
        public ReportItem()
        {
            ReportItemId = Guid.NewGuid().ToString();
            ReportItems = new List<ReportItemInformation>();
            TargetOutputs = new List<TargetOutputItem>();
        }

        public string ReportId { get; set; }

        public string ReportItemId { get; set; }

        public string ReportName { get; set; }

        [XmlIgnore]
        public ISPAReport ReportInterface { get; set; }

        public List<ReportItemInformation> ReportItems { get; set; }

        public List<TargetOutputItem> TargetOutputs { get; set; }

        public override string ToString()
        {
            return ReportName;
        }
    }

    /// <summary>
    /// A criterion of a report and its place: SortOrder in a list, RowNumber or ColumnNumber
    /// (from 1) in a matrix.
    /// </summary>
    [Serializable]
    public class ReportItemInformation
    {
        public ReportItemInformation()
        {
        }

        public ReportItemInformation(string criteriaId)
        {
            CriteriaId = criteriaId;
        }

        public string CriteriaId { get; set; }

        public int SortOrder { get; set; }

        public int RowNumber { get; set; }

        public int ColumnNumber { get; set; }
    }

    /// <summary>
    /// An output renderer chosen for a report, with its settings.
    /// </summary>
    [Serializable]
    public class TargetOutputItem
    {
        public string TargetName { get; set; }

        public string RendererId { get; set; }

        public string TargetNameId { get; set; }

        public SerializableDictionary<string, string> RendererSettings { get; set; }
    }

    /// <summary>
    /// A saved combination of project sets and report sets to score again.
    /// </summary>
    [Serializable]
    public class AnalysisSetItem
    {
        public AnalysisSetItem()
        {
            ProjectSetIds = new List<string>();
            ReportSetIds = new List<string>();
        }

        public string Name { get; set; }

        public List<string> ProjectSetIds { get; set; }

        public List<string> ReportSetIds { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    [Serializable]
    public class AnalysisSetItems
    {
        public AnalysisSetItems()
        {
            AnalysisSets = new List<AnalysisSetItem>();
        }

        public List<AnalysisSetItem> AnalysisSets { get; set; }
    }
}
