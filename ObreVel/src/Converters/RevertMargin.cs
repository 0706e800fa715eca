/*
 * Binding converter that turns a margin's left offset into a compensating one: a negative left
 * offset yields a left margin of the same size, and anything else yields no margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace ObreVel.Converters
{
    [ValueConversion(typeof(Thickness), typeof(Thickness))]
    public class RevertMargin : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Thickness retMargin;
             double margin = ((Thickness)value).Left;
             // Example: left -30 gives Thickness(30,0,0,0), while left 12 or 0 gives all zeros.
             // The other three sides of the input are ignored.
             if (margin > 0)
                 retMargin = new Thickness(0, 0, 0, 0);
             else
                 retMargin = new Thickness(-margin, 0, 0, 0);
             return retMargin;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
           throw new Exception("The method or operation is not implemented.");
        }
    }
}
