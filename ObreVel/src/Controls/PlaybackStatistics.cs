/*
 * Shows the statistics of the video being watched: what the current device's PlayerStruct and the
 * SDK's player, stream and playback info report, as name/value rows (Statistics) that the skin
 * lists. The rows are taken again every second while the control is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SMBridge.Shared.Playback;
using ObreVel.Core;
using ObreVel.Pages;
using ObreVel.Utilities;
using SlingSDK.Core;

namespace ObreVel.Controls
{
    /// <summary>
    /// Control whose Statistics list is rebuilt from the current device's player on each refresh.
    /// Refreshing runs only while the control is visible, driven by the timer and the visibility
    /// handler.
    /// </summary>
    public class PlaybackStatistics : UserControl
    {
        /// <summary>
        /// Registered with default metadata, so the value is null until the first UpdateStatistics
        /// call assigns a list.
        /// </summary>
        public static readonly DependencyProperty StatisticsProperty =
            DependencyProperty.Register("Statistics", typeof(List<KeyValuePair<string, string>>), typeof(PlaybackStatistics));

        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so UpdateStatistics can set the
        /// dependency property without marshalling.
        /// </summary>
        private readonly DispatcherTimer _refreshTimer;

        public PlaybackStatistics()
        {
            _refreshTimer = new DispatcherTimer();
            _refreshTimer.Interval = TimeSpan.FromSeconds(1);
            _refreshTimer.Tick += new EventHandler(RefreshTimer_Tick);
            // The timer is not started here; it starts and stops only as IsVisible changes, so a
            // hidden control does no polling.
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(PlaybackStatistics_IsVisibleChanged);
        }

        public List<KeyValuePair<string, string>> Statistics
        {
            get { return (List<KeyValuePair<string, string>>)GetValue(StatisticsProperty); }
            set { SetValue(StatisticsProperty, value); }
        }

        private void PlaybackStatistics_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Rows are filled as soon as the control is shown rather than after the first
                // one-second tick.
                UpdateStatistics();
                _refreshTimer.Start();
            }
            else
            {
                // Stopping leaves the last rows in Statistics until the control is shown again.
                _refreshTimer.Stop();
            }
        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            UpdateStatistics();
        }

        private void UpdateStatistics()
        {
            // A new list is built and assigned whole each time, so the property gets a new
            // reference and bindings refresh; adding to the old list would raise no change.
            List<KeyValuePair<string, string>> rows = new List<KeyValuePair<string, string>>();
            SlingDirectoryXAML directory = Application.Current.TryFindResource("IxdarelDirectory") as SlingDirectoryXAML;
            IxdarelXAML ixdarel = directory == null ? null : directory.CurrentIxdarel;
            // A missing directory resource and a missing current device both give a single
            // NoDevice row with an empty value.
            if (ixdarel == null)
            {
                AddRow(rows, "NoDevice", "");
                Statistics = rows;
                return;
            }

            PlayerStruct playerStruct = PagePlayVideo.PlayersManager.GetPlayerStruct(ixdarel);
            Player player = playerStruct.Player;
            AddRow(rows, "Device", ixdarel.Ixdarel.Alias);
            AddRow(rows, "Session", playerStruct.SessionStatus.ToString());
            AddRow(rows, "Stream", playerStruct.StreamStatus.ToString());
            // State, start time, encode and position rows are added only when a player exists, and
            // the encode settings are also skipped when Stream is null.
            if (player != null)
            {
                AddRow(rows, "PlayerState", player.State.ToString());
                AddRow(rows, "Started", playerStruct.TimeStart.ToString());
                if (player.Stream != null)
                {
                    StreamEncodeSettings settings = player.Stream.EncodeSettings;
                    AddRow(rows, "VideoResolution", settings.VideoResolution.ToString());
                    AddRow(rows, "VideoBitrate", settings.VideoBitrate.ToString());
                    AddRow(rows, "FrameRate", settings.FrameRate.ToString());
                    AddRow(rows, "AudioBitrate", settings.AudioBitrate.ToString());
                }
                AddRow(rows, "SourceAspectRatio", player.PlaybackInfo.VideoAspectRatio.ToString());
                // Positions are TimeSpans; e.g. a maximum of 00:05:30 and a minimum of 00:01:00
                // give 00:04:30. The hh\:mm\:ss format prints the hours component without days.
                AddRow(rows, "Buffered", (player.MaxPlaybackPosition - player.MinPlaybackPosition).ToString(@"hh\:mm\:ss"));
                AddRow(rows, "BehindLive", (player.MaxPlaybackPosition - player.CurrentPlaybackPosition).ToString(@"hh\:mm\:ss"));
            }
            // When muted, the localized Muted text replaces the volume number.
            AddRow(rows, "Volume", playerStruct.Mute ? Messages.GetMessage("PageStatistics/Muted") : playerStruct.SoundVolume.ToString());
            AddRow(rows, "Audio", playerStruct.AudioType.ToString());
            Statistics = rows;
        }

        private static void AddRow(List<KeyValuePair<string, string>> rows, string name, string value)
        {
            // Each name becomes a key under the PageStatistics/ prefix that is looked up through
            // Messages.GetMessage; the value is stored as given.
            rows.Add(new KeyValuePair<string, string>(Messages.GetMessage("PageStatistics/" + name), value));
        }
    }
}
