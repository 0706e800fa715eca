/*
 * One channel of the program guide with its programs in start order. A channel of the guide
 * service is keyed by its station id (ChannelID) and its number on the lineup; a non-EPG
 * favourite channel (EPGDirectory.ParseNonEPGFavChannelData) by ChannelID_Number_FavId.
 * EPGControl lays out copies of the channels it shows; a copy points at its channel through
 * EPGChannelDataProvider, which takes a tick of the copy's IsFavorite.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace ObreVel.Core
{
    public class EPGChannel : DependencyObject
    {
        public static DependencyProperty CallSignProperty = DependencyProperty.Register("CallSign", typeof(string), typeof(EPGChannel));
        public static DependencyProperty ChannelNumberProperty = DependencyProperty.Register("ChannelNumber", typeof(string), typeof(EPGChannel));
        public static DependencyProperty StationNameProperty = DependencyProperty.Register("StationName", typeof(string), typeof(EPGChannel));
        public static DependencyProperty NetworkProperty = DependencyProperty.Register("Network", typeof(string), typeof(EPGChannel));
        public static DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(EPGChannel), new PropertyMetadata(""));
        public static DependencyProperty LogoURLProperty = DependencyProperty.Register("LogoURL", typeof(string), typeof(EPGChannel));
        public static DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(EPGChannel));
        public static DependencyProperty IsFavoriteProperty = DependencyProperty.Register("IsFavorite", typeof(bool), typeof(EPGChannel), new PropertyMetadata(false, IsFavoriteChangedCallback));
        public static DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(EPGChannel));

        /// <summary>
        /// Registered on first use, as EPGProgram's margins are: Visibility lives in
        /// PresentationCore.
        /// </summary>
        private static class Layout
        {
            public static DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(EPGChannel));
        }

        private ObservableCollection<EPGProgram> _programs = new ObservableCollection<EPGProgram>();

        public EPGChannel()
        {
            ActualProgramCount = -1;
        }

        public string ChannelID { get; set; }

        /// <summary>
        /// The key of the channel in an EPG favourite group: station id and number.
        /// </summary>
        public string ChannelID_Number
        {
            get { return ChannelID + "_" + ChannelNumber; }
        }

        public string ChannelID_Number_FavId { get; set; }

        public EPGChannel EPGChannelDataProvider { get; set; }

        /// <summary>
        /// How many programs of EPGProgramCollection a laid out copy shows; -1 (all) for a
        /// channel of the guide.
        /// </summary>
        public int ActualProgramCount { get; set; }

        public ObservableCollection<EPGProgram> EPGProgramCollection
        {
            get { return _programs; }
        }

        public string CallSign
        {
            get { return (string)GetValue(CallSignProperty); }
            set { SetValue(CallSignProperty, value); }
        }

        /// <summary>
        /// A number, or major.minor for a digital channel.
        /// </summary>
        public string ChannelNumber
        {
            get { return (string)GetValue(ChannelNumberProperty); }
            set { SetValue(ChannelNumberProperty, value); }
        }

        public string StationName
        {
            get { return (string)GetValue(StationNameProperty); }
            set { SetValue(StationNameProperty, value); }
        }

        public string Network
        {
            get { return (string)GetValue(NetworkProperty); }
            set { SetValue(NetworkProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public string LogoURL
        {
            get { return (string)GetValue(LogoURLProperty); }
            set { SetValue(LogoURLProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        public bool IsFavorite
        {
            get { return (bool)GetValue(IsFavoriteProperty); }
            set { SetValue(IsFavoriteProperty, value); }
        }

        private static void IsFavoriteChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EPGChannel channel = ((EPGChannel)d).EPGChannelDataProvider;
            if (channel != null)
                channel.IsFavorite = (bool)e.NewValue;
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(Layout.VisibilityProperty); }
            set { SetValue(Layout.VisibilityProperty, value); }
        }

        /// <summary>
        /// Reads the channel line (station id, number, call sign, station name, network, logo
        /// address and the count of programs, split by EPG_DATA_DELIMITER), then that many
        /// program lines (EPGProgram.Load).
        /// </summary>
        public void Load(StreamReader reader)
        {
            string[] fields = reader.ReadLine().Split(DefinedValues.EPG_DATA_DELIMITER);
            ChannelID = fields[0];
            ChannelNumber = fields[1];
            CallSign = fields[2];
            StationName = fields[3];
            Network = fields[4];
            LogoURL = fields[5];
            int count = Convert.ToInt32(fields[6]);
            for (int i = 0; i < count; i++)
            {
                EPGProgram program = new EPGProgram();
                program.Load(reader.ReadLine(), this);
                AddProgram(program);
            }
        }

        /// <summary>
        /// Takes the programs of the same channel loaded from another lineup or day that this
        /// one lacks (by start time).
        /// </summary>
        public void AppendData(EPGChannel other)
        {
            foreach (EPGProgram program in other.EPGProgramCollection)
            {
                program.Owner = this;
                AddProgram(program);
            }
        }

        /// <summary>
        /// Keeps the programs in start order, as EPGControl's binary search needs; a program
        /// starting when one already does is left out.
        /// </summary>
        private void AddProgram(EPGProgram program)
        {
            int index = _programs.Count;
            while (index > 0 && _programs[index - 1].GMTStartDateTime > program.GMTStartDateTime)
            {
                index--;
            }
            if (index == 0 || _programs[index - 1].GMTStartDateTime != program.GMTStartDateTime)
            {
                _programs.Insert(index, program);
            }
        }
    }
}
