/*
 * Drives a WPF programme-guide grid. The grid is a window of channel rows that starts at the
 * 1-based ChannelPosition, set against a time span of TimeIntervalMinutes that begins at
 * DateTimeTicksPosition. It also manages favourite channel groups held by a remote service.
 * Changes to position, interval, channel counts or control size rebuild the visible rows through
 * DataPreparation, which copies channels and programmes from the bound EPGDirectory into reusable
 * row objects measured in pixels. Two modes exist, chosen by the current directory entry's
 * IsEPGAvailable: with guide data the rows carry programmes, and without it they carry only
 * channel details for a user-picked group. Favourite groups load asynchronously, with replies
 * marshalled onto the dispatcher, and are saved by diffing the edited Favorites list against the
 * _favoritesNotModified snapshot.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ObreVel.Core;
using ObreVel.ZenlaTor;
using ObreVel.Utilities;
using SlingSDK.Core;
using System.Linq;
using ObreVel.Pages;
using System.Windows.Interop;
using System.Drawing;
using System.Drawing.Imaging;

namespace ObreVel.Controls
{
    /// <summary>
    /// Every width, height and margin computed below is derived from ActualWidth and ActualHeight,
    /// which is why EPGControl_SizeChanged reruns the whole layout.
    /// </summary>
    public class EPGControl : PageBase
    {
        /// <summary>
        /// Read only in DataPreparation: a day in WeekDayCollection is marked IsChecked when it is
        /// the selected day and this flag is also true.
        /// </summary>
        public bool IsHoursMode = false;

        public delegate void EventDelegate();
        /// <summary>
        /// Raised by DateTimePosChanged after DataPreparation has already rebuilt the grid for the
        /// new position.
        /// </summary>
        public event EventDelegate DateTimePositionChanged;

        private delegate void SimpleDelegate();

        /// <summary>
        /// Result of ValidateFavoriteGroupName. Duplicated means more than one entry in Favorites
        /// carries the same name, compared case-sensitively.
        /// </summary>
        public enum FavoriteGroupNameError { Ok, Empty, Duplicated };

        /// <summary>
        /// Offset in weeks from the directory's first guide day. Its callback runs SetWeek and
        /// shifts DateTimeTicksPosition by seven days per unit of change.
        /// </summary>
        public static DependencyProperty WeekPosProperty = DependencyProperty.Register("WeekPos", typeof(Double), typeof(EPGControl), new FrameworkPropertyMetadata(WeekPosChangedCallback));
        /// <summary>
        /// Set from the guide span in EPGDirectory_DownloadEPGFinished.
        /// </summary>
        public static DependencyProperty WeekPosMaxProperty = DependencyProperty.Register("WeekPosMax", typeof(Double), typeof(EPGControl));
        
        /// <summary>
        /// Day bounds are recomputed in DataPreparation from DateTimeTicksPosition. The end is the
        /// last start position whose whole interval still fits in the day.
        /// </summary>
        public static DependencyProperty DateTimeTicksBeginDayProperty = DependencyProperty.Register("DateTimeTicksBeginDay", typeof(Int64), typeof(EPGControl));
        public static DependencyProperty DateTimeTicksEndDayProperty = DependencyProperty.Register("DateTimeTicksEndDay", typeof(Int64), typeof(EPGControl));
        /// <summary>
        /// Left edge of the visible time span, in ticks. Each change rebuilds the grid and raises
        /// DateTimePositionChanged.
        /// </summary>
        public static DependencyProperty DateTimeTicksPositionProperty = DependencyProperty.Register("DateTimeTicksPosition", typeof(Int64), typeof(EPGControl), new FrameworkPropertyMetadata(DateTimePositionChangedCallback));

        /// <summary>
        /// Week bounds written by SetWeek.
        /// </summary>
        public static DependencyProperty DateTimeTicksBeginWeekProperty = DependencyProperty.Register("DateTimeTicksBeginWeek", typeof(Int64), typeof(EPGControl));
        public static DependencyProperty DateTimeTicksEndWeekProperty = DependencyProperty.Register("DateTimeTicksEndWeek", typeof(Int64), typeof(EPGControl));
        
        /// <summary>
        /// Swapping the directory moves the DownloadEPGFinished and SelectionChanged subscriptions
        /// from the old instance to the new one.
        /// </summary>
        public static DependencyProperty EPGDirectoryProperty = DependencyProperty.Register("EPGDirectory", typeof(EPGDirectory), typeof(EPGControl), new FrameworkPropertyMetadata(EPGDirectoryChangedCallback));
        public static DependencyProperty FormedEPGChannelCollectionProperty = DependencyProperty.Register("FormedEPGChannelCollection", typeof(EPGChannelCollection), typeof(EPGControl));
        public static DependencyProperty TimeCellCollectionProperty = DependencyProperty.Register("TimeCellCollection", typeof(TimeCellCollection), typeof(EPGControl));
        /// <summary>
        /// 1-based index of the top visible row; values below 1 mean no rows are shown.
        /// ChannelPosition, TimeIntervalMinutes, ChannelCount and MaxChannelsView share
        /// ChannelPositionChangedCallback, so setting any of them to a new value runs a full
        /// DataPreparation.
        /// </summary>
        public static DependencyProperty ChannelPositionProperty = DependencyProperty.Register("ChannelPosition", typeof(Int32), typeof(EPGControl), new FrameworkPropertyMetadata(ChannelPositionChangedCallback));
        public static DependencyProperty TimeIntervalMinutesProperty = DependencyProperty.Register("TimeIntervalMinutes", typeof(Int32), typeof(EPGControl), new FrameworkPropertyMetadata(ChannelPositionChangedCallback));
        public static DependencyProperty ChannelCountProperty = DependencyProperty.Register("ChannelCount", typeof(Int32), typeof(EPGControl), new FrameworkPropertyMetadata(ChannelPositionChangedCallback));
        public static DependencyProperty MaxChannelsViewProperty = DependencyProperty.Register("MaxChannelsView", typeof(Int32), typeof(EPGControl), new FrameworkPropertyMetadata(ChannelPositionChangedCallback));
        /// <summary>
        /// Scrollbar length produced by CalcScrollbarCount. It is not the number of channels.
        /// </summary>
        public static DependencyProperty EPGChannelCountProperty = DependencyProperty.Register("EPGChannelCount", typeof(Int32), typeof(EPGControl));
        /// <summary>
        /// Only Left is written, by UpdateTimeLineMargin: it is the pixel offset of the current
        /// time within the visible span.
        /// </summary>
        public static DependencyProperty TimeLineMarginProperty = DependencyProperty.Register("TimeLineMargin", typeof(Thickness), typeof(EPGControl));
        public static DependencyProperty FavoriteGroupCollectionProperty = DependencyProperty.Register("FavoriteGroupCollection", typeof(FavoriteGroupCollection), typeof(EPGControl));
        /// <summary>
        /// A new selection reruns FavoriteGroupPreparation, but only while an EPGDirectory is
        /// bound.
        /// </summary>
        public static DependencyProperty SelectedFavoriteGroupProperty = DependencyProperty.Register("SelectedFavoriteGroup", typeof(FavoriteGroup), typeof(EPGControl), new FrameworkPropertyMetadata(SelectedFavoriteGroupChangedCallback));
        /// <summary>
        /// Entering edit mode loads the group's membership into the channels' IsFavorite flags;
        /// leaving it writes those flags back unless DiscardChanges is set.
        /// </summary>
        public static DependencyProperty IsEditModeProperty = DependencyProperty.Register("IsEditMode", typeof(Boolean), typeof(EPGControl), new FrameworkPropertyMetadata(IsEditModeChangedCallback));
        public static DependencyProperty IsFavoriteGroupsLoadingInProgressProperty = DependencyProperty.Register("IsFavoriteGroupsLoadingInProgress", typeof(Boolean), typeof(EPGControl));
        public static DependencyProperty WeekDayCollectionProperty = DependencyProperty.Register("WeekDayCollection", typeof(WeekDayCollection), typeof(EPGControl));

        /// <summary>
        /// Prefix prepended to each shortcut channel's image name in LoadNonEPGLogos.
        /// </summary>
        private const String Default_LOGOS_PATH_NON_USA = "http://logos.example/images/shortcut_channel_logos/";

        /// <summary>
        /// The two default group names; the created and modified group filters use them to exclude
        /// the default groups from server calls.
        /// </summary>
        const String ALL_CHANNELS = "All Channels";
        const String MY_CHANNELS = "MyChannels";

        /// <summary>
        /// Static instances shared by every EPGControl. ResetFavorites and the group loaders put
        /// one of them at index 0 of Favorites, and index 0 is treated throughout as the
        /// all-channels group.
        /// </summary>
        static FavoriteGroup ALL_CHANNELS_GROUP = new FavoriteGroup { Name = ALL_CHANNELS, IsModified = false };
        static FavoriteGroup MY_CHANNELS_GROUP = new FavoriteGroup { Name = MY_CHANNELS, IsModified = false };

        /// <summary>
        /// Offset in ticks from the view start to the midpoint of the selected programme. Arrow
        /// navigation searches at this offset so the selection keeps its horizontal place.
        /// </summary>
        private long _deltaTimeSelect;
        /// <summary>
        /// Offset of the row holding the selected programme from the top visible row, set while
        /// rebuilding. It is -1 when no visible programme is selected.
        /// </summary>
        private int _deltaChannelSelect;
        private FavoritesManagerRest _favoritesManager;
        /// <summary>
        /// Copy of the group list as last loaded or committed. CommitFavoriteGroupsChanges diffs
        /// Favorites against it to find removed groups.
        /// </summary>
        private FavoriteGroupCollection _favoritesNotModified;
        private int _currentCountryID;
        /// <summary>
        /// Set only for the duration of ProcessKeyboardNavigation so that a selection change caused
        /// by a key step keeps the existing _deltaTimeSelect.
        /// </summary>
        private bool _isKeyDown;
        private EPGProgram _nullProgram;
        /// <summary>
        /// Parameters of the last favourites request. LoadFavorites skips reloading while they
        /// match, and OnFavoriteGroupsLoaded drops replies whose captured values no longer match.
        /// </summary>
        private string _currentSessionId = "";
        private string _currentFinderId = "";
        private string _currentInputType = "";
        private string _currentLineup = "";
        /// <summary>
        /// Reset to "1" on every LoadFavorites call; only a non-guide reload replaces it with the
        /// numeric input type.
        /// </summary>
        private string _currentInputTypeIntVal = "1";
        /// <summary>
        /// Id of the group last recorded as the non-guide default selection.
        /// </summary>
        private string currentNonEPGFavSel = "";
        /// <summary>
        /// Channels of the selected non-default group, rebuilt in directory order by
        /// FavoriteGroupPreparation.
        /// </summary>
        private EPGChannelCollection _favoriteChannelList = new EPGChannelCollection();

        public EPGControl()
        {
            _nullProgram = new EPGProgram();
            FormedEPGChannelCollection = new EPGChannelCollection();
            TimeCellCollection = new TimeCellCollection();
            // Widths and heights depend on the control's actual size, so each resize rebuilds the
            // grid.
            this.SizeChanged += new SizeChangedEventHandler(EPGControl_SizeChanged);

            // Both collections must exist before ResetFavorites, which clears them and inserts the
            // default group.
            this._favoritesNotModified = new FavoriteGroupCollection();
            this.Favorites = new FavoriteGroupCollection();

            // TryFindResource yields null when the resource is absent, in which case the manager
            // keeps its own Url.
            ConfigSet config = Application.Current.TryFindResource("ConfigSet") as ConfigSet;
            _favoritesManager= new FavoritesManagerRest();
            
            if (config != null)
                _favoritesManager.Url = config.BaseUrl;

            // _isEPGAvailable still holds its initializer value false here, so 18 is chosen.
            // Setting MaxChannelsView also runs DataPreparation through the shared callback, and
            // with ChannelPosition still 0 that call returns early.
            if (_isEPGAvailable)
                MaxChannelsView = 12;
            else
                MaxChannelsView = 18;
            // The default group is installed first so that Favorites[0] exists while the
            // asynchronous load in LoadFavorites is still pending.
            ResetFavorites();
            LoadFavorites ();
            
            // Filled with seven day entries by SetWeek once a guide download finishes.
            WeekDayCollection = new WeekDayCollection();
        }

        public double WeekPos
        {
            get { return (Double)GetValue(WeekPosProperty); }
            set { SetValue(WeekPosProperty, value); }
        }

        public double WeekPosMax
        {
            get { return (Double)GetValue(WeekPosMaxProperty); }
            set { SetValue(WeekPosMaxProperty, value); }
        }

        public Int64 DateTimeTicksBeginDay
        {
            get { return (Int64)GetValue(DateTimeTicksBeginDayProperty); }
            set { SetValue(DateTimeTicksBeginDayProperty, value); }
        }
        
        public Int64 DateTimeTicksEndDay
        {
            get { return (Int64)GetValue(DateTimeTicksEndDayProperty); }
            set { SetValue(DateTimeTicksEndDayProperty, value); }
        }
        
        public Int64 DateTimeTicksPosition
        {
            get { return (Int64)GetValue(DateTimeTicksPositionProperty); }
            set { SetValue(DateTimeTicksPositionProperty, value); }
        }
        
        public Int64 DateTimeTicksBeginWeek
        {
            get { return (Int64)GetValue(DateTimeTicksBeginWeekProperty); }
            set { SetValue(DateTimeTicksBeginWeekProperty, value); }
        }
        
        public Int64 DateTimeTicksEndWeek
        {
            get { return (Int64)GetValue(DateTimeTicksEndWeekProperty); }
            set { SetValue(DateTimeTicksEndWeekProperty, value); }
        }
        
        public EPGDirectory EPGDirectory
        {
            get { return (EPGDirectory)GetValue(EPGDirectoryProperty); }
            set { SetValue(EPGDirectoryProperty, value); }
        }
        
        public EPGChannelCollection FormedEPGChannelCollection
        {
            get { return (EPGChannelCollection)GetValue(FormedEPGChannelCollectionProperty); }
            set { SetValue(FormedEPGChannelCollectionProperty, value); }
        }
        
        public TimeCellCollection TimeCellCollection
        {
            get { return (TimeCellCollection)GetValue(TimeCellCollectionProperty); }
            set { SetValue(TimeCellCollectionProperty, value); }
        }
        
        public Int32 ChannelPosition
        {
            get { return (Int32)GetValue(ChannelPositionProperty); }
            set { SetValue(ChannelPositionProperty, value); }
        }
        public Int32 TimeIntervalMinutes
        {
            get { return (Int32)GetValue(TimeIntervalMinutesProperty); }
            set { SetValue(TimeIntervalMinutesProperty, value); }
        }
        public Int32 ChannelCount
        {
            get { return (Int32)GetValue(ChannelCountProperty); }
            set { SetValue(ChannelCountProperty, value); }
        }
        public Int32 MaxChannelsView
        {
            get { return (Int32)GetValue(MaxChannelsViewProperty); }
            set { SetValue(MaxChannelsViewProperty, value); }
        }
        public Int32 EPGChannelCount
        {
            get { return (Int32)GetValue(EPGChannelCountProperty); }
            set { SetValue(EPGChannelCountProperty, value); }
        }

        public Thickness TimeLineMargin
        {
            get { return (Thickness)GetValue(TimeLineMarginProperty); }
            set { SetValue(TimeLineMarginProperty, value); }
        }

        public FavoriteGroupCollection Favorites
        {
            get { return (FavoriteGroupCollection)GetValue(FavoriteGroupCollectionProperty); }
            set { SetValue(FavoriteGroupCollectionProperty, value); }
        }
        public FavoriteGroup SelectedFavoriteGroup
        {
            get { return (FavoriteGroup)GetValue(SelectedFavoriteGroupProperty); }
            set { SetValue(SelectedFavoriteGroupProperty, value); }
        }
        public Boolean IsEditMode
        {
            get { return (Boolean)GetValue(IsEditModeProperty); }
            set { SetValue(IsEditModeProperty, value); }
        }
        public Boolean IsFavoriteGroupsLoadingInProgress
        {
            get { return (Boolean)GetValue(IsFavoriteGroupsLoadingInProgressProperty); }
            set { SetValue(IsFavoriteGroupsLoadingInProgressProperty, value); }
        }
        public WeekDayCollection WeekDayCollection
        {
            get { return (WeekDayCollection)GetValue(WeekDayCollectionProperty); }
            set { SetValue(WeekDayCollectionProperty, value); }
        }
        
        /// <summary>
        /// Source list for the visible rows. With guide data, the first group, no selection or edit
        /// mode shows every directory channel, so all of them can be ticked while editing. Without
        /// guide data, the first group yields null and the grid stays empty until a user group is
        /// chosen.
        /// </summary>
        public EPGChannelCollection AllChannelList
        {
            get 
            {
                EPGChannelCollection list;
                if (_isEPGAvailable)
                {
                    if (SelectedFavoriteGroup == null || Favorites.IndexOf(SelectedFavoriteGroup) == 0 || IsEditMode)
                        list = EPGDirectory.EPGChannelCollection;
                    else
                        list = _favoriteChannelList;
                }
                else
                {
                    if (SelectedFavoriteGroup == null || Favorites.IndexOf(SelectedFavoriteGroup) == 0)
                        list = null;
                    else
                        list = _favoriteChannelList;
                }
                return list;
            }
        }

        /// <summary>
        /// Removes the group locally only. The server deletion happens in
        /// CommitFavoriteGroupsChanges, which finds groups missing from Favorites but present in
        /// _favoritesNotModified.
        /// </summary>
        public void RemoveFavoriteGroup(Int32 index)
        {
            Favorites.RemoveAt(index);
        }

        /// <summary>
        /// Public method rather than an override, so a caller must forward keys to it. Arrow keys
        /// become a one-step move; any other key leaves both deltas at zero and does nothing.
        /// </summary>
        public void KeyDown(KeyEventArgs e)
        {
            int deltaX = 0, deltaY = 0;
            switch (e.Key)
            {
                case Key.Left:
                    deltaX = -1;
                    break;
                case Key.Right:
                    deltaX = 1;
                    break;
                case Key.Up:
                    deltaY = -1;
                    break;
                case Key.Down:
                    deltaY = 1;
                    break;
            }
            if (deltaX != 0 || deltaY != 0)
                ProcessKeyboardNavigation(deltaX, deltaY);
        }

        /// <summary>
        /// Horizontal steps move the view by 30 minutes. Vertical steps select the programme on the
        /// neighbouring row at the same horizontal offset and scroll the window one row.
        /// </summary>
        void ProcessKeyboardNavigation(int dx, int dy)
        {
            // Setting the position fires its change callback, so the grid is rebuilt before the
            // vertical search below runs.
            DateTimeTicksPosition = DateTimeTicksPosition + (dx * TimeSpan.FromMinutes(30.0).Ticks);
            _isKeyDown = true;

            // ChannelPosition is 1-based, so the new top row must stay at 1 or above and below
            // ChannelCount.
            if (ChannelPosition + dy > 0 && ChannelPosition + dy < ChannelCount)
            {
                // The row below or above the selected one, as a 0-based index into AllChannelList.
                // For example, with ChannelPosition 5 (top index 4) and the selection two rows
                // down (_deltaChannelSelect 2), Down gives 4 + 1 + 2 = 7. With no selection,
                // _deltaChannelSelect is -1 and the result is the top index plus dy.
                int tempChannelPosition = ChannelPosition - 1 + dy + _deltaChannelSelect;
                tempChannelPosition = tempChannelPosition < 0 ? 0 : tempChannelPosition;
                // Clamped to the list bounds, so a step past the first or last channel stays on
                // it.
                tempChannelPosition = tempChannelPosition > AllChannelList.Count - 1 ? AllChannelList.Count - 1 : tempChannelPosition;

                // Rows built by DataPreparation point at their directory channel through
                // EPGChannelDataProvider. The full programme list is searched through that link,
                // and a channel without the link is searched directly.
                EPGChannel targetChannel = AllChannelList[tempChannelPosition].EPGChannelDataProvider == null ? AllChannelList[tempChannelPosition] : AllChannelList[tempChannelPosition].EPGChannelDataProvider;
                // Searches at the view start plus the remembered midpoint offset, so the new
                // selection lines up with the old one horizontally. No match leaves the selection
                // unchanged.
                int indexProgram = BinarySearch(targetChannel, DateTimeTicksPosition + this._deltaTimeSelect);
                if (indexProgram > -1)
                    EPGDirectory.SelectedProgram = targetChannel.EPGProgramCollection[indexProgram];

                // Scrolls the window one row, which triggers another rebuild. That rebuild
                // recomputes _deltaChannelSelect from the selected flags.
                ChannelPosition = ChannelPosition + dy;
            }

            this._isKeyDown = false;
        }

        /// <summary>
        /// Places the now line and refreshes whether the two selected programmes are currently
        /// airing.
        /// </summary>
        public void UpdateTimeLineMargin()
        {
            Thickness margin = TimeLineMargin;
            long gmtNowTicks = DateTime.Now.Ticks;
            // Minutes since the view start times pixels per minute. For example, with a width of
            // 900 and an interval of 90 the scale is 10 px per minute, so 25 minutes after the
            // start gives 250. The value is negative when the view starts in the future.
            margin.Left = (TimeSpan.FromTicks(gmtNowTicks - DateTimeTicksPosition).TotalMinutes * ActualWidth / TimeIntervalMinutes);
            TimeLineMargin = margin;

            if (EPGDirectory != null)
            {
                if (EPGDirectory.EPGControlSelectedProgram != null)
                {
                    EPGProgram selectedEPGProgram = EPGDirectory.EPGControlSelectedProgram;
                    // A programme counts as watchable when now falls within its start and end,
                    // inclusive at both ends.
                    selectedEPGProgram.IsCanWatch = (selectedEPGProgram.GMTStartDateTime.Ticks <= DateTime.Now.Ticks &&
                        selectedEPGProgram.GMTEndDateTime.Ticks >= DateTime.Now.Ticks) ? true : false;
                }
                if (EPGDirectory.SelectedProgram != null)
                {
                    EPGProgram selectedEPGProgram = EPGDirectory.SelectedProgram;
                    selectedEPGProgram.IsCanWatch = (selectedEPGProgram.GMTStartDateTime.Ticks <= DateTime.Now.Ticks &&
                        selectedEPGProgram.GMTEndDateTime.Ticks >= DateTime.Now.Ticks) ? true : false;
                }
            }
        }

        /// <summary>
        /// Row building for the mode without guide data. It copies channel details only, with no
        /// time cells or programmes.
        /// </summary>
        public void DataPreparationNonEPGFavs()
        {
            // An empty window only reruns group preparation. For the first group, that keeps
            // ChannelCount and ChannelPosition at 0.
            if (ChannelPosition < 1)
            {
                this.FormedEPGChannelCollection.Clear();
                FavoriteGroupPreparation();
                return;
            }

            // The collection is emptied here, so the trimming below finds nothing to remove and
            // every row in the loop is appended new.
            this.FormedEPGChannelCollection.Clear();

            if (AllChannelList != null)
            {
                // preparation channels collection
                EPGChannelCollection epgChList = AllChannelList;

                int minPosition = ChannelPosition - 1;
                // The window runs from the top index to MaxChannelsView rows further, clamped to
                // the last channel. For example, ChannelPosition 1 with MaxChannelsView 18 and 30
                // channels gives indices 0 to 18, which is 19 rows.
                int maxPosition = ChannelPosition - 1 + MaxChannelsView > epgChList.Count - 1 ? epgChList.Count - 1 : ChannelPosition - 1 + MaxChannelsView;

                if (maxPosition - minPosition > -1)
                {
                    // Number of surplus rows to drop from the end so the reused rows match the
                    // window size. For example, 12 existing rows for a window of 0 to 7 gives 12 -
                    // 1 - 7 + 0 = 4, leaving 8. A negative value removes nothing.
                    int removeCount = FormedEPGChannelCollection.Count - 1 - maxPosition + minPosition;
                    for (int i = 0; i < removeCount; i++)
                        FormedEPGChannelCollection.RemoveAt(FormedEPGChannelCollection.Count - 1);
                }
                else
                    FormedEPGChannelCollection.Clear();

                // Row objects are reused by position; a new one is appended when the index reaches
                // the current count.
                for (int i = minPosition; i <= maxPosition; i++)
                {
                    EPGChannel channel = epgChList[i];
                    EPGChannel clonedChannel;

                    if (i - minPosition == FormedEPGChannelCollection.Count)
                    {
                        clonedChannel = new EPGChannel();
                        FormedEPGChannelCollection.Add(clonedChannel);
                    }
                    else
                        clonedChannel = FormedEPGChannelCollection[i - minPosition];

                    clonedChannel.ActualProgramCount = 0;
                    clonedChannel.Visibility = Visibility.Visible;
                    clonedChannel.CallSign = channel.CallSign;
                    clonedChannel.ChannelID = channel.ChannelID;
                    clonedChannel.ChannelNumber = channel.ChannelNumber;
                    clonedChannel.LogoURL = channel.LogoURL;
                    clonedChannel.Network = channel.Network;
                    // Every row takes a fixed share of the height based on MaxChannelsView, even
                    // when fewer rows are shown.
                    clonedChannel.Height = ActualHeight / MaxChannelsView;
                    clonedChannel.EPGChannelDataProvider = channel;
                    clonedChannel.IsFavorite = channel.IsFavorite;
                    clonedChannel.IsSelected = channel.IsSelected;
                    // Falls back to StationName when the channel has an empty description.
                    clonedChannel.Description = (channel.Description.Length > 0) ? channel.Description : channel.StationName;
                    clonedChannel.StationName = channel.StationName;

                }
            }
        }

        /// <summary>
        /// Refreshed at the start of each DataPreparation and in LoadFavorites. It selects the
        /// layout path and which channel key (ChannelID_Number or ChannelID_Number_FavId) is
        /// matched against group members.
        /// </summary>
        private Boolean _isEPGAvailable = false;

        /// <summary>
        /// Rebuilds the whole grid for the current position, interval, size and group. It sets the
        /// day bounds and week-day flags, the half-hour header cells, and the visible rows with the
        /// programmes that overlap the span, all measured in pixels.
        /// </summary>
        public void DataPreparation()
        {
            // Reads the guide flag on every call, so a device change is picked up on the next
            // rebuild.
            SlingDirectoryXAML directory = Application.Current.FindResource("IxdarelDirectory") as SlingDirectoryXAML;
            _isEPGAvailable = (directory.CurrentIxdarel != null && directory.CurrentIxdarel.IsEPGAvailable);

            if (!_isEPGAvailable)
            {
                DataPreparationNonEPGFavs();
                return;
            }

            // The now line is moved even when no rows are shown.
            UpdateTimeLineMargin();

            if (ChannelPosition < 1)
            {
                this.FormedEPGChannelCollection.Clear();
                FavoriteGroupPreparation();
                return;
            }

            // Reset before the rows are rebuilt; the programme loop overwrites it if a visible
            // programme is selected.
            this._deltaChannelSelect = -1;

            // calc day bounds
            TimeSpan dayBegin = TimeSpan.FromTicks(DateTimeTicksPosition);
            // Whole days since tick zero. For example, a position of 3.5 days gives day 3, so the
            // day begins at exactly 3 days in ticks.
            long totalDay = (long)Math.Floor(dayBegin.TotalDays);
            DateTimeTicksBeginDay = TimeSpan.FromDays(totalDay).Ticks;
            // The next midnight minus one interval. With a 90-minute interval this is 22:30, the
            // last start at which the span stays within the day.
            DateTimeTicksEndDay = TimeSpan.FromDays(totalDay + 1).Ticks - TimeSpan.FromMinutes(TimeIntervalMinutes).Ticks;

            // Marks the week-day entry whose TotalDays equals the current day. Its width is
            // refreshed here because it depends on ActualWidth.
            for (int i = 0; i < WeekDayCollection.Count; i++)
            {
                WeekDayCollection[i].IsSelected = totalDay == WeekDayCollection[i].TotalDays;
                WeekDayCollection[i].IsChecked = WeekDayCollection[i].IsSelected && IsHoursMode;
                WeekDayCollection[i].Width = ActualWidth / 7.0;
            }
            // setting time column
            TimeSpan time = TimeSpan.FromTicks(DateTimeTicksPosition);
            // Index of the half hour at or before the position. For example, 10:15 on day 0 gives
            // 20, which is 10:00.
            long minTime = (long)Math.Floor(time.TotalHours * 2);
            // Adds one cell per whole 30 minutes of interval. With 90 minutes, indices 20 to 23
            // give four cells (10:00, 10:30, 11:00 and 11:30), so the strip covers the span's
            // partial start.
            long maxTime = minTime + (long)Math.Floor(TimeIntervalMinutes / 30.0);
            for (long i = minTime; i <= maxTime; i++)
            {
                TimeCell timeCell;
                // Cells are reused by index or appended. The collection is only ever added to
                // here.
                if (TimeCellCollection.Count == i - minTime)
                {
                    timeCell = new TimeCell();
                    TimeCellCollection.Add(timeCell);
                }
                else
                    timeCell = TimeCellCollection[Convert.ToInt32(i - minTime)];

                DateTime currentDate = new DateTime(TimeSpan.FromHours((double)i / 2).Ticks);
                timeCell.GMTDateTime = currentDate.ToShortTimeString();
                // 30 minutes at the current pixels-per-minute scale.
                timeCell.Width = 30 * ActualWidth / TimeIntervalMinutes;
                // Parity of the half-hour count since tick zero.
                timeCell.IsEven = currentDate.Ticks / TimeSpan.FromMinutes(30).Ticks % 2 == 0;

                // The first cell is shifted left by the gap between its half hour and the
                // position, keeping labels aligned with programme blocks. For 10:00 against a
                // 10:15 position at 10 px per minute, the margin is -150.
                if (i == minTime)
                {
                    Thickness margin = timeCell.Margin;
                    TimeSpan dayStart = TimeSpan.FromHours(minTime / 2.0);
                    TimeSpan delta = TimeSpan.FromTicks(dayStart.Ticks - DateTimeTicksPosition);
                    margin.Left = (delta.TotalMinutes * ActualWidth / TimeIntervalMinutes);
                    timeCell.Margin = margin;
                }
            }

            // preparation channels collection
            EPGChannelCollection allChannelList = AllChannelList;

            int minPosition = ChannelPosition - 1;
            // Same window as in the non-guide path: up to MaxChannelsView + 1 rows, clamped to the
            // last channel.
            int maxPosition = ChannelPosition - 1 + MaxChannelsView > allChannelList.Count - 1 ? allChannelList.Count - 1 : ChannelPosition - 1 + MaxChannelsView;

            if (maxPosition - minPosition > -1)
            {
                // Drops surplus rows from the end so reused rows match the window size; for
                // example, 15 existing rows for a window of 3 to 10 gives 15 - 1 - 10 + 3 = 7,
                // leaving 8.
                int removeCount = FormedEPGChannelCollection.Count - 1 - maxPosition + minPosition;
                for (int i = 0; i < removeCount; i++)
                    FormedEPGChannelCollection.RemoveAt(FormedEPGChannelCollection.Count - 1);
            }
            else
                FormedEPGChannelCollection.Clear();

            // Each row is refreshed in place, so bindings on an existing row object see property
            // updates rather than a replaced object.
            for (int i = minPosition; i <= maxPosition; i++)
            {
                EPGChannel channel = allChannelList[i];
                EPGChannel clonedChannel;

                if (i - minPosition == FormedEPGChannelCollection.Count)
                {
                    clonedChannel = new EPGChannel();
                    FormedEPGChannelCollection.Add(clonedChannel);
                }
                else
                    clonedChannel = FormedEPGChannelCollection[i - minPosition];

                // ActualProgramCount counts only the real programmes copied for this span.
                // BinarySearch stops at it, so the trailing empty programme and stale reused
                // entries are never matched.
                clonedChannel.ActualProgramCount = 0;
                clonedChannel.Visibility = System.Windows.Visibility.Visible;
                clonedChannel.CallSign = channel.CallSign;
                clonedChannel.ChannelID = channel.ChannelID;
                clonedChannel.ChannelNumber = channel.ChannelNumber;
                clonedChannel.LogoURL = channel.LogoURL;
                clonedChannel.Network = channel.Network;
                clonedChannel.Height = ActualHeight / MaxChannelsView;
                clonedChannel.EPGChannelDataProvider = channel;
                clonedChannel.IsFavorite = channel.IsFavorite;
                clonedChannel.IsSelected = channel.IsSelected;
                clonedChannel.Description = channel.StationName;
                clonedChannel.StationName = channel.StationName;

                // Programmes airing at the span's start and end. -1 means no programme covers that
                // instant, for example before the schedule starts, after it ends, or in a gap.
                int indexMinProgram = BinarySearch(channel, DateTimeTicksPosition);
                int indexMaxProgram = BinarySearch(channel, DateTimeTicksPosition + TimeSpan.FromMinutes(this.TimeIntervalMinutes).Ticks);

                // Nothing airs at the view start, but the first programme starts inside the span.
                // That holds when the end search found a programme, or when the first programme
                // starts no later than the span end. In either case the row starts from programme
                // 0.
                if (indexMinProgram < 0 && channel.EPGProgramCollection.Count > 0)
                    if ((channel.EPGProgramCollection[0].GMTStartDateTime.Ticks > DateTimeTicksPosition) &&
                        (!(indexMaxProgram <= -1 && channel.EPGProgramCollection[0].GMTStartDateTime.Ticks > DateTimeTicksPosition + new TimeSpan(0, TimeIntervalMinutes, 0).Ticks)))
                    {
                        indexMinProgram = 0;
                    }

                // Nothing airs at the span end, but the last programme starts before it, so the
                // schedule runs out inside the view and the row ends at the last programme.
                if (indexMaxProgram < 0 && channel.EPGProgramCollection.Count > 0 && indexMinProgram > -1)
                    if (channel.EPGProgramCollection[channel.EPGProgramCollection.Count - 1].GMTStartDateTime.Ticks < DateTimeTicksPosition + new TimeSpan(0, TimeIntervalMinutes, 0).Ticks)
                        indexMaxProgram = channel.EPGProgramCollection.Count - 1;

                // A start index past the end index repeats both adjustments above, so that an
                // unusable pair can be replaced by bounds taken from the schedule's ends.
                if (indexMinProgram > indexMaxProgram && channel.EPGProgramCollection.Count > 0)
                {
                    if (channel.EPGProgramCollection[0].GMTStartDateTime.Ticks > DateTimeTicksPosition &&
                        !(indexMaxProgram <= -1 && channel.EPGProgramCollection[0].GMTStartDateTime.Ticks > DateTimeTicksPosition + new TimeSpan(0, TimeIntervalMinutes, 0).Ticks))
                    {
                        indexMinProgram = 0;
                    }

                    if (indexMinProgram > -1)
                        if (channel.EPGProgramCollection[channel.EPGProgramCollection.Count - 1].GMTStartDateTime.Ticks < DateTimeTicksPosition + new TimeSpan(0, TimeIntervalMinutes, 0).Ticks)
                            indexMaxProgram = channel.EPGProgramCollection.Count - 1;
                }

                // Copies the overlapping programmes, then puts one empty programme after them. A
                // row with no usable bounds instead turns its first existing entry into a
                // placeholder.
                if (indexMinProgram > -1 && indexMaxProgram > -1)
                {
                    EPGProgram clonedProgram;
                    for (int j = indexMinProgram; j <= indexMaxProgram; j++)
                    {
                        clonedChannel.ActualProgramCount++;
                        EPGProgram program = channel.EPGProgramCollection[j];
                        if (j - indexMinProgram == clonedChannel.EPGProgramCollection.Count)
                        {
                            clonedProgram = new EPGProgram();
                            clonedChannel.EPGProgramCollection.Add(clonedProgram);
                        }
                        else
                            clonedProgram = clonedChannel.EPGProgramCollection[j - indexMinProgram];

                        clonedProgram.EpisodeId = program.EpisodeId;
                        clonedProgram.Duration = program.Duration;
                        clonedProgram.GMTStart = program.GMTStart;
                        // Start and end are copied only for programmes with a duration; a reused
                        // entry otherwise keeps its previous times.
                        if (program.Duration != 0)
                        {
                            clonedProgram.GMTStartDateTime = program.GMTStartDateTime;
                            clonedProgram.GMTEndDateTime = program.GMTEndDateTime;
                        }
                        clonedProgram.Description = program.Description;
                        clonedProgram.Title = program.Title;
                        // Duration in minutes at the pixels-per-minute scale. For example, a
                        // 60-minute programme at 10 px per minute is 600 wide.
                        clonedProgram.Width = program.Duration * this.ActualWidth / TimeIntervalMinutes;
                        clonedProgram.Owner = clonedChannel;
                        clonedProgram.IsSelected = program.IsSelected;
                        clonedProgram.DataProvider = program;
                        // Records the selected programme's row offset from the top row (absolute
                        // index i minus top index ChannelPosition - 1), which
                        // ProcessKeyboardNavigation uses.
                        if (clonedProgram.IsSelected)
                            this._deltaChannelSelect = i - ChannelPosition + 1;
                        clonedProgram.IsLeftBorder = false;
                        Thickness thc = program.Margin;
                        // The first programme is shifted by its start relative to the view. A
                        // programme that began before the view gets a negative margin and
                        // IsLeftBorder, so its start is clipped. The other programmes keep the
                        // source programme's margin.
                        if (j == indexMinProgram)
                        {
                            TimeSpan delta = TimeSpan.FromTicks(clonedProgram.GMTStartDateTime.Ticks - DateTimeTicksPosition);
                            thc.Left = delta.TotalMinutes * this.ActualWidth / TimeIntervalMinutes;
                            if (thc.Left < 0)
                                clonedProgram.IsLeftBorder = true;
                        }
                        clonedProgram.Margin = thc;

                        thc = clonedProgram.RightMargin;
                        thc.Right = 0;
                        clonedProgram.IsRightBorder = false;
                        // For the last programme, the pixels by which its end runs past the span
                        // end. The expression start + (duration - interval) - position equals end
                        // - (position + interval).
                        if (j == indexMaxProgram)
                        {
                            // For example, with a view of 10:00 to 11:30 and a 60-minute programme
                            // from 11:00, the end is 12:00. The overshoot is 30 minutes, so at 10
                            // px per minute the right margin is 300 and IsRightBorder is set.
                            TimeSpan delta = TimeSpan.FromTicks(clonedProgram.GMTStartDateTime.Ticks + TimeSpan.FromMinutes(clonedProgram.Duration - TimeIntervalMinutes).Ticks - DateTimeTicksPosition);
                            thc.Right = (delta.TotalMinutes) * this.ActualWidth / TimeIntervalMinutes;
                            thc.Right = thc.Right < 0 ? 0 : thc.Right;
                            clonedProgram.IsRightBorder = thc.Right > 0;
                        }
                        clonedProgram.RightMargin = thc;
                    }
                    // add zero program
                    if (indexMaxProgram - indexMinProgram + 1 == clonedChannel.EPGProgramCollection.Count)
                    {
                        clonedProgram = new EPGProgram();
                        clonedChannel.EPGProgramCollection.Add(clonedProgram);
                    }
                    else
                        clonedProgram = clonedChannel.EPGProgramCollection[indexMaxProgram - indexMinProgram + 1];

                    Thickness thcZero = clonedProgram.Margin;
                    thcZero.Left = 0;
                    clonedProgram.Margin = thcZero;

                    thcZero = clonedProgram.RightMargin;
                    thcZero.Right = 0;
                    clonedProgram.RightMargin = thcZero;

                    clonedProgram.EpisodeId = "";
                    clonedProgram.Duration = 0;
                    clonedProgram.GMTStart = "";
                    clonedProgram.GMTStartDateTime = new DateTime(0);
                    clonedProgram.GMTEndDateTime = new DateTime(0);
                    clonedProgram.Description = "";
                    clonedProgram.Title = "";
                    // The empty programme spans the full width, with no times, no data provider
                    // and no borders.
                    clonedProgram.Width = this.ActualWidth;
                    clonedProgram.Owner = clonedChannel;
                    clonedProgram.IsSelected = false;
                    clonedProgram.DataProvider = null;
                    clonedProgram.IsRightBorder = false;
                    clonedProgram.IsLeftBorder = false;
                }
                else
                {
                    // Rows with no usable programmes show a single placeholder titled No Guide
                    // Data. This happens only when the reused row already holds an entry, so a
                    // freshly created row gets nothing.
                    if (clonedChannel.EPGProgramCollection.Count > 0)
                    {
                        // add zero program
                        EPGProgram clonedProgram = clonedChannel.EPGProgramCollection[0];

                        Thickness thcZero = clonedProgram.Margin;
                        thcZero.Left = 0;
                        clonedProgram.Margin = thcZero;

                        thcZero = clonedProgram.RightMargin;
                        thcZero.Right = 0;
                        clonedProgram.RightMargin = thcZero;

                        clonedProgram.EpisodeId = "";
                        clonedProgram.Duration = 0;
                        clonedProgram.GMTStart = "";
                        clonedProgram.GMTStartDateTime = new DateTime(0);
                        clonedProgram.GMTEndDateTime = new DateTime(0);
                        clonedProgram.Description = "";
                        clonedProgram.Title = "No Guide Data";
                        clonedProgram.Width = this.ActualWidth;
                        clonedProgram.Owner = clonedChannel;
                        clonedProgram.IsSelected = false;
                        clonedProgram.DataProvider = null;
                        clonedProgram.IsRightBorder = false;
                        clonedProgram.IsLeftBorder = false;
                    }
                }
            }
        }

        /// <summary>
        /// Jumps to the current half hour and selects what is airing now on the given row. A null
        /// channel is ignored.
        /// </summary>
        public void SelectChannel(EPGChannel channel)
        {
            if (channel == null)
                return;

            // Moving the position rebuilds the rows if the value changes, so the search below sees
            // the programmes copied for the current window.
            this.GoToRealTime();
            long nowTime = DateTime.Now.Ticks;

            // Searches the row's copied programmes, limited by ActualProgramCount, for the
            // programme covering now.
            int epgIndex = this.BinarySearch(channel, nowTime);
            if (epgIndex > -1)
            {
                EPGDirectory.EPGControlSelectedProgram = channel.EPGProgramCollection[epgIndex];
                EPGDirectory.SelectedChannel = channel.EPGChannelDataProvider;
                // The directory channel's provider link is pointed back at itself, so code that
                // follows EPGChannelDataProvider from it also lands on the directory channel.
                if (EPGDirectory.SelectedChannel != null)
                    EPGDirectory.SelectedChannel.EPGChannelDataProvider = EPGDirectory.SelectedChannel;
            }
            else
            {
                // With no programme airing now, a channel whose number contains a dot, or any
                // channel in the non-guide mode, is still selected as a channel. Other channels
                // clear both programme selections.
                if (channel.ChannelNumber.Contains(".") || !_isEPGAvailable)
                {
                    EPGDirectory.SelectedChannel = channel.EPGChannelDataProvider;
                    if (EPGDirectory.SelectedChannel != null)
                        EPGDirectory.SelectedChannel.EPGChannelDataProvider = EPGDirectory.SelectedChannel;
                }
                else
                {
                    EPGDirectory.EPGControlSelectedProgram = null;
                    EPGDirectory.SelectedProgram = null;
                }
            }
        }

        public void GoToRealTime()
        {
            // Rounds now down to a 30-minute boundary: floor(total minutes / 30) × 30 × 60 seconds
            // in ticks. For example, 10:47 becomes 10:30.
            DateTimeTicksPosition = (long)Math.Floor(TimeSpan.FromTicks(DateTime.Now.Ticks).TotalMinutes / 30) * 30 * 60 * TimeSpan.TicksPerSecond;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            PageMessageBox pageMessageBox = this.GetTemplateChild("PART_PageMessageBoxNotUniqueName") as PageMessageBox;
            if (pageMessageBox != null)
            {
                // The message box is a template part. If the template lacks it, no OK handler is
                // attached.
                pageMessageBox.ButtonOk += new RoutedEventHandler(pageMessageBox_ButtonOk);
            }
        }

        /// <summary>
        /// Confirming the message switches to edit mode and hides the box.
        /// </summary>
        void pageMessageBox_ButtonOk(object sender, RoutedEventArgs e)
        {
            IsEditMode = true;
            PageMessageBox pageMessageBox = this.GetTemplateChild("PART_PageMessageBoxNotUniqueName") as PageMessageBox;
            if (pageMessageBox != null)
            {
                pageMessageBox.Visibility = Visibility.Collapsed;
            }
        }

        void EPGControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DataPreparation();
        }

        /// <summary>
        /// Runs when the directory finishes a download. It lays out the week, sets the slider
        /// range, prepares groups, and sets defaults for the row and time positions.
        /// </summary>
        void EPGDirectory_DownloadEPGFinished()
        {
            SetWeek();

            DateTime start = new DateTime(EPGDirectory.GMTDateTimeTicksStart);
            int dayOfWeek = (int)start.DayOfWeek;

            // Number of whole weeks the guide spans, counted from the Sunday that starts the first
            // week. For example, a Wednesday start (3) with a 14-day span gives floor(17 / 7) = 2.
            WeekPosMax = (int)Math.Floor((TimeSpan.FromTicks(EPGDirectory.GMTDateTimeTicksEnd - EPGDirectory.GMTDateTimeTicksStart).TotalDays + dayOfWeek) / 7.0);

            FavoriteGroupPreparation();
            // Setting either default position already rebuilds the grid through its callback, so
            // the explicit rebuild runs only when neither default was needed.
            bool paint = true;
            if (ChannelPosition < 1 && EPGDirectory.EPGChannelCount > 0)
            {
                ChannelPosition = 1;
                paint = false;
            }
            if (DateTimeTicksPosition < 1)
            {
                DateTimeTicksPosition = EPGDirectory.GMTDateTimeTicksStart;
                paint = false;
            }
            if (paint)
                DataPreparation();
            // Always runs last.
            UpdateSliderVisual();
        }

        /// <summary>
        /// Moves the position forward one second and back, firing the position callback twice. Each
        /// firing rebuilds the grid and raises DateTimePositionChanged, even though the value ends
        /// up unchanged.
        /// </summary>
        void UpdateSliderVisual()
        {
            long savedPosition = DateTimeTicksPosition;
            DateTimeTicksPosition = DateTimeTicksPosition + TimeSpan.TicksPerSecond;
            DateTimeTicksPosition = savedPosition;
        }
        void CalcScrollbarCount(int channelListCount)
        {
            // Channels minus page size plus one. For example, 30 channels with 12 per page gives
            // 19. A negative result becomes 2; for example, 5 channels gives -6, so 2.
            int scrollbarCount = channelListCount - MaxChannelsView + 1;
            if (scrollbarCount < 0)
                scrollbarCount = 2;
            EPGChannelCount = scrollbarCount;
        }

        /// <summary>
        /// Rebuilds after the directory's selection changes. Unless a key step caused the change,
        /// it remembers the selected programme's midpoint offset from the view start.
        /// </summary>
        void EPGDirectory_SelectionChanged()
        {
            DataPreparation();
            if (!_isKeyDown)
            {
                // Halves each tick value before adding so the sum cannot overflow. For example, a
                // 10:00 to 11:00 programme viewed from 9:30 gives a midpoint of 10:30, an offset
                // of 60 minutes in ticks.
                if (EPGDirectory.SelectedProgram != null)
                    _deltaTimeSelect = EPGDirectory.SelectedProgram.GMTStartDateTime.Ticks / 2 + EPGDirectory.SelectedProgram.GMTEndDateTime.Ticks / 2 - DateTimeTicksPosition;
                else
                    _deltaTimeSelect = 0;
            }
            _isKeyDown = false;
        }

        /// <summary>
        /// When true, leaving edit mode skips StoreFavoriteChannels. IsEditModeChanged clears the
        /// flag afterwards.
        /// </summary>
        public Boolean DiscardChanges { get; set; }

        /// <summary>
        /// Returns the index of the programme whose start-to-end range, inclusive at both ends,
        /// contains the time, or -1. It assumes programmes are sorted by start time.
        /// </summary>
        private int BinarySearch(EPGChannel channel, Int64 timePosition)
        {
            Int32 first, middle, last, remainder;
            first = 0;
            // Searches only the first ActualProgramCount entries when that count is non-negative,
            // otherwise the whole collection. A count of 0 makes last -1, so the search returns -1
            // at once.
            last = channel.ActualProgramCount < 0 ? channel.EPGProgramCollection.Count - 1 : channel.ActualProgramCount - 1;

            if (last < 0)
                return -1;

            // The last programme is tested first, so a time inside it returns without looping.
            if (channel.EPGProgramCollection[last].GMTStartDateTime.Ticks + TimeSpan.FromMinutes(channel.EPGProgramCollection[last].Duration).Ticks >= timePosition &&
                channel.EPGProgramCollection[last].GMTStartDateTime.Ticks <= timePosition)
                return last;

            // Halves the range: a middle programme that starts after the time moves last down, one
            // that ends before it moves first up, and otherwise the middle is returned. For
            // example, with 10:00, 10:30 and 11:00 starts of 30, 30 and 60 minutes, 10:40 hits
            // index 1 on the first pass.
            while (first != last)
            {
                middle = first + Math.DivRem(last - first, 2, out remainder);
                if (channel.EPGProgramCollection[middle].GMTStartDateTime.Ticks > timePosition)
                    last = middle;
                else
                    if ((channel.EPGProgramCollection[middle].GMTStartDateTime.Ticks + TimeSpan.FromMinutes(channel.EPGProgramCollection[middle].Duration).Ticks) < timePosition)
                {
                    // When first equals middle, the range has narrowed to two adjacent entries.
                    // Only the checks on the last entry below can yield a match before the method
                    // returns -1.
                    if (first == middle)
                    {
                        if (channel.EPGProgramCollection[last].GMTStartDateTime.Ticks >= timePosition)
                        {
                            if (channel.EPGProgramCollection[last].GMTStartDateTime.Ticks + TimeSpan.FromMinutes(channel.EPGProgramCollection[last].Duration).Ticks <= timePosition)
                                return last;
                        }
                        return -1;
                    }
                    else
                        first = middle;
                }
                else
                    return middle;
            }
            return -1;
        }

        /// <summary>
        /// Unsubscribing the old directory first keeps only the current one driving rebuilds.
        /// Delegates compare by target and method, so the new delegate instance removes the earlier
        /// subscription.
        /// </summary>
        void EPGDirectoryChanged(EPGDirectory oldValue, EPGDirectory newValue)
        {
            if (oldValue != null)
            {
                oldValue.DownloadEPGFinished -= new EPGDirectory.SimpleDelegate(EPGDirectory_DownloadEPGFinished);
                oldValue.SelectionChanged -= new EPGDirectory.SimpleDelegate(EPGDirectory_SelectionChanged);
            }

            if (newValue != null)
            {
                newValue.DownloadEPGFinished += new EPGDirectory.SimpleDelegate(EPGDirectory_DownloadEPGFinished);
                newValue.SelectionChanged += new EPGDirectory.SimpleDelegate(EPGDirectory_SelectionChanged);
            }
        }

        void DateTimePosChanged(Int64 oldValue, Int64 newValue)
        {
            DataPreparation();
            if (DateTimePositionChanged != null)
                DateTimePositionChanged();
        }

        /// <summary>
        /// Refreshes row counts and the filtered channel list for the selected group. For the first
        /// group, the non-guide mode empties everything and the guide mode counts every directory
        /// channel. Other groups are rebuilt from their member keys and the view resets to the top.
        /// </summary>
        public void FavoriteGroupPreparation()
        {
            if (EPGDirectory != null && SelectedFavoriteGroup != null)
            {
                if (Favorites.IndexOf(SelectedFavoriteGroup) == 0)
                {
                    if (!_isEPGAvailable)
                    {
                        // Zeroing ChannelPosition triggers a rebuild, which comes back here
                        // through the ChannelPosition < 1 path. By then both values are unchanged,
                        // so no further callbacks fire.
                        this.ChannelCount = 0;
                        this.ChannelPosition = 0;
                        this._favoriteChannelList.Clear();
                        return;
                    }
                    this.ChannelCount = EPGDirectory.EPGChannelCollection.Count;
                    CalcScrollbarCount(ChannelCount);
                }
            }
            // The filtered list is rebuilt from scratch each time.
            _favoriteChannelList.Clear();
            if (SelectedFavoriteGroup != null)
            {
                if (Favorites.IndexOf(SelectedFavoriteGroup) != 0)
                {
                    for (int i = 0; i < EPGDirectory.EPGChannelCollection.Count; i++)
                    {
                        EPGChannel channel = EPGDirectory.EPGChannelCollection[i];
                        // Group members are key strings built by LoadFavoriteGroups or
                        // LoadFavoriteGroupsNonUSA, matched against the channel's key for the
                        // current mode. Every directory channel's IsFavorite flag is rewritten,
                        // not only the members'.
                        if (SelectedFavoriteGroup.Channels.Contains(_isEPGAvailable ? channel.ChannelID_Number : channel.ChannelID_Number_FavId))
                        {
                            channel.IsFavorite = true;
                            _favoriteChannelList.Add(channel);
                        }
                        else
                            channel.IsFavorite = false;
                    }
                    // Setting the count and position may already rebuild through the callbacks;
                    // the explicit DataPreparation covers the case where neither value changed.
                    ChannelCount = AllChannelList.Count;
                    ChannelPosition = 1;
                    DataPreparation();
                    CalcScrollbarCount(ChannelCount);
                }
            }
        }

        void SelectedFavoriteGroupChanged(FavoriteGroup oldValue, FavoriteGroup newValue)
        {
            if (EPGDirectory != null)
                FavoriteGroupPreparation();
        }

        /// <summary>
        /// Resets every directory channel's IsFavorite flag to the selected group's saved
        /// membership, discarding unsaved edits to the flags.
        /// </summary>
        public void RestoreFavoriteGroup()
        {
            foreach (EPGChannel channel in EPGDirectory.EPGChannelCollection)
            {
                channel.IsFavorite = SelectedFavoriteGroup.Channels.Contains(_isEPGAvailable ? channel.ChannelID_Number : channel.ChannelID_Number_FavId);
            }
        }

        /// <summary>
        /// True when any flagged channel is not in the group, or when the numbers differ. For
        /// example, a group of three keys with those three flagged gives false; with only two
        /// flagged, it gives true.
        /// </summary>
        public bool IsFavoriteChannelsChanged()
        {
            int count = 0;

            IList<String> favoriteChannels = SelectedFavoriteGroup.Channels;
            foreach (EPGChannel channel in EPGDirectory.EPGChannelCollection)
            {
                if (channel.IsFavorite)
                {
                    if (!favoriteChannels.Contains(_isEPGAvailable ? channel.ChannelID_Number : channel.ChannelID_Number_FavId))
                        return true;
                    count++;
                }
            }

            // After the loop every flagged channel is a member, so a different count means some
            // member is no longer flagged.
            return count != favoriteChannels.Count;
        }

        /// <summary>
        /// True as soon as any directory channel is flagged.
        /// </summary>
        public bool AreFavoriteChannelsSelected()
        {
            bool result = false;
            foreach (EPGChannel channel in EPGDirectory.EPGChannelCollection)
            {
                if (channel.IsFavorite)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces the selected group's Channels with the keys of the flagged channels, in
        /// directory order.
        /// </summary>
        public void StoreFavoriteChannels()
        {
            ChannelList favoriteChannels = new ChannelList();

            foreach (EPGChannel channel in EPGDirectory.EPGChannelCollection)
            {
                if (channel.IsFavorite)
                {
                    favoriteChannels.Add(_isEPGAvailable ? channel.ChannelID_Number : channel.ChannelID_Number_FavId);
                }
            }

            SelectedFavoriteGroup.Channels = favoriteChannels;
        }

        /// <summary>
        /// A null group is reported as Ok. A name that is empty or only whitespace is Empty.
        /// </summary>
        public FavoriteGroupNameError ValidateFavoriteGroupName(FavoriteGroup group)
        {
            FavoriteGroupNameError error = FavoriteGroupNameError.Ok;

            if (group != null)
            {
                if (string.IsNullOrEmpty(group.Name) || group.Name.Trim().Length == 0)
                    error = FavoriteGroupNameError.Empty;
                else
                    if (Algorithms.Count(this.Favorites, x => group.Name == x.Name) > 1)
                    error = FavoriteGroupNameError.Duplicated;
            }

            return error;
        }

        /// <summary>
        /// Edit-mode transitions sync the channels' IsFavorite flags with the selected group's
        /// membership. The first group is never edited, so it returns early.
        /// </summary>
        void IsEditModeChanged(bool oldValue, bool newValue)
        {
            // Favorites always holds at least the default group after ResetFavorites, so index 0
            // exists.
            if (SelectedFavoriteGroup == null)
            {
                SelectedFavoriteGroup = this.Favorites[0];
            }
            if (Favorites.IndexOf(SelectedFavoriteGroup) == 0)
                return;

            if (newValue)
            {
                foreach (EPGChannel channel in EPGDirectory.EPGChannelCollection)
                {
                    channel.IsFavorite = SelectedFavoriteGroup.Channels.Contains(_isEPGAvailable ? channel.ChannelID_Number : channel.ChannelID_Number_FavId);
                }
            }
            else if (!DiscardChanges)
            {
                StoreFavoriteChannels();
            }

            // Rebuilds the filtered list from the group's possibly new membership.
            FavoriteGroupPreparation();
            if (_isEPGAvailable)
            {
                DataPreparation();
            }

            if (this.DiscardChanges)
            {
                this.DiscardChanges = false;
            }
        }

        /// <summary>
        /// Computes the Sunday-to-Saturday week containing the directory's start plus WeekPos
        /// weeks, and fills seven day entries for it.
        /// </summary>
        void SetWeek()
        {
            DateTime start = new DateTime(EPGDirectory.GMTDateTimeTicksStart);
            DateTime week = start + System.TimeSpan.FromDays(7.0 * WeekPos);

            // Day number of the target date minus its DayOfWeek, where Sunday is 0. For example, a
            // Wednesday start with WeekPos 0 steps back three days to the Sunday at midnight;
            // WeekPos 1 lands seven days later.
            DateTimeTicksBeginWeek = TimeSpan.FromDays((int)Math.Floor(TimeSpan.FromTicks(EPGDirectory.GMTDateTimeTicksStart).TotalDays + (7.0 * WeekPos)) - (int)week.DayOfWeek).Ticks;
            // The week ends one interval before the following Sunday, mirroring the day end bound.
            DateTimeTicksEndWeek = DateTimeTicksBeginWeek + TimeSpan.FromDays(7).Ticks - TimeSpan.FromMinutes(TimeIntervalMinutes).Ticks;

            // Always seven entries, reused or appended by index.
            for (int i = 0; i < 7; i++)
            {
                WeekDay weekDay;
                if (WeekDayCollection.Count == i)
                {
                    weekDay = new WeekDay();
                    WeekDayCollection.Add(weekDay);
                }
                else
                    weekDay = WeekDayCollection[i];

                long ticks = DateTimeTicksBeginWeek + TimeSpan.FromDays(i).Ticks;
                weekDay.Name = new DateTime(ticks).DayOfWeek.ToString();
                weekDay.Width = ActualWidth / 7.0;
                long totalDay = (long)Math.Floor(TimeSpan.FromTicks(ticks).TotalDays);
                long parity = 0;
                // Parity of the absolute day number.
                Math.DivRem(totalDay, 2, out parity);
                weekDay.IsEven = (parity == 0);
                weekDay.TotalDays = totalDay;
                weekDay.Date = new DateTime(ticks);
            }
        }

        /// <summary>
        /// Keeps the view inside the newly chosen week by moving the position by the same number of
        /// days. For example, 0 to 1 adds 7 days and 1 to 0.5 subtracts 3.5 days.
        /// </summary>
        void WeekPosChanged(double oldValue, double newValue)
        {
            SetWeek();
            double deltaDays = (newValue - oldValue) * 7.0;
            TimeSpan deltaTime = TimeSpan.FromDays(deltaDays);
            DateTimeTicksPosition = DateTimeTicksPosition + deltaTime.Ticks;
        }

        /// <summary>
        /// The static callbacks below forward each property change to the matching instance method,
        /// skipping objects that are not EPGControl.
        /// </summary>
        static void WeekPosChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EPGControl epgControl = d as EPGControl;
            if (epgControl != null)
            {
                epgControl.WeekPosChanged((double)e.OldValue, (double)e.NewValue);
            }
        }

        private static void IsEditModeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EPGControl epgControl = d as EPGControl;
            if (epgControl != null)
            {
                epgControl.IsEditModeChanged((Boolean)e.OldValue, (Boolean)e.NewValue);
            }
        }

        private static void SelectedFavoriteGroupChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EPGControl epgControl = d as EPGControl;
            if (epgControl != null)
            {
                epgControl.SelectedFavoriteGroupChanged(e.OldValue as FavoriteGroup, e.NewValue as FavoriteGroup);
            }
        }

        static void EPGDirectoryChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EPGControl epgControl = d as EPGControl;
            if (epgControl != null)
            {
                epgControl.EPGDirectoryChanged(e.OldValue as EPGDirectory, e.NewValue as EPGDirectory);
            }
        }

        /// <summary>
        /// Shared by ChannelPosition, TimeIntervalMinutes, ChannelCount and MaxChannelsView, so any
        /// of them rebuilds the whole grid.
        /// </summary>
        static void ChannelPositionChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EPGControl epgControl = d as EPGControl;
            if (epgControl != null)
            {
                epgControl.DataPreparation();
            }
        }

        static void DateTimePositionChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EPGControl epgControl = d as EPGControl;
            if (epgControl != null)
            {
                epgControl.DateTimePosChanged((long)e.OldValue, (long)e.NewValue);
            }
        }

        /// <summary>
        /// Starts an asynchronous favourites reload, but only when the session, finder, input type,
        /// and lineup or country differ from the last request. Replies are handled on the
        /// dispatcher by the On*Loaded methods.
        /// </summary>
        public void LoadFavorites ()
        {
            GetFavoritesGroupsCompletedHandler getGroupsCH = null;
            GetMemberShortcutLogosCompletedHandler getLogoCH = null;
            GetMemberShortcutFavouritesCompletedHandler getShortcutGroupsCH = null;
                       
            // This lookup sits outside the try block, so a missing resource is not caught here.
            PrivoLor account = (PrivoLor)Application.Current.FindResource("PrivoLor");
            try
            {
                SlingDirectoryXAML sd = (SlingDirectoryXAML)Application.Current.FindResource("IxdarelDirectory");
                IxdarelXAML currentIxdarel = sd.CurrentIxdarel;
                SlingSDK.Core.Ixdarel ixdarel = currentIxdarel.Ixdarel;
                SlingSDK.Core.Input currentInput = ixdarel.Inputs.CurrentInput;
                _currentInputTypeIntVal = "1";

                if (account != null)
                {
                    string sessionId = account.SessionId;
                    string finderId = currentIxdarel.FinderID;
                    string inputType = currentInput.TypeString;
                    string lineup = currentInput.LineupId;
                    int currentCountryID = currentInput.Country;
                    _isEPGAvailable = sd.CurrentIxdarel.IsEPGAvailable;
                    // The guide mode compares lineup, and the non-guide mode compares country in
                    // its place. Matching values skip the reload and keep the current groups.
                    if ((_isEPGAvailable && IsFavoritesParamsChanged(sessionId, finderId, inputType, lineup)) ||
                        (!_isEPGAvailable && IsFavoritesParamsChangedNonEPG(sessionId, finderId, inputType, currentCountryID)))
                    {
                        // Cleared by the completion handlers or by the catch below.
                        IsFavoriteGroupsLoadingInProgress = true;

                        if (!_isEPGAvailable)
                            _currentInputTypeIntVal = ((int)currentInput.Type).ToString();

                        // Drops back to the single default group, and leaves edit mode, before the
                        // reply arrives.
                        ResetFavorites();

                        FormedEPGChannelCollection.Clear();

                        if (_isEPGAvailable)
                        {
                            // These locals always start null, so each handler lambda is created on
                            // every reload. Each lambda captures the request parameters for the
                            // stale-reply check.
                            if (getGroupsCH == null)
                                getGroupsCH = (sender, args) => this.OnFavoriteGroupsLoaded(sender, args, sessionId, finderId, inputType, lineup);

                            Utils.TraceInformation("Start Loading Favourites. InputType: " + inputType);
                            _favoritesManager.GetFavoritesGroupsAsync(account.UserId, sessionId, finderId, inputType, lineup, getGroupsCH);
                        }
                        else
                        {
                            currentNonEPGFavSel = "";
                            if (getLogoCH == null)
                                getLogoCH = (sender, args) => OnLogosLoadedNonUSA(sender, args);

                            // Logos and groups are requested together; their replies can arrive in
                            // either order.
                            _favoritesManager.GetLogosCollectionAsyncNON_USA(sessionId, currentCountryID, getLogoCH);

                            if (getShortcutGroupsCH == null)
                                getShortcutGroupsCH = (sender, args) => OnFavoriteGroupsLoadedNonUSA(sender, args, sessionId, finderId, currentCountryID);

                            _favoritesManager.GetFavoritesGroupsAsyncNON_USA(account.UserId, sessionId, getShortcutGroupsCH);
                        }

                        // Recorded right after issuing the requests. OnFavoriteGroupsLoaded
                        // compares its captured values against these, so a reply for superseded
                        // parameters is ignored.
                        _currentSessionId = sessionId;
                        _currentFinderId = finderId;
                        _currentInputType = inputType;
                        _currentLineup = lineup;
                        _currentCountryID = currentCountryID;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the account or device state is logged, and the loading
                // flag is cleared so the UI does not wait forever.
                Utils.TraceException(ex);
                IsFavoriteGroupsLoadingInProgress = false;
            }
        }

        /// <summary>
        /// Selects the group whose Id equals the given id and records it as the current non-guide
        /// selection. It always clears the loading flag and the wait cursor. Dispatcher.Invoke runs
        /// the work on the UI thread, where bound properties must be changed.
        /// </summary>
        void OnDefaultFavListSelNonEPG_CompletedHandler(object sender, string selFav)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                new SimpleDelegate(() =>
                {
                    if (selFav.Length > 0)
                    {
                        foreach (FavoriteGroup grp in Favorites)
                        {
                            if (grp.Id == selFav)
                            {
                                currentNonEPGFavSel = selFav;
                                SelectedFavoriteGroup = grp;
                            }
                        }
                    }

                    this.IsFavoriteGroupsLoadingInProgress = false;
                    Mouse.OverrideCursor = null;
                }));
        }

        /// <summary>
        /// On success, replaces the logo list of the application's EPGDirectory resource and
        /// rebuilds its logo map. On failure, it only logs.
        /// </summary>
        void OnLogosLoadedNonUSA(object sender, ObreVel.ZenlaTor.GetMemberShortcutLogosResult arg)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                new SimpleDelegate(() =>
                {
                    if (arg.ErrorCode == ResultCode.Ok)
                    {
                        Non_EPG_LogoCollection logoCollection = LoadNonEPGLogos(arg.Data);
                        // Uses the application resource named EPGDirectory rather than this
                        // control's EPGDirectory property.
                        EPGDirectory eDirectory = Application.Current.Resources["EPGDirectory"] as EPGDirectory;
                        eDirectory.Non_EPG_Logos.Clear();
                        Algorithms.Assign(eDirectory.Non_EPG_Logos, logoCollection);
                        eDirectory.BuildLogoMap();
                    }
                    else
                     ObreVel.Utilities.Utils.TraceInformation("Error occurred while loading logos for favourites: " + arg.ErrorCode);
                }));
        }

        /// <summary>
        /// On success, rebuilds the group list for the non-guide mode. The loading flag is cleared
        /// either way.
        /// </summary>
        void OnFavoriteGroupsLoadedNonUSA(object sender, ObreVel.ZenlaTor.GetMemberShortcutFavouritesResult arg, string sessionId, string finderId, int countryID)
        { 
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                new SimpleDelegate(() =>
                {   
                    if (arg.ErrorCode == ResultCode.Ok)
                    {
                        EPGDirectory eDirectory = Application.Current.Resources["EPGDirectory"] as EPGDirectory;
                        // LoadFavoriteGroupsNonUSA passes each favourite channel to this
                        // directory, so its channel collection is emptied first.
                        eDirectory.EPGChannelCollection.Clear();
                        FavoriteGroupCollection favCollection = LoadFavoriteGroupsNonUSA(arg.Data);
                        Algorithms.Assign(this._favoritesNotModified, favCollection);
                        Algorithms.Assign(this.Favorites, favCollection);
                        // Selecting the first group runs FavoriteGroupPreparation when the
                        // selection actually changes.
                        this.SelectedFavoriteGroup = Favorites[0];
                    }
                    else
                        ObreVel.Utilities.Utils.TraceInformation("Error occurred while loading favorites: " + arg.ErrorCode);
                    this.IsFavoriteGroupsLoadingInProgress = false;
                }));
        }

        void OnFavoriteGroupsLoaded(object sender, GetFavoriteChannelListsResult arg, string sessionId, string finderId, string inputType, string lineup)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                new SimpleDelegate(() =>
                {
                    if (arg.ErrorCode == ResultCode.Ok)
                    {
                        FavoriteGroupCollection favCollection = LoadFavoriteGroups(arg.Data);
                        // Ignores the reply if a newer LoadFavorites call has changed the
                        // parameters, so an old reply cannot overwrite newer groups.
                        if (!IsFavoritesParamsChanged(sessionId, finderId, inputType, lineup))
                        {
                            Utils.TraceInformation("Favourites Loaded. InputType: " + inputType);
                            Algorithms.Assign(_favoritesNotModified, favCollection);
                            Algorithms.Assign(Favorites, favCollection);
                            this.SelectedFavoriteGroup = Favorites[0];
                        }
                    }
                    else
                        Utils.TraceInformation("Error occurred while loading favorites: " + arg.ErrorCode);
                    this.IsFavoriteGroupsLoadingInProgress = false;
                }));
        }

        /// <summary>
        /// Maps each shortcut channel to a logo entry, prefixing its image name with the base path.
        /// A null list gives an empty collection.
        /// </summary>
        static private Non_EPG_LogoCollection LoadNonEPGLogos(ShortcutChannels channelLists)
        {
            Non_EPG_LogoCollection logosCollection = new Non_EPG_LogoCollection();
            if (channelLists.ShortcutChannel != null)
            {
                foreach (ShortcutChannel sc in channelLists.ShortcutChannel)
                {
                    Non_EPG_Logo lg = new Non_EPG_Logo()
                    {
                       Description = sc.Description,
                       Caption = sc.Caption,
                       Signature = sc.Signature,
                       Command = sc.Command,
                       ShortcutChannelId = sc.ShortcutChannelId,
                       Image = Default_LOGOS_PATH_NON_USA + sc.Image
                    };
                    logosCollection.Add(lg);
                }
            }

            return logosCollection;
        }

        /// <summary>
        /// The default group comes first, followed by one group per server favourite. Channel keys
        /// join five fields with underscores: shortcut id, command, favourite channel id, caption
        /// and description.
        /// </summary>
        static private FavoriteGroupCollection LoadFavoriteGroupsNonUSA(MemberShortcutFavourites channelLists)
        {
            FavoriteGroupCollection fgList = new FavoriteGroupCollection();
            fgList.Add(MY_CHANNELS_GROUP);

            if (channelLists.MemberShortcutFavourite != null)
            {
                foreach (MemberShortcutFavourite msf in channelLists.MemberShortcutFavourite)
                {
                    ChannelList channels = new ChannelList();
                    if (msf.MemberShortcutFavouriteChannels != null)
                    {
                        foreach (MembershortcutFavouriteChannel mscf in msf.MemberShortcutFavouriteChannels.MembershortcutFavouriteChannel)
                        {
                            // The other methods read these keys back by position (index 2 in
                            // CommitFavoriteGroupsChanges, and 0, 1, 3 and 4 in
                            // AddChannelAsyncNonUSA). The positions hold only while no field
                            // contains an underscore.
                            channels.Add(mscf.ShortcutChannelId + "_" + mscf.Command + "_" + mscf.MemberShortcutFavouriteChannelId + "_" + mscf.Caption + "_" + mscf.Description);

                            ObreVel.Core.EPGDirectory eDirectory = Application.Current.Resources["EPGDirectory"] as ObreVel.Core.EPGDirectory;
                            eDirectory.ParseNonEPGFavChannelData(mscf);
                        }
                    }
                    FavoriteGroup fg = new FavoriteGroup()
                    {
                        Id = msf.MemberShortcutFavouriteId,
                        Name = msf.Description,
                        Channels = channels,
                        IsModified = false
                    };

                    fgList.Add(fg);
                }
            }
            return fgList;
        }
        /// <summary>
        /// The default group comes first, then one group per server list, with members keyed as
        /// StationNumber_ChannelNumber.
        /// </summary>
        static private FavoriteGroupCollection LoadFavoriteGroups(MemberFavouriteChannelLists channelLists)
        {
            FavoriteGroupCollection fgList = new FavoriteGroupCollection();

            fgList.Add(ALL_CHANNELS_GROUP);

            if (channelLists.MemberFavouriteChannelList != null)
            {
                foreach (MemberFavouriteChannelList mcl in channelLists.MemberFavouriteChannelList)
                {
                    ChannelList channels = new ChannelList();
                    if (mcl.MemberFavouriteChannels != null)
                    {
                        foreach (MemberFavouriteChannel mcf in mcl.MemberFavouriteChannels.MemberFavouriteChannel)
                        {
                            channels.Add(mcf.StationNumber + "_" + mcf.ChannelNumber);
                        }
                    }

                    FavoriteGroup fg = new FavoriteGroup()
                    {
                        Id = mcl.FavouriteListId,
                        Name = mcl.FavouriteListName,
                        Channels = channels,
                        IsModified = false
                    };

                    fgList.Add(fg);
                }
            }
            return fgList;
        }

        /// <summary>
        /// Any difference in the four request parameters means the guide-mode favourites must be
        /// reloaded.
        /// </summary>
        bool IsFavoritesParamsChanged(string sessionId, string finderId, string inputType, string lineup)
        {
            return (_currentSessionId != sessionId || _currentFinderId != finderId || _currentInputType != inputType || _currentLineup != lineup);
        }

        /// <summary>
        /// The non-guide variant compares country instead of lineup.
        /// </summary>
        bool IsFavoritesParamsChangedNonEPG(string sessionId, string finderId, string inputType, int countryID)
        {
            return (_currentSessionId != sessionId || _currentInputType != inputType || _currentFinderId != finderId || _currentCountryID != countryID);
        }

        /// <summary>
        /// Leaves a single default group for the current mode in both the live list and the
        /// snapshot, ends edit mode, and selects that group.
        /// </summary>
        void ResetFavorites()
        {
            Favorites.Clear();
            _favoritesNotModified.Clear();
            if (_isEPGAvailable)
            {
                Favorites.Add(ALL_CHANNELS_GROUP);
                _favoritesNotModified.Add(ALL_CHANNELS_GROUP);
            }
            else
            {
                Favorites.Add(MY_CHANNELS_GROUP);
                _favoritesNotModified.Add(MY_CHANNELS_GROUP);
            }
            this.IsEditMode = false;
            this.SelectedFavoriteGroup = Favorites[0];
        }

        /// <summary>
        /// True if the selected group has at least one channel not in OrigChannels; it stops at the
        /// first one found.
        /// </summary>
        public bool AreChannelsAddedToGroup()
        {
            foreach (string channel in GetAddedChannels(SelectedFavoriteGroup.Channels, SelectedFavoriteGroup.OrigChannels))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// New local groups: an empty Id means the server has not assigned one. Default names are
        /// excluded. Id must be non-null here.
        /// </summary>
        static IEnumerable<FavoriteGroup> GetCreatedFavoriteGroups(IEnumerable<FavoriteGroup> groups)
        {
            return Algorithms.Where(groups, x => x.Id.Length == 0 && x.Name != null && x.Name != ALL_CHANNELS && x.Name != MY_CHANNELS);
        }

        /// <summary>
        /// Old groups whose Id is missing from the new list, or whose Name is null, count as
        /// removed.
        /// </summary>
        static IEnumerable<FavoriteGroup> GetRemovedFavoriteGroups(IEnumerable<FavoriteGroup> newGroups, IEnumerable<FavoriteGroup> oldGroups)
        {
            return Algorithms.Where(oldGroups, x => GetFavoriteGroup(newGroups, x.Id) == null || x.Name == null);
        }

        static FavoriteGroup GetFavoriteGroup(IEnumerable<FavoriteGroup> collection, string id)
        {
            return Algorithms.Find(collection, x => x.Id == id);
        }

        /// <summary>
        /// Members present now but absent from the old list.
        /// </summary>
        static IEnumerable<string> GetAddedChannels(IEnumerable<string> newChannels, IEnumerable<string> oldChannels)
        {
            return Algorithms.Where(newChannels, x => GetFavoriteChannel(oldChannels, x) == null);
        }

        /// <summary>
        /// Members present in both lists, taken in the new list's order.
        /// </summary>
        static IEnumerable<string> GetUnchangedChannels(IEnumerable<string> newChannels, IEnumerable<string> oldChannels)
        {
            return Algorithms.Where(newChannels, x => GetFavoriteChannel(oldChannels, x) != null);
        }

        /// <summary>
        /// Returns the matching string itself, so the callers above test the result against null.
        /// </summary>
        static string GetFavoriteChannel(IEnumerable<string> collection, string id)
        {
            return Algorithms.Find(collection, x => x == id);
        }

        /// <summary>
        /// Groups flagged as modified that already exist on the server (non-empty Id), excluding
        /// the default groups.
        /// </summary>
        static IEnumerable<FavoriteGroup> GetModifiedFavoriteGroups(IEnumerable<FavoriteGroup> groups)
        {
            return Algorithms.Where(
                groups, x =>    x.IsModified == true &&
                                x.Id.Length > 0 &&
                                x.Name != ALL_CHANNELS &&
                                x.Name != MY_CHANNELS);
        }

        /// <summary>
        /// Completion handler for group creation. On success it stores the server Id on the local
        /// group; in the non-guide mode it then sends each member channel separately.
        /// </summary>
        void OnFavoritesGroupAdded(object sender, ZenlaTor.AddFavoriteGroupResult arg, bool epgFav)
        {
            FavoriteGroup group = arg.Group;
            string id = arg.Id;
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                new SimpleDelegate(() =>
                {
                    if (arg.ErrorCode == ResultCode.Ok)
                    {
                        group.Id = id;
                        Utils.TraceInformation("Favourites Group Added: [" + group.Name + ", " + group.Id + "]");
                        if (!epgFav)
                        {
                            foreach (string channel in group.Channels)
                                AddChannelAsyncNonUSA(group, channel);
                        }
                    }
                    else
                        Utils.TraceInformation("!!Favourites Group Not Added Succesfully: [" + group.Name + "]");
                }));
        }

        public void CommitFavoriteGroupsChanges()
        {
            // Leaving edit mode first runs IsEditModeChanged, which writes the flagged channels
            // into the selected group unless DiscardChanges is set, so pending edits are included.
            if (IsEditMode)
            {
                IsEditMode = false;
            }
            PrivoLor account = (PrivoLor)Application.Current.FindResource("PrivoLor");
            string userId = account.UserId;
            string sessionId = account.SessionId;
            string finderId = _currentFinderId;
            string inputType = _currentInputType;
            string lineup = _currentLineup;
            List<FavoriteGroup> groups = new List<FavoriteGroup>(Favorites);
            // The old snapshot is copied before being overwritten below, because the removal diff
            // needs it.
            List<FavoriteGroup> availableGroups = new List<FavoriteGroup>(_favoritesNotModified);
            // Modified groups are collected before their flags are cleared on the next line;
            // otherwise none would be found.
            List<FavoriteGroup> modifiedGroups = new List<FavoriteGroup>(GetModifiedFavoriteGroups(groups));
            Algorithms.ForEach(groups, x => x.IsModified = false);
            // Updated before any reply arrives, so later diffs start from the state just sent.
            Algorithms.Assign(_favoritesNotModified, Favorites);

            Utils.TraceInformation("Commiting Favorite groups. InputType: " + inputType);

            // Deletions are sent first, then creations, then updates. Each request is
            // asynchronous, so the server may finish them in any order.
            foreach (FavoriteGroup removedGroup in GetRemovedFavoriteGroups(groups, availableGroups))
            {
                String groupName = removedGroup.Name;
                String groupId = removedGroup.Id;
                Utils.TraceInformation("Removing Favourites Group: [" + groupName + ", " + groupId + "]");
                if (_isEPGAvailable)
                {
                    _favoritesManager.RemoveFavoritesGroupAsync(
                        userId, sessionId, finderId, inputType, lineup,
                        removedGroup,
                        (sender, arg) => Utils.TraceInformation("Favourites Group Removed: [" + groupName + ", " + groupId + "]"));
                }
                else
                {
                    _favoritesManager.RemoveFavoritesGroupAsync_NonUSA(
                        userId, sessionId, finderId, inputType, lineup,
                        removedGroup,
                        (sender, arg) => Utils.TraceInformation("Favourites Group Removed: [" + groupName + ", " + groupId + "]"));
                }
            }

            // Creation is skipped for groups with an empty or duplicate name. Those groups are
            // still in the new snapshot.
            foreach (FavoriteGroup group in GetCreatedFavoriteGroups(groups))
            {
                if (ValidateFavoriteGroupName(group) == FavoriteGroupNameError.Ok)
                {
                    Utils.TraceInformation("Adding Favourites Group: [" + group.Name + "]");
                    if (_isEPGAvailable)
                    {
                        _favoritesManager.AddFavoritesGroupAsync(userId, sessionId, finderId, inputType, lineup, group,
                                                                 OnFavoritesGroupAdded);
                    }
                    else
                    {
                        _favoritesManager.AddFavoritesGroupAsync_NonUSA(userId, sessionId, finderId, inputType, lineup, group,
                                                                 OnFavoritesGroupAdded);
                    }
                }
            }
            
            // Guide mode sends the whole group. Non-guide mode sends the ids of kept channels,
            // then adds each new channel with its own request.
            foreach (FavoriteGroup group in modifiedGroups)
            {
                if (ValidateFavoriteGroupName(group) == FavoriteGroupNameError.Ok)
                {
                    string groupName = group.Name;
                    string groupId = group.Id;
                    if (_isEPGAvailable)
                    {
                        Utils.TraceInformation("Updating Favourites Group: [" + groupName + "," + groupId + "]");
                        _favoritesManager.UpdateFavoritesGroupAsync(userId, sessionId, finderId, inputType, lineup, group,
                                                                (sender, arg) => Utils.TraceInformation("Favourites Group Updated: [" + groupName + "," + groupId + "]"));
                    }
                    else
                    {
                        int j = 0;
                        string unchangedChannelList = "";
                        bool hasChannels = false;

                        IEnumerable<string> unchangedChannels = GetUnchangedChannels(group.Channels, group.OrigChannels);
                        foreach (string unchangedChannel in unchangedChannels)
                        {
                            if (j != 0)
                                unchangedChannelList += "&";
                            // The third part of a non-guide key is the favourite channel id. For
                            // example, unchanged keys 5_play_77_News_Evening and
                            // 6_play_78_Sport_Live give id=77&id=78.
                            string[] chItems = unchangedChannel.Split('_');
                            unchangedChannelList += "id=" + chItems[2];
                            hasChannels = true;
                            j++;
                        }
                        _favoritesManager.UpdateFavoritesGroupAsyncNonUSA(userId, sessionId, finderId, inputType, lineup, group,
                                                                unchangedChannelList, null, 
                                                        (sender, arg) => Utils.TraceInformation("Favourites Group Updated: [" + groupName + "," + groupId + "]"));

                        IEnumerable<string> addedChannels = GetAddedChannels(group.Channels, group.OrigChannels);
                        foreach (string addCh in addedChannels)
                        {
                            AddChannelAsyncNonUSA(group, addCh);
                            hasChannels = true;
                        }
                        // OrigChannels is advanced only when the group had kept or added channels,
                        // so a group emptied of all channels keeps its old baseline.
                        if (hasChannels)
                            group.OrigChannels = group.Channels;
                    }
                }
            }
        }

        /// <summary>
        /// Records the selected group's Id as the non-guide default once the server confirms it,
        /// and restores the cursor. It uses Dispatcher.Invoke because the reply may arrive off the
        /// UI thread.
        /// </summary>
        public void OnSetDefaultFavListSelNonEPG_CompletedHandler(object sender, RequestResult r)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                new SimpleDelegate(() =>
                {
                        currentNonEPGFavSel = SelectedFavoriteGroup.Id;
                        Mouse.OverrideCursor = null;
                }));
        }

        /// <summary>
        /// Sends one channel addition for a non-guide group, using the session from the account
        /// resource and the parameters stored by the last LoadFavorites.
        /// </summary>
        private void AddChannelAsyncNonUSA(FavoriteGroup group, string channel)
        {
            PrivoLor account = (PrivoLor)Application.Current.FindResource("PrivoLor");
            string userId = account.UserId;
            string sessionId = account.SessionId;
            string finderId = _currentFinderId;
            string inputType = _currentInputType;
            string lineup = _currentLineup;
            
            // Splits the five-part key built in LoadFavoriteGroupsNonUSA; the favourite channel id
            // at index 2 is not sent.
            String[] chItemS = channel.Split('_');
            String chKey = chItemS[0];
            String chCommand = chItemS[1];
            String chCaption = chItemS[3];
            String chDescription = chItemS[4];
            String toUpdDescription = "";
            // An empty shortcut id is left out. For example, 5_play_77_News_Evening gives
            // shortcutChannelId=5&command=play&caption=News&description=Evening, and
            // _play_77_News_Evening starts at command=.
            if (chKey.Length > 0)
                toUpdDescription = "shortcutChannelId=" + chKey + "&";
            toUpdDescription += "command=" + chCommand + "&caption=" + chCaption + "&description=" + chDescription;
            string groupName = group.Name;
            string groupId = group.Id;
            Utils.TraceInformation("Updating Favourites Group: [" + groupName + "," + groupId + "]");
            _favoritesManager.UpdateFavoritesGroupAsyncNonUSA(userId, sessionId, finderId, inputType, lineup, group,
                                                    null, toUpdDescription,
                                    (sender, arg) => Utils.TraceInformation("Favourites Group Updated: [" + groupName + "," + groupId + "]"));
        }
    }
}
