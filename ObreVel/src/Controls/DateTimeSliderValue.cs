/*
 * Item types for the slider's label strip. Each DateTimeSliderValue holds one label's time, pixel
 * width, left margin and alternating flag as dependency properties, so template bindings follow
 * DataPreparation's in-place updates. DateTimeSliderValues is the observable list that reports
 * added items.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace ObreVel.Controls
{
    public class DateTimeSliderValue : DependencyObject
    {
        public static DependencyProperty DateTimeProperty = DependencyProperty.Register("DateTime", typeof(DateTime), typeof(DateTimeSliderValue));
        public static DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(DateTimeSliderValue));
        public static DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(DateTimeSliderValue));
        /// <summary>
        /// Set by DateTimeSlider from the parity of the label's step, so adjacent labels alternate.
        /// </summary>
        public static DependencyProperty IsEvenProperty = DependencyProperty.Register("IsEven", typeof(bool), typeof(DateTimeSliderValue));

        public DateTime DateTime
        {
            get { return (DateTime)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public bool IsEven
        {
            get { return (bool)GetValue(IsEvenProperty); }
            set { SetValue(IsEvenProperty, value); }
        }
    }
}

namespace ObreVel.Controls
{
    public class DateTimeSliderValues : ObservableCollection<DateTimeSliderValue>
    {
    }
}
