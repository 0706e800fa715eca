/*
 * The service is loaded with channel and program lines, started, and a ConfigSet is pointed at it.
 * Each test then downloads lineups into one EPGDirectory through Download, which pumps the
 * dispatcher until DownloadEPGFinished fires or 20 seconds pass, and then requires IsLoaded. The
 * tests check how two lineups merge and sort, how a reused guide row carries favourite ticks back,
 * how an unknown lineup empties the guide and shows up in the trace, and how channels without
 * guide data get their keys and logos.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using ObreVel.Core;
using SelleVan.Stubs;
using Xunit;

namespace SelleVan.Tests
{
    public class GuideTests : IDisposable
    {
        readonly AccountService _service = new AccountService(Loopback.FreePort());
        readonly ConfigSet _config = new ConfigSet();
        /// <summary>
        /// A single guide serves every download in a test, so a later Download replaces the
        /// channels of an earlier one.
        /// </summary>
        readonly EPGDirectory _guide = new EPGDirectory();

        public GuideTests()
        {
            // WABC is 7.1 on both lineups; the late movie runs over midnight, so two days give it.
            _service.LoadGuide(new StringReader(string.Join("\n",
                "channel|NY-ANT|10001|7.1|WABC|WABC-DT|ABC|",
                "channel|NY-ANT|10004|7.2|WABC2|WABC-DT2|ABC|",
                "channel|NY-ANT|10002|4.1|WNBC|WNBC-DT|NBC|",
                "channel|NY-CAB|10001|7.1|WABC|WABC-DT|ABC|",
                "channel|NY-CAB|10003|12|CNN|CNN|CNN|",
                "channel|NY-CAB|10005|2|WCBS|WCBS|CBS|",
                "program|10001|" + At(0, 18) + "|60|EP1|Evening News|Local news",
                "program|10001|" + At(0, 23) + "|120|EP2|Late Movie|A film",
                "program|10001|" + At(1, 18) + "|60|EP3|Evening News|Local news",
                "program|10003|" + At(0, 12) + "|30|EP4|Headlines|World")));
            // The service is started only after the guide lines are loaded, and the config set is
            // updated only after the start, because Update fetches from the running service.
            _service.Start();
            _config.ConfigSettings.ConfigSetUrl = _service.ConfigSetUrl;
            _config.Update();
        }

        public void Dispose()
        {
            _service.Stop();
        }

        /// <summary>
        /// Turns a local hour into UTC text. For example, (0, 23) is today at 23:00 local time,
        /// converted to UTC and written as "yyyy-MM-ddTHH:mmZ". The assertions compare program
        /// times with local times again.
        /// </summary>
        static string At(int day, int hour)
        {
            return DateTime.Today.AddDays(day).AddHours(hour).ToUniversalTime().ToString("yyyy-MM-ddTHH:mmZ", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Downloads the guide of the lineups at the address the config set names, pumping this
        /// thread's dispatcher until the guide is loaded.
        /// </summary>
        void Download(params string[] lineups)
        {
            DispatcherFrame frame = new DispatcherFrame();
            // The handler is kept in a variable so it can be removed afterward. Otherwise a later
            // Download on the same guide would also run it.
            EPGDirectory.SimpleDelegate finished = () => frame.Continue = false;
            _guide.DownloadEPGFinished += finished;
            // If the download never finishes, the timer ends the frame, and the IsLoaded assertion
            // fails instead of the test hanging.
            DispatcherTimer timeout = new DispatcherTimer(TimeSpan.FromSeconds(20), DispatcherPriority.Normal,
                delegate { frame.Continue = false; }, Dispatcher.CurrentDispatcher);
            _guide.Download(_config, lineups.ToList());
            Dispatcher.PushFrame(frame);
            timeout.Stop();
            _guide.DownloadEPGFinished -= finished;
            Assert.True(_guide.IsLoaded);
        }

        [Fact]
        public void GuideOfTwoLineupsIsMergedByNumberAndOrdered()
        {
            Download("NY-ANT", "NY-CAB");

            EPGChannelCollection channels = _guide.EPGChannelCollection;
            // WABC 7.1 is on both lineups but is listed once. The numbers sort by value and not as
            // text: "2" comes before "4.1" and "12" comes last, where text order would put "12"
            // first.
            Assert.Equal(new[] { "2", "4.1", "7.1", "7.2", "12" }, channels.Select(x => x.ChannelNumber));
            Assert.Equal(5, _guide.EPGChannelCount);
            // The guide covers today through seven days later, no matter which programs exist.
            Assert.Equal(DateTime.Today.Ticks, _guide.GMTDateTimeTicksStart);
            Assert.Equal(DateTime.Today.AddDays(7).Ticks, _guide.GMTDateTimeTicksEnd);

            EPGChannel wabc = channels[2];
            Assert.Equal("10001_7.1", wabc.ChannelID_Number);
            Assert.Equal(new[] { "EP1", "EP2", "EP3" }, wabc.EPGProgramCollection.Select(x => x.EpisodeId));
            EPGProgram movie = wabc.EPGProgramCollection[1];
            Assert.Equal(DateTime.Today.AddHours(23), movie.GMTStartDateTime);
            // The 120-minute movie starts at 23:00 and ends 25 hours after midnight, which is
            // 01:00 tomorrow.
            Assert.Equal(DateTime.Today.AddHours(25), movie.GMTEndDateTime);
            Assert.Same(wabc, movie.Owner);
            Assert.Equal("Headlines", channels[4].EPGProgramCollection.Single().Title);
            // channels[0] is WCBS ("2"), which has no programs.
            Assert.Empty(channels[0].EPGProgramCollection);
        }

        /// <summary>
        /// Mono's WindowsBase stores a dependency property's value without calling its changed
        /// callback, which takes the tick, so this runs where WPF does.
        /// </summary>
        [WpfFact]
        public void TicksOnTheGuideRowsCopiesAreTheTicksTheGroupIsStoredFrom()
        {
            Download("NY-ANT");
            EPGChannelCollection channels = _guide.EPGChannelCollection;

            // A row of EPGControl: a copy laid out, and on scrolling laid out again, as it does.
            EPGChannel row = new EPGChannel();
            // Mirrors a reused row: the row takes the channel as its data provider and shows that
            // channel's tick.
            Action<EPGChannel> layOut = channel =>
            {
                row.EPGChannelDataProvider = channel;
                row.IsFavorite = channel.IsFavorite;
            };
            // Ticking the row while it shows 4.1 marks 4.1. Laying the row out for 7.1 then shows
            // 7.1's own false, and 4.1 stays ticked. The second tick marks 7.1.
            layOut(channels[0]);
            row.IsFavorite = true;
            layOut(channels[1]);
            Assert.False(row.IsFavorite);
            row.IsFavorite = true;
            layOut(channels[2]);

            // StoreFavoriteChannels keeps the guide's channels that are ticked.
            Assert.Equal(new[] { "10002_4.1", "10001_7.1" }, channels.Where(x => x.IsFavorite).Select(x => x.ChannelID_Number));
        }

        class Recorder : TraceListener
        {
            /// <summary>
            /// Trace output can come from other threads, so the writes lock the builder.
            /// </summary>
            public readonly StringBuilder Text = new StringBuilder();

            public override void Write(string message)
            {
                lock (Text) Text.Append(message);
            }

            public override void WriteLine(string message)
            {
                lock (Text) Text.AppendLine(message);
            }
        }

        [Fact]
        public void LineupTheServiceDoesNotKnowLeavesTheGuideEmptyAndIsTraced()
        {
            Download("NY-ANT");
            // NY-ANT alone has three channels.
            Assert.Equal(3, _guide.EPGChannelCount);

            Recorder recorder = new Recorder();
            Trace.Listeners.Add(recorder);
            try
            {
                // Download still asserts IsLoaded, so a lineup the service rejects still ends in a
                // loaded guide, and the three earlier channels are cleared.
                Download("NY-NONE");
            }
            finally
            {
                Trace.Listeners.Remove(recorder);
            }
            Assert.Empty(_guide.EPGChannelCollection);
            Assert.Equal(0, _guide.EPGChannelCount);
            Assert.Contains("NY-NONE", recorder.Text.ToString());
            // The trace names both the lineup and the HTTP status the service returned.
            Assert.Contains("404", recorder.Text.ToString());
        }

        [Fact]
        public void NonEPGFavouriteChannelsAreKeyedAsTheirGroupsListThemAndTakeTheirLogos()
        {
            // A favourite group channel: its command becomes its channel number, and its key is
            // built from its fields.
            _guide.ParseNonEPGFavChannelData(new ObreVel.ZenlaTor.MembershortcutFavouriteChannel
            {
                ShortcutChannelId = "k1", Command = "5", MemberShortcutFavouriteChannelId = "m9", Caption = "News 24", Description = "Info"
            });
            // An entered channel, with an empty first argument.
            _guide.AddNon_USA_FavChannel("", "Local", "Town TV", "31");
            _guide.Non_EPG_Logos.Add(new Non_EPG_Logo { ShortcutChannelId = "k1", Image = "http://logos.example/k1.png" });
            // Logos are added after the channels, and BuildLogoMap matches them to channels by
            // ShortcutChannelId.
            _guide.BuildLogoMap();

            // EPGControl lists a group's channel as id_command_entry_caption_description, and
            // PageEPG an entered one with an empty entry id.
            Assert.Equal(new[] { "k1_5_m9_News 24_Info", "_31__Local_Town TV" }, _guide.EPGChannelCollection.Select(x => x.ChannelID_Number_FavId));
            Assert.Equal("5", _guide.EPGChannelCollection[0].ChannelNumber);
            Assert.Equal("http://logos.example/k1.png", _guide.EPGChannelCollection[0].LogoURL);
            // The entered channel has no shortcut id, so no logo matches it.
            Assert.Null(_guide.EPGChannelCollection[1].LogoURL);
        }
    }
}
