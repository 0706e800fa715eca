/*
 * One program of the program guide: what the guide service gives (episode id, title,
 * description, start and length in minutes) and what EPGControl sets on the copies it lays out
 * (width, margins, borders, selection). GMTStart keeps the start as the service wrote it (UTC);
 * GMTStartDateTime and GMTEndDateTime are that time on the local clock, since the guide compares
 * them with DateTime.Now.
 */
using System;
using System.Globalization;
using System.Windows;

namespace ObreVel.Core
{
    public class EPGProgram : DependencyObject
    {
        public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(EPGProgram));
        public static DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(EPGProgram));
        public static DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(int), typeof(EPGProgram));
        public static DependencyProperty GMTStartDateTimeProperty = DependencyProperty.Register("GMTStartDateTime", typeof(DateTime), typeof(EPGProgram));
        public static DependencyProperty GMTEndDateTimeProperty = DependencyProperty.Register("GMTEndDateTime", typeof(DateTime), typeof(EPGProgram));
        public static DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(EPGProgram));
        public static DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(EPGProgram));
        public static DependencyProperty IsCanWatchProperty = DependencyProperty.Register("IsCanWatch", typeof(bool), typeof(EPGProgram));
        public static DependencyProperty IsLeftBorderProperty = DependencyProperty.Register("IsLeftBorder", typeof(bool), typeof(EPGProgram));
        public static DependencyProperty IsRightBorderProperty = DependencyProperty.Register("IsRightBorder", typeof(bool), typeof(EPGProgram));

        /// <summary>
        /// The margins are registered on first use rather than with the others: Thickness lives
        /// in PresentationFramework, and this way a program can be loaded where only WindowsBase
        /// is (the tests under Mono). EPGControl sets them before anything binds them.
        /// </summary>
        private static class Layout
        {
            public static DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(EPGProgram));
            public static DependencyProperty RightMarginProperty = DependencyProperty.Register("RightMargin", typeof(Thickness), typeof(EPGProgram));
        }

        public string EpisodeId { get; set; }

        public string GMTStart { get; set; }

        /// <summary>
        /// The channel the program is on; for a laid out copy, the laid out copy of the channel.
        /// </summary>
        public EPGChannel Owner { get; set; }

        /// <summary>
        /// For a laid out copy, the program of the guide it shows; null for an empty cell.
        /// </summary>
        public EPGProgram DataProvider { get; set; }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// The length in minutes.
        /// </summary>
        public int Duration
        {
            get { return (int)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public DateTime GMTStartDateTime
        {
            get { return (DateTime)GetValue(GMTStartDateTimeProperty); }
            set { SetValue(GMTStartDateTimeProperty, value); }
        }

        public DateTime GMTEndDateTime
        {
            get { return (DateTime)GetValue(GMTEndDateTimeProperty); }
            set { SetValue(GMTEndDateTimeProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// True while the program is on the air, so that tuning to it shows it.
        /// </summary>
        public bool IsCanWatch
        {
            get { return (bool)GetValue(IsCanWatchProperty); }
            set { SetValue(IsCanWatchProperty, value); }
        }

        public bool IsLeftBorder
        {
            get { return (bool)GetValue(IsLeftBorderProperty); }
            set { SetValue(IsLeftBorderProperty, value); }
        }

        public bool IsRightBorder
        {
            get { return (bool)GetValue(IsRightBorderProperty); }
            set { SetValue(IsRightBorderProperty, value); }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(Layout.MarginProperty); }
            set { SetValue(Layout.MarginProperty, value); }
        }

        public Thickness RightMargin
        {
            get { return (Thickness)GetValue(Layout.RightMarginProperty); }
            set { SetValue(Layout.RightMarginProperty, value); }
        }

        /// <summary>
        /// Reads one program line: start (UTC, as yyyy-MM-ddTHH:mm:ssZ), minutes, episode id,
        /// title and description, split by EPG_DATA_DELIMITER.
        /// </summary>
        public void Load(string line, EPGChannel owner)
        {
            string[] fields = line.Split(DefinedValues.EPG_DATA_DELIMITER);
            GMTStart = fields[0];
            Duration = Convert.ToInt32(fields[1]);
            EpisodeId = fields[2];
            Title = fields[3];
            Description = fields[4];
            GMTStartDateTime = DateTime.Parse(GMTStart, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal).ToLocalTime();
            GMTEndDateTime = GMTStartDateTime.AddMinutes(Duration);
            Owner = owner;
        }
    }
}
