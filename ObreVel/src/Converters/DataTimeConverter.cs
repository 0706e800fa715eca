/*
 * Formats one chosen part of a DateTime as text for WPF bindings. Convert unboxes the bound value
 * and passes the converter parameter, as a string, to the static DateTimeToString. That method
 * picks the part by an exact, case-sensitive name, and code can also call it directly. Conversion
 * works one way only.
 */
namespace ObreVel.Converters
{
    using System;
    using System.Windows.Data;
    using ObreVel.Utilities;

    /// <summary>
    /// DataTimeConverter
    /// </summary>
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class DataTimeConverter : IValueConverter
    {
        #region Methods

        /// <summary>
        /// DateTimeToString
        /// </summary>
        /// <returns>string</returns>
        /// <param name="dateTime">DateTime</param>
        /// <param name="parameter">string</param>
        public static string DateTimeToString(DateTime dateTime, string parameter)
        {
            // This stays the result when parameter matches no case, including when it is null,
            // because a switch on a null string takes no case.
            string val = "";
            switch (parameter)
            {
                case "Millisecond":
                    // Milliseconds are written as a plain number, so 7 gives "7". Second, Minute
                    // and Hour go through DateTimeUtils.FormatTime instead.
                    val = dateTime.Millisecond.ToString();
                    break;
                case "Second":
                    val = DateTimeUtils.FormatTime(dateTime.Second);
                    break;
                case "Minute":
                    val = DateTimeUtils.FormatTime(dateTime.Minute);
                    break;
                case "Hour":
                    val = DateTimeUtils.FormatTime(dateTime.Hour);
                    break;
                case "Day":
                    val = dateTime.Day.ToString();
                    break;
                case "Month":
                    val = dateTime.Month.ToString();
                    break;
                case "MonthName":
                    int month = dateTime.Month;
                    string[] monthNames = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
                    // Month runs from 1 to 12, so subtracting one gives an index from 0 to 11. For
                    // example, March is 3 and selects monthNames[2]. The names are fixed English
                    // whatever the culture.
                    val = monthNames[month - 1];
                    break;
                case "Year":
                    val = dateTime.Year.ToString();
                    break;
                case "DayOfWeek":
                    // This is the enum name, so it is always English, for example "Monday".
                    val = dateTime.DayOfWeek.ToString();
                    break;
                case "DayOfYear":
                    val = dateTime.DayOfYear.ToString();
                    break;
                case "LongDateString":
                    // These four cases use the current thread culture, not the culture argument
                    // passed to Convert.
                    val = dateTime.ToLongDateString();
                    break;
                case "LongTimeString":
                    val = dateTime.ToLongTimeString();
                    break;
                case "ShortDateString":
                    val = dateTime.ToShortDateString();
                    break;
                case "ShortTimeString":
                    val = dateTime.ToShortTimeString();
                    break;
            }
            return val;
        }

        /// <summary>
        /// Convert
        /// </summary>
        /// <returns>object</returns>
        /// <param name="value">object</param>
        /// <param name="targetType">Type</param>
        /// <param name="parameter">object</param>
        /// <param name="culture">System.Globalization.CultureInfo</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a DateTime makes the cast throw. A parameter that is not a
            // string becomes null through as and gives the unmatched result.
            return DateTimeToString((DateTime)value, parameter as string);
        }

        /// <summary>
        /// ConvertBack
        /// </summary>
        /// <exception cref="System.Exception">System.Exception</exception>
        /// <returns>object</returns>
        /// <param name="value">object</param>
        /// <param name="targetType">Type</param>
        /// <param name="parameter">object</param>
        /// <param name="culture">System.Globalization.CultureInfo</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This always throws, so bindings that use this converter must be one-way.
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
