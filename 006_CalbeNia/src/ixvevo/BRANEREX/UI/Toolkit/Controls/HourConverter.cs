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
                int anotherHour = hour - 1;
                if (anotherHour < 0)
                    anotherHour += 24;
                return ((anotherHour % 12) + 1).ToString();
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
