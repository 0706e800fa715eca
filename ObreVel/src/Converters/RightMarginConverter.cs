/*
 * Converts a width into a Thickness whose right margin is that width plus 45 pixels, with the
 * other sides zero; e.g. 100 gives a right margin of 145. The value must be a boxed double, or the
 * cast throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ObreVel.Converters
{            
    #region Right Margin Converter

        [ValueConversion(typeof(object), typeof(String))]
        public class RightMarginConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The margin has a size of 45[px] + the item width.                
                double itemWidth = (double)value;

                return new Thickness(0, 0, itemWidth + 45, 0);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Only one-way bindings are supported; converting back always throws.
                throw new NotSupportedException();
            }
        }

    #endregion Right Margin Converter
}
