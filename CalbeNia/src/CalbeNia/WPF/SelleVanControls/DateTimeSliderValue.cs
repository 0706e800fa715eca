/*
 * Holds one slot of the DateTimeSlider time line as dependency properties, so bindings see the
 * in-place updates that DataPreparation makes. Each slot carries its start time, its pixel width,
 * the row offset held by the first slot, and an even/odd flag for alternating styling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace CalbeNia.WPF.SelleVanControls
{
    public class DateTimeSliderValue : DependencyObject
    {
        #region Public properties

        /// <summary>
        /// Start of the slot, a multiple of the slider's ValueFrequency in ticks.
        /// </summary>
        public static DependencyProperty DateTimeProperty = DependencyProperty.Register("DateTime", typeof(DateTime), typeof(DateTimeSliderValue));
        public DateTime DateTime
        {
            get
            {
                return (DateTime)GetValue(DateTimeProperty);
            }
            set
            {
                SetValue(DateTimeProperty, value);
            }
        }

        public static DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(DateTimeSliderValue));
        public double Width
        {
            get
            {
                return (double)GetValue(WidthProperty);
            }
            set
            {
                SetValue(WidthProperty, value);
            }
        }

        /// <summary>
        /// Only Left is ever set, and only on the first slot; the others get a default Thickness.
        /// </summary>
        public static DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(DateTimeSliderValue));
        public Thickness Margin
        {
            get
            {
                return (Thickness)GetValue(MarginProperty);
            }
            set
            {
                SetValue(MarginProperty, value);
            }
        }

        /// <summary>
        /// Parity of the slot's absolute number, not of its list position.
        /// </summary>
        public static DependencyProperty IsEvenProperty = DependencyProperty.Register("IsEven", typeof(bool), typeof(DateTimeSliderValue));
        public bool IsEven
        {
            get
            {
                return (bool)GetValue(IsEvenProperty);
            }
            set
            {
                SetValue(IsEvenProperty, value);
            }
        }

        #endregion
    }
}
