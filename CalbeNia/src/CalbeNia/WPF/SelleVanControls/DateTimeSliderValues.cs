/*
 * Observable collection that DateTimeSlider grows and updates in place, so bound item views
 * refresh without the collection being replaced.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace CalbeNia.WPF.SelleVanControls
{
    public class DateTimeSliderValues : ObservableCollection<DateTimeSliderValue>
    {
        public DateTimeSliderValues()
        {
        }
    }
}
