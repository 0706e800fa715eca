/*
 * Multi-value converter that returns the first bound string, or an empty string when it equals the
 * second, so identical name and description text is shown once.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using SlingSDK.Core;



namespace ObreVel.Converters
{
    public class CompareProgramNameDescription : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Any count other than two yields "". A null or non-string name ends in the catch
                // and also yields "". A null description makes CompareTo return a positive value,
                // so the name is kept.
                if (values != null && values.Length == 2)
                {
                    string name = (string)values[0];
                    string description = (string)values[1];

                    if (name.CompareTo(description) == 0)
                    {
                        name = "";
                    }
                    return name;
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
