/*
 * A WPF control holds a begin date and an end date, each edited in its own popup that is anchored
 * to a panel. Opening a popup calls Init on its picker, and the popup's Closed handler calls
 * Uninit, so these two calls pair up. Both date properties swap the DateTime default (year 1) for
 * today's date. A one-way converter shows dates as short strings, and a routed event args type
 * carries a re-selected item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Globalization;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    /// <summary>
    /// Interaction logic for RangePicker.xaml
    /// </summary>
    public partial class RangePicker : UserControl
    {
        /// <summary>
        /// The default DateTime.Today is read once, when the type is initialized, so every instance
        /// defaults to that same day.
        /// </summary>
        public static readonly DependencyProperty BeginDateProperty =
            DependencyProperty.Register("BeginDate", typeof(DateTime), typeof(RangePicker),
            new PropertyMetadata(DateTime.Today, OnBeginDateChanged));
        public static readonly DependencyProperty EndDateProperty =
            DependencyProperty.Register("EndDate", typeof(DateTime), typeof(RangePicker),
            new PropertyMetadata(DateTime.Today, OnEndDateChanged));

        public RangePicker()
        {
            this.InitializeComponent();

            // Named elements exist only after InitializeComponent, so the popup anchors can be set
            // only from here on.
            BeginDatePopup.PlacementTarget = BeginSP;
            EndDatePopup.PlacementTarget = EndSP;
        }

        // EventHandlers
        private void HandleShowStartDatePicker(object sender, EventArgs e)
        {
            BeginDatePopup.IsOpen = true;
            // The popup is opened first, and Init is then called on its picker.
            BeginDatePicker.Init();
        }
        private void HandleShowEndDatePicker(object sender, EventArgs e)
        {
            EndDatePopup.IsOpen = true;
            EndDatePicker.Init();
        }
        public void HandleBeginDatePopupClosed(object sender, EventArgs e)
        {
            // This runs however the popup closes, so Uninit always follows the Init from the
            // matching show handler.
            BeginDatePicker.Uninit();
        }
        public void HandleEndDatePopupClosed(object sender, EventArgs e)
        {
            EndDatePicker.Uninit();
        }
        public void HandleBeginPickerClose(object sender, RoutedEventArgs e)
        {
            // This only hides the popup and does not call Uninit itself.
            BeginDatePopup.IsOpen = false;
        }
        public void HandleEndPickerClose(object sender, RoutedEventArgs e)
        {
            EndDatePopup.IsOpen = false;
        }

        // DataDependencies
        public DateTime BeginDate
        {
            get { return ((DateTime)this.GetValue(BeginDateProperty)); }
            set
            {
                this.SetValue(BeginDateProperty, value);
            }
        }
        private static void OnBeginDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangePicker rp = (d as RangePicker);
            // A value of new DateTime(1, 1, 1) is what an unset DateTime gives you. The setter
            // replaces it with today, which runs this callback once more with a non-minimum value,
            // and then it stops.
            if (rp.BeginDate.Equals(new DateTime(1, 1, 1)))
            {
                rp.BeginDate = DateTime.Today;
            }
        }
        public DateTime EndDate
        {
            get { return ((DateTime)this.GetValue(EndDateProperty)); }
            set
            {
                this.SetValue(EndDateProperty, value);
            }
        }
        private static void OnEndDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangePicker rp = (d as RangePicker);
            if (rp.EndDate.Equals(new DateTime(1, 1, 1)))
            {
                rp.EndDate = DateTime.Today;
            }
        }
    }

    // Value converter
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class MakeDatePretty : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the value is null or not a DateTime. The text is
            // formatted with the current thread culture, not the culture parameter.
            return (((DateTime)value).ToShortDateString());
        }
        public object ConvertBack(object value, Type typeTarget,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is one-way, so edited text is never parsed back into a date.
            return (null);
        }
    }

    public class ItemReSelectedEventArgs : RoutedEventArgs
    {
        private object _reSelectedItem;
        public object ReSelectedItem
        {
            get { return _reSelectedItem; }
        }
        /// <summary>
        /// Setting RoutedEvent lets these args be raised directly with RaiseEvent.
        /// </summary>
        public ItemReSelectedEventArgs(RoutedEvent id, object reSelectedItem)
        {
            RoutedEvent = id;
            _reSelectedItem = reSelectedItem;
        }
    }
}
