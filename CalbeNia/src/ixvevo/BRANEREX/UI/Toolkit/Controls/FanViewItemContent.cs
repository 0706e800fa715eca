/*
 * A content control that holds a date string and raises PropertyChanged whenever Date is assigned,
 * so bindings to Date refresh when the label changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    public class FanViewItemContent : ContentControl, INotifyPropertyChanged

    {
        private string _date;
        public string Date
        {
            get { return _date; }
            set
            {
                // The notification fires on every assignment, even when the new value equals the
                // old one.
                _date = value;
                this.NotifyPropertyChanged("Date");
            }
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String property)
        {
            // With no subscribers the event is null, so the raise is skipped.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }

}
