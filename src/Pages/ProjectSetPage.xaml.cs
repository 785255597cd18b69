/*
 * Edits one project set: the grid shows a FileItem for each ProjectFileSet. The user adds projects
 * through the task-provider helper, removes them with Delete or the context menu, and edits a
 * file's prefilter in the GlobalFilter dialog. projectSetItem is the model and FileItems is the
 * grid's view of it. Additions and removals update the model first and then FileItems, whose
 * CollectionChanged handler refreshes the item count and raises the bubbling ProjectSetChanged
 * event. Singleton sets show a different panel, ignore Delete and suppress the context menu.
 */
using System;
using System.Windows.Controls;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using SPAInternal;
using SPAInternal.Objects;
using SPACommon;
using SPACommon.Objects;
using SPA.Windows;
using Xceed.Wpf.DataGrid;
using Tasks;
using PluginManager;


namespace SPA.Pages
{
    /// <summary>
    /// Interaction logic for ProjectSetPage.xaml
    /// </summary>
    public partial class ProjectSetPage : MasterPage
    {
        #region Events

        /// <summary>Occurs when the project set changes.</summary>
        public event ProjectSetChangedEventHandler ProjectSetChanged
        {
            add { AddHandler(ProjectSetChangedEvent, value); }
            remove { RemoveHandler(ProjectSetChangedEvent, value); }
        }

        /// <summary>Identifies the <see cref="ProjectSetChanged"/> routed event.</summary>
        public static readonly RoutedEvent ProjectSetChangedEvent = EventManager.RegisterRoutedEvent("ProjectSetChanged", RoutingStrategy.Bubble, typeof(ProjectSetChangedEventHandler), typeof(ProjectSetPage));

        /// <summary>Represents the method that handles the <see cref="ProjectSetChanged"/> routed event. </summary>
        public delegate void ProjectSetChangedEventHandler(object sender, SetItemEventArgs e);

        #endregion

        #region Private Members

        /// <summary>
        /// Typed view of SetItem, refreshed in OnSetItemChanged; it is null when SetItem is not a
        /// ProjectSetItem.
        /// </summary>
        private ProjectSetItem projectSetItem;

        /// <summary>
        /// Grid source that mirrors projectSetItem.ProjectFiles with separately built FileItem
        /// objects, so the model must be edited on its own.
        /// </summary>
        public ObservableCollection<FileItem> FileItems = new ObservableCollection<FileItem>();

        /// <summary>
        /// Row under the last right-click, read by the Remove menu item; it is null when that click
        /// missed every row.
        /// </summary>
        private FileItem clickedFileItem;

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ProjectSetPage()
        {
            InitializeComponent();
        }
        #endregion

        #region Overridden Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Binding the observable collection lets the grid follow each Add, Remove and Clear
            // without a manual refresh.
            DataGrid.ItemsSource = FileItems;

            FileItems.CollectionChanged += fileItems_CollectionChanged;
        }

        /// <summary>
        /// Runs after every change to FileItems, including each step of BuildGridList. Rebuilding
        /// three files fires one Reset and three Adds, so four ProjectSetChanged events. A count of
        /// 1 gives "There is 1 item in this set.", while 0 or 3 use the plural form; singletons
        /// keep their text unchanged.
        /// </summary>
        private void fileItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Before a set item is assigned, nothing is updated or raised.
            if (this.SetItem == null)
            {
                return;
            }

            if (!this.SetItem.Singleton)
            {
                if (FileItems.Count == 1)
                {
                    ProjectFileCountText.Text = "There is 1 item in this set.";
                }
                else
                {
                    ProjectFileCountText.Text = "There are " + FileItems.Count.ToString() + " items in this set.";
                }
            }

            this.RaiseEvent(new SetItemEventArgs(ProjectSetChangedEvent, projectSetItem));
        }

        protected override void OnSetItemChanged()
        {
            // Cast before BuildGridList runs, because it reads the model through projectSetItem.
            projectSetItem = this.SetItem as ProjectSetItem;

            base.OnSetItemChanged();

            BuildGridList();

            // Sets show the file-count panel and singletons the other one; exactly one of the two
            // is visible.
            stackPanelIfSet.Visibility = this.SetItem.Singleton ? Visibility.Collapsed : Visibility.Visible;
            stackPanelIfSingleton.Visibility = this.SetItem.Singleton ? Visibility.Visible : Visibility.Collapsed;

            BuildPageTitle();
        }

        #endregion

        #region Page Methods

        /// <summary>
        /// Falls back to the tree item's SetItem when none is assigned, then rebuilds FileItems
        /// from scratch with each file's name and prefilter flag.
        /// </summary>
        private void BuildGridList()
        {
            if ((this.SetItem == null) && (this.TreeSetItem != null))
            {
                this.SetItem = this.TreeSetItem.SetItem;
            }

            FileItems.Clear();

            foreach (ProjectFileSet projectFile in projectSetItem.ProjectFiles)
            {
                FileItems.Add(new FileItem(projectFile.FileName, projectFile.UsingPrefilter));
            }
        }

        #endregion

        #region Public Page Methods & Event Handlers

        [Bindable(true)]
        public override string PageTitle
        {
            // Computed from SetItem on each read, so the title follows the current name; the
            // setter ignores values.
            get { return BuildPageTitle(); }
            set { }
        }

        public override void UpdateSetData()
        {
            base.UpdateSetData();
            // Pushes the recomputed title into the page header after the base update.
            this.textBlockPageTitle.Text = this.PageTitle;
        }

        /// <summary>
        /// Returns null without a set item. Otherwise, for a set named Alpha it returns "Project
        /// Set: Alpha", or "Project Item: Alpha" for a singleton.
        /// </summary>
        public string BuildPageTitle()
        {
            string title = null;

            if (this.SetItem != null)
            {
                if (!this.SetItem.Singleton)
                {
                    title = String.Format("Project Set: {0}", this.SetItem.Name);
                }
                else
                {
                    title = String.Format("Project Item: {0}", this.SetItem.Name);
                }
            }

            return title;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            AddProjectFiles();
        }

        private void AddProjectFiles()
        {
            ProjectPlatformHelper helper = new ProjectPlatformHelper();
            // Passes the enabled task provider list from settings to the helper, which returns the
            // projects to add.
            List<ProjectItemData> projects = helper.AddProjects(Properties.Settings.Default.EnabledTaskProviders.ToList<string>());
            if (!projects.IsNullOrEmpty())
            {
                foreach (ProjectItemData project in projects)
                {
                    // The model gets the provider's rendered name and the project's data as
                    // identifier. It is updated before FileItems, so the ProjectSetChanged raised
                    // by FileItems.Add already sees the new file.
                    projectSetItem.ProjectFiles.Add(new ProjectFileSet()
                    {
                        FileName = helper.TaskProvider.RenderItemName(project),
                        Identifier = project.ProjectData
                    });

                    // Overwritten on each pass with the helper's current provider, so the set
                    // keeps the last one written.
                    projectSetItem.TaskProviderId = helper.TaskProvider.Id;
                    // New rows start with the prefilter flag off.
                    FileItems.Add(new FileItem(helper.TaskProvider.RenderItemName(project), false));
                }
            }
            else
            {
                // An empty result with no helper error adds nothing and shows nothing.
                if (helper.HadError)
                {
                    Globals.DisplayAndLogException(helper.LastError);
                }
            }
        }

        private void DataGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Fires on Delete with at least one selected row; the singleton check happens in
            // DeleteSelectedItems.
            if ((e.Key == Key.Delete) && (DataGrid.SelectedItems != null) && (DataGrid.SelectedItems.Count > 0))
            {
                DeleteSelectedItems();
            }
        }

        private void DeleteSelectedItems()
        {
            if (!projectSetItem.Singleton && (DataGrid.SelectedItems != null) && (DataGrid.SelectedItems.Count > 0))
            {
                // The selection is copied first, because removing rows from FileItems may change
                // SelectedItems during the loop.
                List<FileItem> listFileItems = ConvertToGenericList<FileItem>(DataGrid.SelectedItems);

                foreach (FileItem fileItem in new ObservableCollection<FileItem>(listFileItems))
                {
                    // Iterates a copy of ProjectFiles so Remove does not break the enumeration.
                    // Names match ignoring case, and every entry with that name is removed.
                    foreach (ProjectFileSet projectFile in new List<ProjectFileSet>(projectSetItem.ProjectFiles))
                    {
                        if (projectFile.FileName.ToLower() == fileItem.FullName.ToLower())
                        {
                            projectSetItem.ProjectFiles.Remove(projectFile);
                            
                        }
                    }

                    // Model entries are removed first, so the CollectionChanged raised here
                    // reports the set without the removed file.
                    FileItems.Remove(fileItem);
                }
            }
        }

        /// <summary>
        /// Casts each element in turn, and an element that is not a T throws InvalidCastException;
        /// the capacity is preset to the source count.
        /// </summary>
        private static List<T> ConvertToGenericList<T>(IList listObjects)
        {
            List<T> objectList = new List<T>(listObjects.Count);

            foreach (object o in listObjects)
            {
                objectList.Add((T)o);
            }

            return objectList;
        }

        /// <summary>
        /// Printing is off for this page.
        /// </summary>
        public override bool CanPrint
        {
            get { return false; }
        }

        public override void Print()
        {
        }

        #endregion

        #region Page Control Event Handlers
        private void hyperlinkPrefilter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock link = sender as TextBlock;
            if (link != null)
            {
                // The clicked text block's Tag holds the file name, and the first ProjectFileSet
                // matching it ignoring case is the one edited.
                string fileName = link.Tag.ToString();
                ProjectFileSet fileSet = projectSetItem.ProjectFiles.Find(p => p.FileName.ToLower() == fileName.ToLower());

                GlobalFilter window = new GlobalFilter(fileSet, projectSetItem.TaskProviderId);
                window.Owner = App.AppWindow;

                // The dialog is modal and owned by the main window. The set changes only when the
                // dialog returns true; cancelling or closing keeps every filter field.
                bool? dialogResult = window.ShowDialog();
                if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
                {
                    fileSet.UsingPrefilter = window.UsingGlobalPrefilter;
                    fileSet.UseQuickFilter = window.UseQuickFilter;
                    fileSet.QuickFilterName = window.QuickFilterField;
                    fileSet.OperatorType = window.Operator;
                    fileSet.QuickFilterValue = window.QuickFilterValue;
                    fileSet.CustomFilterName = window.CustomFilterName;
                    fileSet.UseSPAFilter = window.UseSPAFilter;

                    // The change is raised first, then the grid is rebuilt so the row's prefilter
                    // flag shows the new UsingPrefilter.
                    this.RaiseEvent(new SetItemEventArgs(ProjectSetChangedEvent, projectSetItem));
                    
                    BuildGridList();
                }
            }
        }

        private void DataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Non-singleton sets get the add/remove menu from the page resources; for a singleton,
            // marking the event handled stops any menu from opening.
            if (!projectSetItem.Singleton)
            {
                this.DataGrid.ContextMenu = this.Resources["contextMenuProjectSet"] as ContextMenu;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void menuItemAddProjectFile_Click(object sender, RoutedEventArgs e)
        {
            AddProjectFiles();
        }

        private void menuItemRemoveProjectFile_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is removed when the last right-click missed every row.
            if (clickedFileItem == null)
            {
                return;
            }

            // Same case-insensitive removal as DeleteSelectedItems: it works on a copy of the list
            // and updates the model first.
            foreach (ProjectFileSet projectFile in new List<ProjectFileSet>(projectSetItem.ProjectFiles))
            {
                if (projectFile.FileName.ToLower() == clickedFileItem.FullName.ToLower())
                {
                    projectSetItem.ProjectFiles.Remove(projectFile);
                }
            }

            FileItems.Remove(clickedFileItem);
        }

        private void DataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hit-tests the grid at the pointer, then walks up the visual tree to the enclosing
            // DataRow to learn which file was clicked.
            DependencyObject targetElem = DataGrid.InputHitTest(e.GetPosition(sender as UIElement)) as DependencyObject;
            
            DataRow row = SPAInternal.WPFHelpers.GetDependencyObjectFromVisualTree(targetElem, typeof(DataRow)) as DataRow;

            if (row != null)
            {
                this.clickedFileItem = row.DataContext as FileItem;
            }
            else
            {
                this.clickedFileItem = null;
            }
        }
        #endregion
    }
}
