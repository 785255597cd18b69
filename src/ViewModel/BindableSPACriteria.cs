/*
 * Wraps a plug-in criterion together with a selection flag, so a checkable list can bind to it.
 * The setters for Criteria and IsSelected raise PropertyChanged.
 */
using System.ComponentModel;

using SPACommon;

namespace SPA.ViewModel
{
    public class BindableSPACriteria : INotifyPropertyChanged
    {
        private ISPACriteria criteria;
        private bool isSelected;


        public ISPACriteria Criteria
        {
            get { return criteria; }
            set { criteria = value; DoPropertyChanged("Criteria"); }
        }
        /// <summary>
        /// The plug-in's name, as a property a binding can read.
        /// </summary>
        public string CriteriaName
        {
            // This calls into the wrapped criterion on every read, so Criteria must be set before
            // a binding reads this property.
            get { return criteria.CriteriaName(); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; DoPropertyChanged("IsSelected"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void DoPropertyChanged(string name)
        {
            // When there are no subscribers, the event is null, and raising a change does nothing.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
