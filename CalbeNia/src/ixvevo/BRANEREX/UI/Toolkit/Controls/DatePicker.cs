/*
 * Month calendar shown in RangePicker's popups: Init fills six weeks of DatePickerDayItem cells
 * around the month of SelectedDate, starting on a Sunday; clicking a cell sets SelectedDate and
 * raises Close. Days of the next or previous month can be picked too, and the next Init then shows
 * their month. Uninit drops the cells.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    public class DatePicker : Border
    {
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate", typeof(DateTime), typeof(DatePicker),
            new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly RoutedEvent CloseEvent = EventManager.RegisterRoutedEvent(
            "Close", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DatePicker));

        private UniformGrid _days;

        public DatePicker()
        {
            _days = new UniformGrid();
            _days.Columns = 7;
            Child = _days;
            Background = Brushes.White;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
        }

        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public event RoutedEventHandler Close
        {
            add { AddHandler(CloseEvent, value); }
            remove { RemoveHandler(CloseEvent, value); }
        }

        public void Init()
        {
            _days.Children.Clear();
            DateTime selected = SelectedDate.Date;
            DateTime first = new DateTime(selected.Year, selected.Month, 1);
            DateTime day = first.AddDays(-(int)first.DayOfWeek);
            for (int i = 0; i < 42; i++, day = day.AddDays(1))
            {
                DatePickerDayItem item = new DatePickerDayItem(day, false, day.Month == first.Month, day == selected);
                item.Content = day.Day.ToString();
                item.HorizontalAlignment = HorizontalAlignment.Center;
                if (item.IsSelected)
                    item.FontWeight = FontWeights.Bold;
                if (!item.IsInCurrentMonth)
                    item.Opacity = 0.5;
                // The transparent cell around the day takes the clicks on its whole area.
                Border cell = new Border();
                cell.Background = Brushes.Transparent;
                cell.Padding = new Thickness(4);
                cell.Child = item;
                cell.MouseLeftButtonUp += DayCell_MouseLeftButtonUp;
                _days.Children.Add(cell);
            }
        }

        public void Uninit()
        {
            _days.Children.Clear();
        }

        private void DayCell_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectedDate = ((DatePickerDayItem)((Border)sender).Child).Date;
            RaiseEvent(new RoutedEventArgs(CloseEvent, this));
        }
    }
}
