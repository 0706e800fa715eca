/*
 * Formats the hour of the DateTime in values[0] as text. The bool in values[1] picks the form:
 * 24-hour, padded to two digits such as "07", or 12-hour, from 1 to 12.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    public class HourConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            int hour = ((DateTime)values[0]).Hour;
            bool isTwentyFour = (bool)values[1];

            if (isTwentyFour)
                return hour.ToString("0#");
            else
            {
                // Shifting down one, wrapping, then adding one back makes midnight read 12. Hour 0
                // gives -1, then 23, 23 % 12 = 11, then 12. Hour 13 gives 12, then 0, then 1.
                int previousHour = hour - 1;
                if (previousHour < 0)
                    previousHour += 24;
                return ((previousHour % 12) + 1).ToString();
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
