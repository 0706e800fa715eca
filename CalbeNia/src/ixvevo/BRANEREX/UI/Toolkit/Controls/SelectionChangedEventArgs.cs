/*
 * Routed event data for DirectManipulationListSelector.SelectionChanged: the selected item and the
 * kind of input that changed the selection. This type hides WPF's SelectionChangedEventArgs inside
 * this namespace.
 */
using System.Windows;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    /// <summary>
    /// Undefined is the default: a change made from code rather than by the mouse.
    /// </summary>
    public enum UserInputType
    {
        Undefined,
        MouseWheel,
        MouseLeftButtonUp
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        private object _selectedItem;
        private UserInputType _userInputType;

        public object SelectedItem
        {
            get { return _selectedItem; }
        }

        public UserInputType UserInputType
        {
            get { return _userInputType; }
        }

        public SelectionChangedEventArgs(RoutedEvent id, object selectedItem, UserInputType userInputType)
        {
            this.RoutedEvent = id;
            _selectedItem = selectedItem;
            _userInputType = userInputType;
        }
    }
}
