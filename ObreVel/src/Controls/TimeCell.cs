/*
 * Describes one cell of the program guide's time ruler as dependency properties, so templates can
 * bind its width, margin, time text and even/odd flag and see changes. The values are only stored
 * here and are filled in by whatever builds the ruler.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObreVel.Controls
{
    public class TimeCell : DependencyObject
    {
        /// <summary>
        /// Registered without metadata, so each value starts at its type default: width 0, a zero
        /// thickness, null text and false.
        /// </summary>
        public static DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(TimeCell));
        public static DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(TimeCell));
        public static DependencyProperty GMTDateTimeProperty = DependencyProperty.Register("GMTDateTime", typeof(string), typeof(TimeCell));
        public static DependencyProperty IsEvenProperty = DependencyProperty.Register("IsEven", typeof(bool), typeof(TimeCell));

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

        public string GMTDateTime
        {
            get { return (string)GetValue(GMTDateTimeProperty); }
            set { SetValue(GMTDateTimeProperty, value); }
        }

        public bool IsEven
        {
            get { return (bool)GetValue(IsEvenProperty); }
            set { SetValue(IsEvenProperty, value); }
        }
    }
}
