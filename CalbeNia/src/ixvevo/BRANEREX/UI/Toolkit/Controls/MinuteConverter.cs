/*
 * Shows the minute of a bound DateTime as two digits, so 5 becomes "05" and 42 stays "42".
 * ConvertBack gives null.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    [ValueConversion(typeof(int), typeof(string))]
    public class MinuteConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int minute = ((DateTime)value).Minute;
            return minute.ToString("0#");
        }

        public object ConvertBack(object value, Type typeTarget, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
