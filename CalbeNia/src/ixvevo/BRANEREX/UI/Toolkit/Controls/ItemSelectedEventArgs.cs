/*
 * Routed event data carrying the selected item, set once in the constructor together with the
 * routed event and read-only afterwards.
 */
using System.Windows;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    public class ItemSelectedEventArgs : RoutedEventArgs
    {
        private object _selectedItem;

        public object SelectedItem
        {
            get { return _selectedItem; }
        }

        public ItemSelectedEventArgs(RoutedEvent id, object selectedItem)
        {
            this.RoutedEvent = id;
            _selectedItem = selectedItem;
        }
    }
}
