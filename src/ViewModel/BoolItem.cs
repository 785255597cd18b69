/*
 * Holds a named boolean value as a plain, settable pair of properties.
 */
using System.Windows;

namespace SPA.ViewModel
{
    public class BoolItem
    {
        public string Name { get; set; }
        public bool Value { get; set; }
    }
}
