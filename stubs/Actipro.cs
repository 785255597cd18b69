// Stand-in for Actipro's WPF controls (not available here): a date picker with a Value property
// on WPF's DatePicker, and a property grid that is a plain, empty control.
using System;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/propgrid", "ActiproSoftware.Windows.Controls.PropertyGrid")]

namespace ActiproSoftware.Windows.Controls.Calendar
{
    /// <summary>A date picker whose Value is the selected date.</summary>
    public class DateTimePicker : DatePicker
    {
        /// <summary>The selected date, or null when none (SelectedDate).</summary>
        public DateTime? Value
        {
            get { return SelectedDate; }
            set { SelectedDate = value; }
        }
    }
}

namespace ActiproSoftware.Windows.Controls.PropertyGrid
{
    /// <summary>A plain control; it shows no properties.</summary>
    public class PropertyGrid : Control
    {
    }
}
