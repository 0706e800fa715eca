/*
 * Converts a bound streaming-box item into a Boolean for XAML. The result is true only when the
 * item is the CurrentIxdarel of the directory stored in application resources under
 * "IxdarelDirectory". The conversion runs one way only.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Net.NetworkInformation;
using System.Globalization;
using System.Security.Cryptography;
using System.Windows;

using ObreVel;
using ObreVel.Pages;
using ObreVel.Utilities;
using ObreVel.Core;
using ObreVel.Managers;



namespace ObreVel.Converters
{
    [ValueConversion(typeof(Boolean), typeof(IxdarelXAML))]
    public class IsThisCurrentIxdarel : IValueConverter
    {       
        public Object Convert(Object value, Type targetType, Object parameter,  System.Globalization.CultureInfo culture)
        {
            Boolean retVal = false;
            
            // The directory is read on every call, so a bound marker changes only when the binding
            // re-evaluates.
            SlingDirectoryXAML directory = (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];
            if (directory.CurrentIxdarel == (IxdarelXAML)value)
            {
                retVal = true;
            }

            return retVal;
        }


        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting a Boolean back into a box is not supported, so a two-way binding throws
            // here.
            throw new System.Exception("The method or operation is not implemented.");
        }     
    }
}
