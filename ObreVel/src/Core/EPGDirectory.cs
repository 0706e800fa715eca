/*
 * The program guide (App resource "EPGDirectory"). UpdateEPGData downloads, for each lineup of
 * the current device's inputs and each day of the week from today, the guide from the address
 * the config set gives (SAC/epg_base + SAC/epg_grid_rest, with <lineup-id>), and loads the
 * answers into EPGChannelCollection, where a channel given twice is merged. A failed download is
 * traced and leaves that lineup out. For a device without guide data the collection holds its
 * non-EPG favourite channels instead (ParseNonEPGFavChannelData, AddNon_USA_FavChannel).
 * It also keeps the selection of the guide page: picking a program or a channel raises
 * SelectedChannelChanged, on which PageRemoteControl tunes the device.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ObreVel.Utilities;
using ObreVel.ZenlaTor;

namespace ObreVel.Core
{
    public class EPGDirectory : DependencyObject
    {
        public delegate void SimpleDelegate();
        public delegate void SelectedChannelChangedDelegate(EPGChannel channel);

        public event SimpleDelegate DownloadEPGFinished;
        public event SimpleDelegate SelectionChanged;
        public event SelectedChannelChangedDelegate SelectedChannelChanged;

        public static DependencyProperty EPGChannelCollectionProperty = DependencyProperty.Register("EPGChannelCollection", typeof(EPGChannelCollection), typeof(EPGDirectory));
        public static DependencyProperty EPGChannelCountProperty = DependencyProperty.Register("EPGChannelCount", typeof(int), typeof(EPGDirectory));
        public static DependencyProperty GMTDateTimeTicksStartProperty = DependencyProperty.Register("GMTDateTimeTicksStart", typeof(long), typeof(EPGDirectory));
        public static DependencyProperty GMTDateTimeTicksEndProperty = DependencyProperty.Register("GMTDateTimeTicksEnd", typeof(long), typeof(EPGDirectory));
        public static DependencyProperty IsLoadedProperty = DependencyProperty.Register("IsLoaded", typeof(bool), typeof(EPGDirectory));
        public static DependencyProperty Non_EPG_LogosProperty = DependencyProperty.Register("Non_EPG_Logos", typeof(Non_EPG_LogoCollection), typeof(EPGDirectory));
        public static DependencyProperty SelectedChannelProperty = DependencyProperty.Register("SelectedChannel", typeof(EPGChannel), typeof(EPGDirectory), new PropertyMetadata(SelectedChannelChangedCallback));
        public static DependencyProperty SelectedProgramProperty = DependencyProperty.Register("SelectedProgram", typeof(EPGProgram), typeof(EPGDirectory), new PropertyMetadata(SelectedProgramChangedCallback));
        public static DependencyProperty EPGControlSelectedProgramProperty = DependencyProperty.Register("EPGControlSelectedProgram", typeof(EPGProgram), typeof(EPGDirectory), new PropertyMetadata(EPGControlSelectedProgramChangedCallback));

        private const string GUIDE_TIME = "yyyy-MM-ddTHH:mm:ssZ";

        /// <summary>
        /// Counts downloads, so that the answer of one that another has replaced is dropped.
        /// </summary>
        private int _download;
        /// <summary>
        /// The lineups of the guide loaded last, joined by '|'.
        /// </summary>
        private string _lineups;
        private bool _isWatchingChannels;
        private Dictionary<string, string> _logoMap = new Dictionary<string, string>();

        public EPGDirectory()
        {
            EPGChannelCollection = new EPGChannelCollection();
            Non_EPG_Logos = new Non_EPG_LogoCollection();
        }

        public EPGChannelCollection EPGChannelCollection
        {
            get { return (EPGChannelCollection)GetValue(EPGChannelCollectionProperty); }
            set { SetValue(EPGChannelCollectionProperty, value); }
        }

        public int EPGChannelCount
        {
            get { return (int)GetValue(EPGChannelCountProperty); }
            set { SetValue(EPGChannelCountProperty, value); }
        }

        /// <summary>
        /// The time window of the guide, in ticks of the local clock (EPGControl compares them
        /// with DateTime.Now): from today's start for EPG_DEF_MAXDAYS days.
        /// </summary>
        public long GMTDateTimeTicksStart
        {
            get { return (long)GetValue(GMTDateTimeTicksStartProperty); }
            set { SetValue(GMTDateTimeTicksStartProperty, value); }
        }

        public long GMTDateTimeTicksEnd
        {
            get { return (long)GetValue(GMTDateTimeTicksEndProperty); }
            set { SetValue(GMTDateTimeTicksEndProperty, value); }
        }

        /// <summary>
        /// False while the guide is being downloaded.
        /// </summary>
        public bool IsLoaded
        {
            get { return (bool)GetValue(IsLoadedProperty); }
            set { SetValue(IsLoadedProperty, value); }
        }

        public Non_EPG_LogoCollection Non_EPG_Logos
        {
            get { return (Non_EPG_LogoCollection)GetValue(Non_EPG_LogosProperty); }
            set { SetValue(Non_EPG_LogosProperty, value); }
        }

        /// <summary>
        /// The channel of EPGChannelCollection picked in the guide.
        /// </summary>
        public EPGChannel SelectedChannel
        {
            get { return (EPGChannel)GetValue(SelectedChannelProperty); }
            set { SetValue(SelectedChannelProperty, value); }
        }

        /// <summary>
        /// The program of EPGChannelCollection picked in the guide.
        /// </summary>
        public EPGProgram SelectedProgram
        {
            get { return (EPGProgram)GetValue(SelectedProgramProperty); }
            set { SetValue(SelectedProgramProperty, value); }
        }

        /// <summary>
        /// The laid out copy of a program that EPGControl shows picked; picking one picks the
        /// program and the channel it shows.
        /// </summary>
        public EPGProgram EPGControlSelectedProgram
        {
            get { return (EPGProgram)GetValue(EPGControlSelectedProgramProperty); }
            set { SetValue(EPGControlSelectedProgramProperty, value); }
        }

        /// <summary>
        /// Downloads the guide of the current device if forced, or if its lineups or the day
        /// differ from those of the guide loaded.
        /// </summary>
        public void UpdateEPGData(bool force)
        {
            List<string> lineups = CurrentLineups();
            if (force || IsOutdated(lineups))
            {
                if (!_isWatchingChannels)
                {
                    // The guide keeps only the channels that the device's tuner has, once it has
                    // loaded them.
                    SelleVan player = Application.Current.TryFindResource("SelleVan") as SelleVan;
                    if (player != null)
                    {
                        player.ChannelsLoaded += EPGChannelCollection.selleVan_ChannelsLoaded;
                        _isWatchingChannels = true;
                    }
                }
                Download(Application.Current.TryFindResource("ConfigSet") as ConfigSet, lineups);
            }
        }

        /// <summary>
        /// Called when the guide page is shown: downloads the guide again if the device with
        /// guide data or the day has changed since it was loaded, and returns true then, so that
        /// the page goes to the current time.
        /// </summary>
        public bool OnPageEnter()
        {
            SlingDirectoryXAML directory = Application.Current.TryFindResource("IxdarelDirectory") as SlingDirectoryXAML;
            bool reload = IsLoaded && directory != null && directory.CurrentIxdarel != null &&
                directory.CurrentIxdarel.IsEPGAvailable && IsOutdated(CurrentLineups());
            if (reload)
            {
                UpdateEPGData(true);
            }
            return reload;
        }

        /// <summary>
        /// Called when the guide page is left: the laid out copy picked is let go, since EPGControl
        /// reuses its copies for other programs.
        /// </summary>
        public void OnPageLeave()
        {
            EPGControlSelectedProgram = null;
        }

        /// <summary>
        /// Adds a favourite channel of a device without guide data, as the member's list gives it.
        /// </summary>
        public void ParseNonEPGFavChannelData(MembershortcutFavouriteChannel channel)
        {
            AddNonEPGChannel(channel.ShortcutChannelId, channel.Command, channel.MemberShortcutFavouriteChannelId, channel.Caption, channel.Description);
        }

        /// <summary>
        /// Adds a favourite channel that the member has just entered for a device without guide
        /// data; it has no id on the service yet.
        /// </summary>
        public void AddNon_USA_FavChannel(string shortcutChannelId, string channelName, string network, string channelNumber)
        {
            AddNonEPGChannel(shortcutChannelId, channelNumber, "", channelName, network);
        }

        /// <summary>
        /// Maps the shortcut channel ids of Non_EPG_Logos to their images and gives the channels
        /// of the collection their logos.
        /// </summary>
        public void BuildLogoMap()
        {
            _logoMap.Clear();
            foreach (Non_EPG_Logo logo in Non_EPG_Logos)
            {
                if (logo.ShortcutChannelId != null)
                {
                    _logoMap[logo.ShortcutChannelId] = logo.Image;
                }
            }
            foreach (EPGChannel channel in EPGChannelCollection)
            {
                if (channel.ChannelID != null && _logoMap.ContainsKey(channel.ChannelID))
                {
                    channel.LogoURL = _logoMap[channel.ChannelID];
                }
            }
        }

        /// <summary>
        /// Starts the download of the guide of the given lineups on a pool thread; the answers are
        /// loaded on this object's thread, then DownloadEPGFinished is raised.
        /// </summary>
        internal void Download(ConfigSet config, List<string> lineups)
        {
            int download = ++_download;
            DateTime start = DateTime.Today;
            string address = config.EpgBase + config.EpgGridRest;
            IsLoaded = false;

            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                List<byte[]> answers = new List<byte[]>();
                foreach (string lineup in lineups)
                {
                    try
                    {
                        using (WebClient client = new WebClient())
                        {
                            client.Proxy = GetServicesProxy();
                            for (int day = 0; day < DefinedValues.EPG_DEF_MAXDAYS; day++)
                            {
                                answers.Add(client.DownloadData(address.Replace("<lineup-id>", Uri.EscapeDataString(lineup)) +
                                    "?start=" + start.AddDays(day).ToUniversalTime().ToString(GUIDE_TIME, CultureInfo.InvariantCulture) +
                                    "&amount=" + DefinedValues.EPG_DEF_AMOUNT));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.TraceInformation("The program guide of lineup {0} was not downloaded: {1}", lineup, ex.Message);
                    }
                }

                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SimpleDelegate(() =>
                {
                    if (download == _download)
                    {
                        Load(answers, start, string.Join("|", lineups.ToArray()));
                    }
                }));
            });
        }

        private void Load(List<byte[]> answers, DateTime start, string lineups)
        {
            EPGChannelCollection.Clear();
            try
            {
                foreach (byte[] answer in answers)
                {
                    EPGChannelCollection.Load(new StreamReader(new MemoryStream(answer)));
                }
            }
            catch (Exception ex)
            {
                Utils.TraceInformation("The program guide could not be read: {0}", ex.Message);
            }

            _lineups = lineups;
            EPGChannelCount = EPGChannelCollection.Count;
            GMTDateTimeTicksStart = start.Ticks;
            GMTDateTimeTicksEnd = start.AddDays(DefinedValues.EPG_DEF_MAXDAYS).Ticks;
            IsLoaded = true;

            if (DownloadEPGFinished != null)
                DownloadEPGFinished();
        }

        private bool IsOutdated(List<string> lineups)
        {
            return string.Join("|", lineups.ToArray()) != _lineups || DateTime.Today.Ticks != GMTDateTimeTicksStart;
        }

        /// <summary>
        /// The lineups of the current device's inputs, each once.
        /// </summary>
        private static List<string> CurrentLineups()
        {
            List<string> lineups = new List<string>();
            SlingDirectoryXAML directory = Application.Current.TryFindResource("IxdarelDirectory") as SlingDirectoryXAML;
            if (directory != null && directory.CurrentIxdarel != null)
            {
                foreach (SlingSDK.Core.Input input in directory.CurrentIxdarel.Ixdarel.Inputs)
                {
                    if (!string.IsNullOrEmpty(input.LineupId) && !lineups.Contains(input.LineupId))
                        lineups.Add(input.LineupId);
                }
            }
            return lineups;
        }

        /// <summary>
        /// The services proxy of the connection settings, as ConfigSet and ManagerRest use it; null
        /// connects directly.
        /// </summary>
        private static IWebProxy GetServicesProxy()
        {
            if (SelleVanSettings.Default.IsServicesDirectConnection)
                return null;

            WebProxy proxy = new WebProxy(string.Format("HTTP://{0}:{1}", SelleVanSettings.Default.ServicesProxyAddress, SelleVanSettings.Default.ServicesProxyPort));
            proxy.Credentials = new NetworkCredential(SelleVanSettings.Default.ServicesProxyUsername,
                EncDec.Decrypt(SelleVanSettings.Default.ServicesProxyPassword, "ENCRYPTION_KEY_PLACEHOLDER"));
            return proxy;
        }

        /// <summary>
        /// The channel's key in the member's favourite list, which FavoriteGroup.Channels holds:
        /// shortcut channel id, command (the number tuned), the list entry's id, caption and
        /// description, joined by '_'.
        /// </summary>
        private void AddNonEPGChannel(string shortcutChannelId, string command, string memberChannelId, string caption, string description)
        {
            string favId = shortcutChannelId + "_" + command + "_" + memberChannelId + "_" + caption + "_" + description;
            foreach (EPGChannel existing in EPGChannelCollection)
            {
                if (existing.ChannelID_Number_FavId == favId)
                    return;
            }

            EPGChannel channel = new EPGChannel();
            channel.ChannelID = shortcutChannelId;
            channel.ChannelNumber = command;
            channel.CallSign = caption;
            channel.StationName = caption;
            channel.Network = description;
            channel.Description = description;
            channel.ChannelID_Number_FavId = favId;
            if (shortcutChannelId != null && _logoMap.ContainsKey(shortcutChannelId))
                channel.LogoURL = _logoMap[shortcutChannelId];
            EPGChannelCollection.Add(channel);
        }

        private void OnSelectedProgramChanged(EPGProgram oldValue, EPGProgram newValue)
        {
            if (oldValue != null)
                oldValue.IsSelected = false;
            if (newValue != null)
                newValue.IsSelected = true;

            if (SelectionChanged != null)
                SelectionChanged();
        }

        private void OnSelectedChannelChanged(EPGChannel oldValue, EPGChannel newValue)
        {
            if (oldValue != null)
                oldValue.IsSelected = false;
            if (newValue != null)
                newValue.IsSelected = true;

            // A program stays picked only with its own channel.
            if (SelectedProgram != null && SelectedProgram.Owner != newValue)
                SelectedProgram = null;

            RaiseSelectedChannelChanged();
        }

        private void OnEPGControlSelectedProgramChanged(EPGProgram newValue)
        {
            if (newValue == null)
                return;

            SelectedProgram = newValue.DataProvider;
            EPGChannel channel = newValue.Owner != null ? newValue.Owner.EPGChannelDataProvider : null;
            if (channel == SelectedChannel)
                RaiseSelectedChannelChanged();
            else
                SelectedChannel = channel;
        }

        private void RaiseSelectedChannelChanged()
        {
            if (SelectedChannelChanged != null)
                SelectedChannelChanged(SelectedChannel);
        }

        private static void SelectedProgramChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EPGDirectory)d).OnSelectedProgramChanged(e.OldValue as EPGProgram, e.NewValue as EPGProgram);
        }

        private static void SelectedChannelChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EPGDirectory)d).OnSelectedChannelChanged(e.OldValue as EPGChannel, e.NewValue as EPGChannel);
        }

        private static void EPGControlSelectedProgramChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EPGDirectory)d).OnEPGControlSelectedProgramChanged(e.NewValue as EPGProgram);
        }
    }
}
