/*
 * Implements a clickable time picker: the hour, minute and AM/PM radio buttons each open one
 * shared popup spinner filled with the values for that part. A click commits any pending
 * selection, records which part is being edited in UpdateField, fills the spinner from Time and
 * opens the popup. When the popup closes, or another part is clicked first, UpdateTime turns the
 * spinner's selected index back into hours or minutes and writes a new Time. UpdateField and the
 * spinner selection are shared state and are cleared only after UpdateTime has read them.
 */
#pragma warning disable 1591

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ixvevo.BRANEREX.UI.Toolkit.Helpers;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    public partial class TimeSpinner : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Says which part of Time the open spinner edits; None means UpdateTime has nothing to
        /// commit.
        /// </summary>
        public enum IndexType
        {
            None,
            Hour,
            Minute,
            AMPM
        }

        /// <summary>
        /// Each value is used directly as a divisor and a multiplier of minutes, and each divides
        /// 60 evenly.
        /// </summary>
        public enum MinuteIncrements
        {
            One = 1,
            Five = 5,
            Ten = 10,
            Fifteen = 15
        }

        IndexType _updateField;
        #region Dependency Properties

        /// <summary>
        /// WPF evaluates this default once, at registration, so every instance without a set Time
        /// starts from that same moment.
        /// </summary>
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof(DateTime), typeof(TimeSpinner),
                                                                 new PropertyMetadata(DateTime.Now));

        public DateTime Time
        {
            get { return (DateTime)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); } 
        }

        public static readonly DependencyProperty MilitaryTimeProperty = DependencyProperty.Register("MilitaryTime", typeof(bool), typeof(TimeSpinner),
                                                                 new PropertyMetadata(false));

        public bool MilitaryTime
        {
            get { return (bool)GetValue(MilitaryTimeProperty); }
            set { SetValue(MilitaryTimeProperty, value); }
        }

        public static readonly DependencyProperty MinuteIncrementProperty = DependencyProperty.Register("MinuteIncrement", typeof(MinuteIncrements), typeof(TimeSpinner),
                                                                 new PropertyMetadata(MinuteIncrements.One));

        public MinuteIncrements MinuteIncrement
        {
            get { return (MinuteIncrements)GetValue(MinuteIncrementProperty); }
            set { SetValue(MinuteIncrementProperty, value); }
        }


        #endregion Dependency Properties

        /// <summary>
        /// Set by HandleSpinnerClick and read by UpdateTime to decide how the selected index is
        /// turned back into a time.
        /// </summary>
        public IndexType UpdateField
        {
            get { return _updateField; }
            set { _updateField = value; }
        }
        
        public TimeSpinner()
        {
            InitializeComponent();
            this.Loaded += TimeSpinner_Loaded;            
        }

        void TimeSpinner_Loaded(object sender, RoutedEventArgs e)
        {
            initSpinners();
        }
        #region Sinnipper Logic
        //Click was on some spinner
        public void HandleSpinnerClick(object sender, RoutedEventArgs e)
        {
            //this will handle the state of the current selection
            UpdateTime();

            //reset populator and spinner
            UpdateField = IndexType.None;
            // Clears the old list and index only after UpdateTime has read them; done before the
            // old index could be applied to a new list.
            Spinner.DomainValues.Clear();
            Spinner.SelectedIndex = -1;

            //setup the popolater, populate it, and set it to hte appropriate value
            RadioButton button = e.Source as RadioButton;

            if (button != null)
            {
                switch (button.Name)
                {
                    case "hourSpinner":
                        SpinnerPopupHolder.PlacementTarget = hourSpinner;
                        Spinner.Reset();
                        UpdateField = IndexType.Hour;
                        Spinner.DomainValues = GetHours();
                        Spinner.Wrap=true;

                        if (MilitaryTime)
                        {
                            Spinner.SelectedIndex = Time.Hour;
                        }
                        else
                        {
                            // Maps the hour onto the 0 to 11 indexes of the "1" to "12" list, for
                            // example hour 0 gives -1, then 23, then 11, which is "12", and hour
                            // 13 gives 0, which is "1".
                            int selectedI = Time.Hour - 1;
                            if (selectedI < 0) selectedI += 24;
                            Spinner.SelectedIndex = selectedI % 12;
                        }

                        SpinnerPopupHolder.IsOpen = true;
                        break;
                    case "minuteSpinner":
                        SpinnerPopupHolder.PlacementTarget = minuteSpinner;
                        Spinner.Reset();
                        UpdateField = IndexType.Minute;
                        Spinner.DomainValues = GetMinutes();
                        Spinner.Wrap = true;
                        // Integer division rounds down to the nearest listed step, for example
                        // minute 37 with a step of 15 gives index 2, which is "30".
                        Spinner.SelectedIndex = Time.Minute / (int)MinuteIncrement;
                        SpinnerPopupHolder.IsOpen = true;
                        break;                   
                    case "ampmSpinner":
                        SpinnerPopupHolder.PlacementTarget = ampmSpinner;
                        Spinner.Reset();
                        UpdateField = IndexType.AMPM;
                        Spinner.DomainValues = GetAmPm();
                        Spinner.Wrap=false;
                        // Index 0 is AM and 1 is PM, matching the order in GetAmPm.
                        if (Time.Hour < 12)
                            Spinner.SelectedIndex = 0;
                        else
                            Spinner.SelectedIndex = 1;
                        SpinnerPopupHolder.IsOpen = true;
                        break;                    
                }
            }
        }

        /// <summary>
        /// PlacementTarget is always one of the three radio buttons set in HandleSpinnerClick, so
        /// the cast holds after a click has opened the popup.
        /// </summary>
        public void HandledSpinnerPopupClosed(object sender, EventArgs e)
        {            
            ((RadioButton)SpinnerPopupHolder.PlacementTarget).IsChecked = false;

            // An index of -1 means HandleSpinnerClick has already committed and cleared the
            // selection, so there is nothing more to apply.
            if (Spinner.SelectedIndex != -1)
            {
                UpdateTime();

                //reset populator
                UpdateField = IndexType.None;
                Spinner.DomainValues.Clear();
                Spinner.SelectedIndex = -1;
            }
        }

        private void UpdateTime()
        {
            int selectedI = Spinner.SelectedIndex;
            int h, m, ampm;
            h = Time.Hour;
            m = Time.Minute;
            // 0 for AM and 1 for PM, the same values the AM/PM list uses.
            ampm = (h < 12) ? 0 : 1;

            switch (UpdateField)
            {
                case IndexType.Hour:
                    //update hour
                    if (MilitaryTime == true)
                    {
                        h = selectedI;
                    }
                    else
                    {
                        // Adds one, wraps "12" to 0 and shifts by 12 for PM, for example index 2
                        // ("3") in PM gives 3, then 15, that is 3 PM, and index 11 ("12") in AM
                        // gives 0, midnight.
                        h = selectedI;//1, 12
                        h = (h + 1) % 12; //12 is hour 0 of its half
                        h += (12 * ampm); //0, 12
                        
                    }
                    break;
                case IndexType.Minute:
                    //update minute
                    m = selectedI * (int)MinuteIncrement;
                    if (m > 60)
                    {
                        m = selectedI;
                    }
                    break;
                case IndexType.AMPM:
                    //update ampm
                    h = selectedI * 12 + h % 12;
                    break;
                default:
                case IndexType.None:
                    return;
            }
            try
            {
                // Only hour and minute carry over, and the date part becomes year 1; if the
                // constructor throws, Time is left unchanged.
                Time = new DateTime(1, 1, 1, h, m, 0);
            }
            catch (Exception)
            {
            }
        }

        private void initSpinners()
        {
            // Runs on Loaded; in 24-hour mode the AM/PM button is hidden and the minute button
            // takes the "RoundedRight" style, which FindResource must be able to find.
            if (MilitaryTime == true)
            {
                ampmSpinner.Visibility = Visibility.Collapsed;
                minuteSpinner.Style = this.FindResource("RoundedRight") as Style;
            }
        }

        private ObservableCollection<SpinnerItem> GetMinutes()
        {
            ObservableCollection<SpinnerItem> minutes = new ObservableCollection<SpinnerItem>();
            // Builds 60 / step items, for example six items "00" to "50" for a step of 10; the
            // item value is the index, not the minute.
            for (int i = 0; i < 60 / (int)MinuteIncrement; i++)
            {
                minutes.Add(new SpinnerItem((i * (int)MinuteIncrement).ToString("0" + "#"), i));
            }
            return minutes;
        }

        private ObservableCollection<SpinnerItem> GetHours()
        {
            ObservableCollection<SpinnerItem> hours = new ObservableCollection<SpinnerItem>();
            if (MilitaryTime)
            {
                for (int i = 0; i < 24; i++)
                {
                    // The "0#" format pads single digits, giving "00" to "23".
                    hours.Add(new SpinnerItem((i).ToString("0" + "#"), i));
                }
            }
            else
            {
                for (int i = 0; i < 12; i++)
                {
                    // Labels run "1" to "12" while values run 0 to 11, so value + 1 is the shown
                    // hour.
                    hours.Add(new SpinnerItem((i + 1).ToString(), i));
                }
            }
            return hours;
        }

        private ObservableCollection<SpinnerItem> GetAmPm()
        {
            return new ObservableCollection<SpinnerItem>() { new SpinnerItem("AM", 0), new SpinnerItem("PM", 1) };
        }
        #endregion
        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string property)
        {

            // Nothing is raised while no handler is attached.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

    }
}

#pragma warning restore 1591
