/*
 * Describes one day of the program guide's day ruler as bindable dependency properties: display
 * name, width, date, and flags for even/odd shading, highlight, selection and checked state. Each
 * CLR property only wraps GetValue and SetValue, so bindings and styles see every change made
 * through it. TotalDays is kept apart as a plain field.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObreVel.Controls
{
    public class WeekDay : DependencyObject
    {
        /// <summary>
        /// No metadata is given, so the flags start false, Name starts null, Width starts at 0 and
        /// Date starts at DateTime.MinValue.
        /// </summary>
        public static DependencyProperty IsEvenProperty = DependencyProperty.Register("IsEven", typeof(bool), typeof(WeekDay));
        public static DependencyProperty HighlightProperty = DependencyProperty.Register("Highlight", typeof(bool), typeof(WeekDay));
        public static DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(WeekDay));
        public static DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(WeekDay));
        public static DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(WeekDay));
        public static DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(WeekDay));
        public static DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(DateTime), typeof(WeekDay));

        /// <summary>
        /// A plain public field, not a dependency property, so bindings can't observe changes to
        /// it. Nothing in this type reads or sets it.
        /// </summary>
        public long TotalDays;

        public bool IsEven
        {
            get { return (bool)GetValue(IsEvenProperty); }
            set { SetValue(IsEvenProperty, value); }
        }

        public bool Highlight
        {
            get { return (bool)GetValue(HighlightProperty); }
            set { SetValue(HighlightProperty, value); }
        }

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public DateTime Date
        {
            get { return (DateTime)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }
    }
}
