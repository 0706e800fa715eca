/*
 * Converts a width into a length that shrinks as the width grows. It divides a base of 1024, or
 * the parameter parsed as an integer, by the width's ratio to 660.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using ObreVel.Utilities;

namespace ObreVel.Converters
{
    [ValueConversion(typeof(double), typeof(double))]
    public class StretchproofConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                      object parameter, CultureInfo culture)
        {
            double prevHeight = 660;
            double prevWidth = (double)value;
            double normalHeight = 1024;
            if (parameter != null)
                normalHeight = DataHelpers.ParseInt(parameter);

            double retValue = prevWidth;
            double prevRatio = prevWidth / prevHeight;
            // Example: a width of 1320 gives a ratio of 2, and 1024 / 2 = 512. A zero width skips
            // the division and returns 0.
            if (prevRatio != 0)
                retValue = normalHeight / prevRatio;

            return retValue;
        }

        public object ConvertBack(object value, Type targetType,
                   object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
