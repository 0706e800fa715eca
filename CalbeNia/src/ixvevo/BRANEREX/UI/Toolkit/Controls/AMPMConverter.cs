/*
 * Turns a bound DateTime into "AM" when its hour is 0 to 11 and "PM" when it is 12 to 23.
 * ConvertBack gives null, so nothing flows back to the source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    [ValueConversion(typeof(int), typeof(string))]
    public class AMPMConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (((DateTime)value).Hour < 12)
                return "AM";
            else
                return "PM";
        }

        public object ConvertBack(object value, Type typeTarget, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
