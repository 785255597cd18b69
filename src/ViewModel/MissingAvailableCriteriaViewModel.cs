/*
 * Builds a checkable list of plug-in criteria limited to a given set of ids, and exposes the
 * checked ones. The constructor creates the collection and three commands, each given this view
 * model. It only queries the shared plug-in loader when ids are supplied. SelectedCriteria is
 * recomputed from the IsSelected flags on every read, so it reflects the current checks without
 * any caching.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PluginManager;
using SPACommon;

namespace SPA.ViewModel
{
    public class MissingAvailableCriteriaViewModel : DependencyObject
    {
        public static readonly DependencyProperty AvailableCriteriaProperty =
                DependencyProperty.Register("AvailableCriteria", typeof(ObservableCollection<BindableSPACriteria>),
                typeof(MissingAvailableCriteriaViewModel),
                new UIPropertyMetadata(null));
        public ObservableCollection<BindableSPACriteria> AvailableCriteria
        {
            get { return (ObservableCollection<BindableSPACriteria>)GetValue(AvailableCriteriaProperty); }
            set { SetValue(AvailableCriteriaProperty, value); }
        }

        public List<SPACommon.ISPACriteria> SelectedCriteria
        {
            // For example, with three listed items of which only the second is checked, this
            // returns a new list holding just that item's criterion.
            get { return AvailableCriteria.Where(p => p.IsSelected).Select(p => p.Criteria).ToList(); }
        }

        public ICommand CheckedCommand { get; set; }
        public ICommand CheckAllCommand { get; set; }
        public ICommand UncheckAllCommand { get; set; }

        private PluginLoader manager = new PluginLoader();

        public MissingAvailableCriteriaViewModel(List<string> availableCriteriaIds)
        {
            AvailableCriteria = new ObservableCollection<BindableSPACriteria>();
            CheckedCommand = new MissingAvailableCriteriaCheckedCommand(this);
            CheckAllCommand = new CheckAllAvailableCriteriaCommand(this);
            UncheckAllCommand = new UncheckAllAvailableCriteriaCommand(this);

            // A null or empty id list leaves AvailableCriteria empty but non-null, so
            // SelectedCriteria then returns an empty list.
            if (availableCriteriaIds != null && availableCriteriaIds.Count > 0)
            {
                List<ISPACriteria> plugins = SPAInternal.SPAPluginLoader.Instance.GetPluginList<ISPACriteria>
                    (typeof(ISPACriteria));
                // Filtering runs over the plug-ins, not the ids. An id with no matching plug-in
                // adds nothing, and a repeated id does not add the same plug-in twice. The result
                // is sorted by display name.
                List<ISPACriteria> availablePlugins = plugins.Where(p => availableCriteriaIds.Contains(p.id())).OrderBy(p => p.CriteriaName()).ToList();
                // Every item starts unchecked.
                availablePlugins.ForEach(p => AvailableCriteria.Add(new BindableSPACriteria() { Criteria = p, IsSelected = false }));
            }
        }
    }
}
