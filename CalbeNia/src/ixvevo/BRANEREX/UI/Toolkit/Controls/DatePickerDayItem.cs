/*
 * A calendar day cell that holds a fixed date and three flags for being in range, in the current
 * month and selected. The flags are dependency properties, so styles and triggers can react to
 * them. The constructor sets all four values, and only the flags can change afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    public class DatePickerDayItem : ContentControl
    {
        /// <summary>
        /// This has no setter, so it keeps the date given at construction for the item's lifetime.
        /// </summary>
        private DateTime _date;
        public DateTime Date { get { return _date; } }

        public bool IsInRange
        {
            get { return (bool)GetValue(IsInRangeProperty); }
            set { SetValue(IsInRangeProperty, value); }
        }

        public bool IsInCurrentMonth
        {
            get { return (bool)GetValue(IsInCurrentMonthProperty); }
            set { SetValue(IsInCurrentMonthProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Each flag defaults to false, but the constructor always overwrites that default.
        /// </summary>
        public static readonly DependencyProperty IsInRangeProperty =
            DependencyProperty.Register("IsInRange", typeof(bool),
            typeof(DatePickerDayItem), new PropertyMetadata(false));

        public static readonly DependencyProperty IsInCurrentMonthProperty =
            DependencyProperty.Register("IsInCurrentMonth", typeof(bool),
            typeof(DatePickerDayItem), new PropertyMetadata(false));

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool),
            typeof(DatePickerDayItem), new PropertyMetadata(false));

        public DatePickerDayItem(DateTime date, bool isInSelectedRange,
            bool isInCurrentMonth, bool isSelected)
        {
            _date = date;
            // The isInSelectedRange argument is stored under the shorter name IsInRange.
            IsInRange = isInSelectedRange;
            IsInCurrentMonth = isInCurrentMonth;
            IsSelected = isSelected;
        }
    }
}
