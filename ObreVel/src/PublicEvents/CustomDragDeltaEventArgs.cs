/*
 * Carries horizontal and vertical drag offsets as public fields on a routed event.
 */
using System.Windows;

namespace ObreVel.PublicEvents
{
    public class CustomDragDeltaEventArgs : RoutedEventArgs
    {
        public double horizontalChange;
        public double verticalChange;

        public CustomDragDeltaEventArgs()
        {
        }
    }
}
