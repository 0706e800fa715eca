/*
 * A templated WPF playback page that finds its named template parts in OnApplyTemplate and wires
 * their clicks and check changes to private handlers. Some handlers only raise bubbling routed
 * events, passing a bool or int in Source for a host to act on. Others act directly on the shared
 * "SelleVan" application resource and on the timeline part's ClipNSlingState. The clip-and-sling
 * flow starts at the clip button, steps through the assistant window's Next, Back and Share
 * states, and ends with Finish or Skip, which leave the mode and upload a clip cut between the
 * timeline marks. Template parts are looked up on every use rather than cached, so any call made
 * before the template is applied finds nothing and does nothing.
 */
using System;
using ObreVel.Controls;
using ObreVel.Core;
using SlingSDK.Core;
using ObreVel.Utilities;
using CalbeNia.WPF.SelleVanControls;
using SelleVan;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ObreVel.Pages;
using System.Drawing;
using RemoteDownloadHelpers;

namespace ObreVel.Pages
{
    public class PagePlaybackControl : PageBase
    {
        #region Private constants
        /// <summary>
        /// Step size for volume changes, as a fixed constant.
        /// </summary>
        private const int VolumeChangeValue = 10;
        #endregion

        #region Public properties
        /// <summary>
        /// Mirrors the remote-control checkbox's IsEnabled state. The getter reports false, and the
        /// setter does nothing, until the template supplies PART_checkBoxRemoteControl.
        /// </summary>
        public bool IsRemoteEnabled
        {
            get
            {
                bool isRemoteEnabled = false;
                CheckBox remoteControl = GetTemplateChild("PART_checkBoxRemoteControl") as CheckBox;
                if (remoteControl != null)
                {
                    isRemoteEnabled = remoteControl.IsEnabled;
                }
                return isRemoteEnabled;
            }
            set
            {
                CheckBox remoteControl = GetTemplateChild("PART_checkBoxRemoteControl") as CheckBox;
                if (remoteControl != null)
                {
                    remoteControl.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// Mirrors the remote-control checkbox's checked state. Setting it changes IsChecked, which
        /// fires the checkbox's Checked or Unchecked handler and so raises
        /// RemoteControlVisibleChanged.
        /// </summary>
        public bool IsRemoteChecked
        {
            get
            {
                bool isRemoteChecked = false;
                CheckBox remoteControl = GetTemplateChild("PART_checkBoxRemoteControl") as CheckBox;
                if (remoteControl != null)
                {
                    isRemoteChecked = remoteControl.IsChecked.Value;
                }
                return isRemoteChecked;
            }
            set
            {
                CheckBox remoteControl = GetTemplateChild("PART_checkBoxRemoteControl") as CheckBox;
                if (remoteControl != null)
                {
                    remoteControl.IsChecked = value;
                }
            }
        }

        /// <summary>
        /// Current video zoom, advanced by the zoom button. The dependency property is registered
        /// without metadata, so its default is the default value of VideoZoom.
        /// </summary>
        public VideoZoom ZoomMode
        {
            get
            {
                return (VideoZoom)GetValue(ZoomModeProperty);
            }
            set
            {
                SetValue(ZoomModeProperty, value);
            }
        }
        public static readonly DependencyProperty ZoomModeProperty =
            DependencyProperty.Register("ZoomMode", typeof(VideoZoom), typeof(PagePlaybackControl));

        /// <summary>
        /// Volume value for template bindings. It is registered without metadata, so it starts at
        /// 0.
        /// </summary>
        public int SoundVolume
        {
            get
            {
                return (int)GetValue(SoundVolumeProperty);
            }
            set
            {
                SetValue(SoundVolumeProperty, value);
            }
        }
        public static readonly DependencyProperty SoundVolumeProperty =
            DependencyProperty.Register("SoundVolume", typeof(int), typeof(PagePlaybackControl));

        /// <summary>
        /// Audio stream selection, set by the audio button. The button's Tag keeps a string copy of
        /// this value, and that copy drives the next step.
        /// </summary>
        public StreamAudioType AudioType
        {
            get
            {
                return (StreamAudioType)GetValue(AudioTypeProperty);
            }
            set
            {
                SetValue(AudioTypeProperty, value);
            }
        }
        public static readonly DependencyProperty AudioTypeProperty =
            DependencyProperty.Register("AudioType", typeof(StreamAudioType), typeof(PagePlaybackControl));

        /// <summary>
        /// Account name exposed for template bindings; it is null until set.
        /// </summary>
        public string AccountUserName
        {
            get
            {
                return (string)GetValue(AccountUserNameProperty);
            }
            set
            {
                SetValue(AccountUserNameProperty, value);
            }
        }
        public static readonly DependencyProperty AccountUserNameProperty =
            DependencyProperty.Register("AccountUserName", typeof(string), typeof(PagePlaybackControl));

        /// <summary>
        /// Flag exposed for template bindings; it defaults to false.
        /// </summary>
        public bool IsFadeControls
        {
            get
            {
                return (bool)GetValue(IsFadeControlsProperty);
            }
            set
            {
                SetValue(IsFadeControlsProperty, value);
            }
        }
        public static readonly DependencyProperty IsFadeControlsProperty =
            DependencyProperty.Register("IsFadeControls", typeof(bool), typeof(PagePlaybackControl));
        #endregion

        #region Constructors static
        /// <summary>
        /// Overriding the default style key makes WPF look up the theme style keyed by this type.
        /// That style supplies the template with the PART_ elements used below.
        /// </summary>
        static PagePlaybackControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PagePlaybackControl), new FrameworkPropertyMetadata(typeof(PagePlaybackControl)));
        }
        #endregion

        public PagePlaybackControl()
        {
            // The downloader is read once, at construction. If it is null at that moment, this
            // page never receives download-progress callbacks.
            RcDownloaderHelper helper = RcDownloaderHelper.RemoteDownloader;
            if (helper != null)
            {
                helper.RegisterForDownloadProgressEvent(OnDownloadProgress);
            }
        }

        #region Public events
        /// <summary>
        /// Bubbling event raised when the remote-control checkbox is checked or unchecked.
        /// </summary>
        public event RoutedEventHandler RemoteControlVisibleChanged
        {
            add { AddHandler(RemoteControlVisibleChangedEvent, value); }
            remove { RemoveHandler(RemoteControlVisibleChangedEvent, value); }
        }
        public static readonly RoutedEvent RemoteControlVisibleChangedEvent =
            EventManager.RegisterRoutedEvent("RemoteControlVisibleChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PagePlaybackControl));
        /// <summary>
        /// The visibility flag travels as a boxed bool in e.Source, not in a custom args type, so
        /// listeners must cast Source to read it.
        /// </summary>
        protected virtual void OnRemoteControlVisibleChanged(bool isVisible)
        {
            RoutedEventArgs eventArgs = new RoutedEventArgs();
            eventArgs.RoutedEvent = PagePlaybackControl.RemoteControlVisibleChangedEvent;
            eventArgs.Source = isVisible;
            RaiseEvent(eventArgs);
        }

        /// <summary>
        /// Bubbling event for play and stop requests, raised from the play checkbox or from the
        /// separate play and stop buttons.
        /// </summary>
        public event RoutedEventHandler VideoPlayChanged
        {
            add { AddHandler(VideoPlayChangedEvent, value); }
            remove { RemoveHandler(VideoPlayChangedEvent, value); }
        }
        public static readonly RoutedEvent VideoPlayChangedEvent =
            EventManager.RegisterRoutedEvent("VideoPlayChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PagePlaybackControl));
        /// <summary>
        /// Play is true and stop is false, carried as a boxed bool in e.Source.
        /// </summary>
        protected virtual void OnVideoPlayChanged(bool isPlay)
        {
            RoutedEventArgs eventArgs = new RoutedEventArgs();
            eventArgs.RoutedEvent = PagePlaybackControl.VideoPlayChangedEvent;
            eventArgs.Source = isPlay;
            RaiseEvent(eventArgs);
        }

        public event RoutedEventHandler AddFavorite
        {
            add { AddHandler(AddFavoriteEvent, value); }
            remove { RemoveHandler(AddFavoriteEvent, value); }
        }
        public static readonly RoutedEvent AddFavoriteEvent =
            EventManager.RegisterRoutedEvent("AddFavorite", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PagePlaybackControl));
        /// <summary>
        /// Raised with no payload; the host decides what to add.
        /// </summary>
        protected virtual void OnAddFavorite()
        {
            RoutedEventArgs eventArgs = new RoutedEventArgs();
            eventArgs.RoutedEvent = PagePlaybackControl.AddFavoriteEvent;
            RaiseEvent(eventArgs);
        }

        public event RoutedEventHandler EncodingOptions
        {
            add { AddHandler(EncodingOptionsEvent, value); }
            remove { RemoveHandler(EncodingOptionsEvent, value); }
        }
        public static readonly RoutedEvent EncodingOptionsEvent =
            EventManager.RegisterRoutedEvent("EncodingOptions", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PagePlaybackControl));
        /// <summary>
        /// Raised from the encoding-options menu item so the host can open the options.
        /// </summary>
        protected virtual void OnEncodingOptions()
        {
            RoutedEventArgs eventArgs = new RoutedEventArgs();
            eventArgs.RoutedEvent = PagePlaybackControl.EncodingOptionsEvent;
            RaiseEvent(eventArgs);
        }

        public event RoutedEventHandler SligboxDirectory
        {
            add { AddHandler(SligboxDirectoryEvent, value); }
            remove { RemoveHandler(SligboxDirectoryEvent, value); }
        }
        public static readonly RoutedEvent SligboxDirectoryEvent =
            EventManager.RegisterRoutedEvent("SligboxDirectory", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PagePlaybackControl));
        /// <summary>
        /// Raised from the PART_buttonBack button.
        /// </summary>
        protected virtual void OnSligboxDirectory()
        {
            RoutedEventArgs eventArgs = new RoutedEventArgs();
            eventArgs.RoutedEvent = PagePlaybackControl.SligboxDirectoryEvent;
            RaiseEvent(eventArgs);
        }

        public event RoutedEventHandler Command
        {
            add { AddHandler(CommandEvent, value); }
            remove { RemoveHandler(CommandEvent, value); }
        }
        public static readonly RoutedEvent CommandEvent =
            EventManager.RegisterRoutedEvent("Command", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PagePlaybackControl));
        /// <summary>
        /// The command number is boxed into e.Source, for example 5 arrives as an object holding
        /// the int 5.
        /// </summary>
        protected virtual void OnCommand(int command)
        {
            RoutedEventArgs eventArgs = new RoutedEventArgs();
            eventArgs.RoutedEvent = PagePlaybackControl.CommandEvent;
            eventArgs.Source = command;
            RaiseEvent(eventArgs);
        }
        #endregion

        #region Public overridable methods
        /// <summary>
        /// Each part is optional: a missing or differently typed part is skipped, so a template can
        /// leave out any control. Parts found are wired to the handlers in this class.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            CheckBox checkBoxPlayButton = GetTemplateChild("PART_checkBoxPlay") as CheckBox;
            if (checkBoxPlayButton != null)
            {
                // The play control can be a checkbox or a pair of buttons. Both forms share the
                // same two handlers, so Play and checking raise the event with true, and Stop and
                // unchecking raise it with false.
                checkBoxPlayButton.Checked += new RoutedEventHandler(checkBoxPlay_Checked);
                checkBoxPlayButton.Unchecked += new RoutedEventHandler(checkBoxPlay_Unchecked);
            }

            Button playButton = GetTemplateChild("PART_buttonPlay") as Button;
            if (playButton != null)
            {
                playButton.Click += new RoutedEventHandler(checkBoxPlay_Checked);
            }

            Button stopButton = GetTemplateChild("PART_buttonStop") as Button;
            if (stopButton != null)
            {
                stopButton.Click += new RoutedEventHandler(checkBoxPlay_Unchecked);
            }

            CheckBox remoteControl = GetTemplateChild("PART_checkBoxRemoteControl") as CheckBox;
            if (remoteControl != null)
            {
                remoteControl.Checked += new RoutedEventHandler(checkBoxRemoteControl_Checked);
                remoteControl.Unchecked += new RoutedEventHandler(checkBoxRemoteControl_Unchecked);
            }

            // PART_buttonBack is the part that raises SligboxDirectory.
            Button buttonSligboxDirectory = GetTemplateChild("PART_buttonBack") as Button;
            if (buttonSligboxDirectory != null)
            {
                buttonSligboxDirectory.Click += new RoutedEventHandler(buttonSligboxDirectory_Click);
            }

            Button buttonAudioType = GetTemplateChild("PART_ButtonAudioType") as Button;
            if (buttonAudioType != null)
            {
                buttonAudioType.Click += new RoutedEventHandler(buttonAudioType_Click);
            }

            Button buttonSkipBack = GetTemplateChild("PART_ButtonBufferBegin") as Button;
            if (buttonSkipBack != null)
            {
                buttonSkipBack.Click += new RoutedEventHandler(buttonSkipBack_Click);
            }

            Button buttonToLiveVideo = GetTemplateChild("PART_ButtonToLiveVideo") as Button;
            if (buttonToLiveVideo != null)
            {
                buttonToLiveVideo.Click += new RoutedEventHandler(buttonToLiveVideo_Click);
            }

            Button buttonClipAndSling = GetTemplateChild("PART_ButtonClipAndSling") as Button;
            if (buttonClipAndSling != null)
            {
                buttonClipAndSling.Click += new RoutedEventHandler(buttonClipAndSling_Click);
                // The setting is read only when the template is applied, so changing it later has
                // no effect on the button until the template is applied again.
                if (SelleVanSettings.Default.IsClipAndSlingEnabled)
                {
                    buttonClipAndSling.Visibility = Visibility.Visible;
                }
                else
                {
                    buttonClipAndSling.Visibility = Visibility.Collapsed;
                }
            }

            Button buttonResumeWatching = GetTemplateChild("PART_ButtonResumeWatching") as Button;
            if (buttonResumeWatching != null)
            {
                buttonResumeWatching.Click += new RoutedEventHandler(buttonResumeWatching_Click);
            }

            // The assistant window's step events drive the timeline's clip state machine through
            // the cnsAssist_ handlers.
            CNSAssistantWindow cnsAssist = GetTemplateChild("PART_CNSAssistantWindow") as CNSAssistantWindow;
            if (cnsAssist != null)
            {
                cnsAssist.StateNext += new EventHandler(cnsAssist_CNSNext);
                cnsAssist.StatePrevious += new EventHandler(cnsAssist_CNSBack);
                cnsAssist.StateShare += new EventHandler(cnsAssist_StateShare);
                cnsAssist.CNSClose += new EventHandler(cnsAssist_CNSClose);
                cnsAssist.CNSFinish += new EventHandler(cnsAssist_CNSFinish);
                cnsAssist.CNSSkip += new EventHandler(cnsAssist_CNSSkip);
                cnsAssist.CNSPreview += new EventHandler(cnsAssist_CNSPreview);
            }

            // These two buttons are wired through the base-class helper, by part name.
            AddClickHandler("PART_ButtonZoomMode", new RoutedEventHandler(ButtonZoomMode_Click));
            AddClickHandler("PART_MediaSmartButton", new RoutedEventHandler(buttonMediaSmart_Click));

            ItemsControl menu = GetTemplateChild("PART_menuPlayerSettings") as ItemsControl;
            // The encoding-options item is searched for inside the settings menu, and only when
            // that menu part exists.
            MenuItem menuItemEncodingOptions = menu != null ? GetMenuItem("PART_MenuItemEncodingOptions", menu) as MenuItem : null;
            if (menuItemEncodingOptions != null)
            {
                menuItemEncodingOptions.Click += new RoutedEventHandler(menuItemEncodingOptions_Click);
            }
        }

        /// <summary>
        /// Entering the page marks playback active on the shared application object, and leaving it
        /// clears the flag.
        /// </summary>
        public override void OnPageEnter()
        {
            base.OnPageEnter();

            SetPlaybackActivity(true);
        }

        public override void OnPageLeave()
        {
            base.OnPageLeave();

            SetPlaybackActivity(false);
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Finish first leaves clip mode and disables the timeline, then uploads. The upload still
        /// reads the marks and title fields, because disabling the timeline does not clear them in
        /// the code here.
        /// </summary>
        void cnsAssist_CNSFinish(object sender, EventArgs e)
        {
            FinishUpClipPreparing();
            StartClipUploading();

        }

        /// <summary>
        /// Shared by Finish and Skip. It clears the global clip mode flag and puts the timeline
        /// back into the disabled state.
        /// </summary>
        private void FinishUpClipPreparing()
        {
            ObreVel.Core.SelleVan selleVan = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];
            if (selleVan != null)
            {
                selleVan.IsClipAndSlingMode = false;
            }

            TimelineControl timelineControl = GetTemplateChild("PART_TimelineControl") as TimelineControl;

            if (timelineControl != null)
            {
                timelineControl.State = ClipNSlingState.disabled;
            }
        }

        /// <summary>
        /// Steps the timeline back to the ClipNSlingState with the next lower numeric value. No
        /// bound is checked here.
        /// </summary>
        void cnsAssist_CNSBack(object sender, EventArgs e)
        {
            TimelineControl timelineControl = GetTemplateChild("PART_TimelineControl") as TimelineControl;

            if (timelineControl != null)
            {
                timelineControl.State = timelineControl.State - 1;
            }
        }

        /// <summary>
        /// Steps the timeline forward to the ClipNSlingState with the next higher numeric value,
        /// for example from enabled to whatever value follows it in the enum. No bound is checked
        /// here.
        /// </summary>
        void cnsAssist_CNSNext(object sender, EventArgs e)
        {
            TimelineControl timelineControl = GetTemplateChild("PART_TimelineControl") as TimelineControl;

            if (timelineControl != null)
            {
                timelineControl.State = timelineControl.State + 1;
            }
        }

        /// <summary>
        /// Unlike Finish, Close leaves the timeline State unchanged and only calls StateChanged
        /// after clearing the mode flag. No clip is uploaded.
        /// </summary>
        void cnsAssist_CNSClose(object sender, EventArgs e)
        {
            ObreVel.Core.SelleVan selleVan = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];
            if (selleVan != null)
            {
                selleVan.IsClipAndSlingMode = false;
            }

            TimelineControl timelineControl = GetTemplateChild("PART_TimelineControl") as TimelineControl;

            if (timelineControl != null)
            {
                timelineControl.StateChanged();
            }
        }

        /// <summary>
        /// Skip takes the same path as Finish: leave clip mode, then upload the clip.
        /// </summary>
        void cnsAssist_CNSSkip(object sender, EventArgs e)
        {
            FinishUpClipPreparing();
            StartClipUploading();
        }

        /// <summary>
        /// Share jumps straight to the ready state instead of stepping through the states.
        /// </summary>
        void cnsAssist_StateShare(object sender, EventArgs e)
        {
            TimelineControl timelineControl = GetTemplateChild("PART_TimelineControl") as TimelineControl;

            if (timelineControl != null)
            {
                timelineControl.State = ClipNSlingState.ready;
            }
        }

        /// <summary>
        /// Turns clip mode on. A disabled timeline is moved to enabled. In any other state, the
        /// current state is kept and StateChanged is called instead.
        /// </summary>
        private void buttonClipAndSling_Click(object sender, RoutedEventArgs e)
        {
            ObreVel.Core.SelleVan selleVan = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];
            if (selleVan != null)
            {
                selleVan.IsClipAndSlingMode = true;
            }

            TimelineControl timelineControl = GetTemplateChild("PART_TimelineControl") as TimelineControl;

            if (timelineControl != null)
            {
                if (timelineControl.State == ClipNSlingState.disabled)
                {
                    timelineControl.State = ClipNSlingState.enabled;
                }
                else
                {
                    timelineControl.StateChanged();
                }
            }
        }

        /// <summary>
        /// Leaves clip mode without uploading, the same as FinishUpClipPreparing but with no upload
        /// after it.
        /// </summary>
        private void buttonResumeWatching_Click(object sender, RoutedEventArgs e)
        {
             ObreVel.Core.SelleVan selleVan = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];
            if (selleVan != null)
            {
                selleVan.IsClipAndSlingMode = false;
            }

            TimelineControl timelineControl = GetTemplateChild("PART_TimelineControl") as TimelineControl;

            if (timelineControl != null)
            {
                timelineControl.State = ClipNSlingState.disabled;
            }
        }

        /// <summary>
        /// Writes the flag to the shared application object if that resource exists. OnPageEnter
        /// and OnPageLeave are the only callers shown.
        /// </summary>
        private void SetPlaybackActivity(bool isActive)
        {
            ObreVel.Core.SelleVan selleVan = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];
            if (selleVan != null)
            {
                selleVan.IsPlaybackActive = isActive;
            }
        }

        /// <summary>
        /// Builds a clip from the assistant's title page and the timeline marks, starts the upload,
        /// and records the clip. It does nothing unless both the timeline and the assistant parts
        /// exist.
        /// </summary>
        private void StartClipUploading()
        {
            //upload clip
            ObreVel.Core.SelleVan selleVan = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];
            TimelineControl timelineControl = GetTemplateChild("PART_TimelineControl") as TimelineControl;
            CNSAssistantWindow cnsAssist = GetTemplateChild("PART_CNSAssistantWindow") as CNSAssistantWindow;

            if (timelineControl != null && cnsAssist != null)
            {
                Clip clip = new ObreVel.Core.Clip();
                clip.Title = cnsAssist.PageClipTitle.ClipTitle;
                clip.Tags = cnsAssist.PageClipTitle.ClipTags;
                clip.Description = cnsAssist.PageClipTitle.ClipDescription;
                // The thumbnail is a new, empty 640 by 480 bitmap; nothing is drawn on it here.
                clip.Thumbnail = new System.Drawing.Bitmap(640, 480);
                // The player can be null when the directory has no current item; see
                // GetCurrentPlayer.
                Player player = GetCurrentPlayer();
                // The mark values are taken as tick counts and cast to long, which drops any
                // fraction. For example, a MinMarkValue of 50,000,000 becomes 5 seconds.
                TimeSpan start = TimeSpan.FromTicks((long)timelineControl.MinMarkValue);
                TimeSpan end = TimeSpan.FromTicks((long)timelineControl.MaxMarkValue);                
                clip.UploadClip(player,start,end);

                // Inserting at index 0 puts the newest clip first in MyClips. The clip information
                // is sent after the upload call and after the clip is listed.
                selleVan.MyClips.Insert(0, clip);
                clip.SendClipInformation();
            }
        }

        /// <summary>
        /// Handles the zoom mode button click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonZoomMode_Click(object sender, RoutedEventArgs e)
        {
            ObreVel.Core.SelleVan selleVan = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];
            if (selleVan != null)
            {
                // 16:9 sources use a fixed custom cycle. Other aspect ratios step through
                // VideoZoom in order using the Utils helper.
                if (selleVan.IsAspectRatio16_9())
                {
                    this.ZoomMode = this.GetNext16_9_ZoomMode();
                }
                else
                {
                    this.ZoomMode = Utils.GetNextEnumValue(this.ZoomMode);
                }
            }
        }

        /// <summary>
        /// Gets the next zoom mode for the aspect ratio 16:9.
        /// </summary>
        /// <returns>The next zoom mode for the aspect ratio 16:9.</returns>
        private VideoZoom GetNext16_9_ZoomMode()
        {
            // The cycle is None, Windowbox, Pillarbox, Letterbox, Anamorphic, then back to None.
            // Any other value restarts the cycle at None.
            switch (this.ZoomMode)
            {
                case VideoZoom.None:
                    return VideoZoom.Windowbox;
                case VideoZoom.Letterbox:
                    return VideoZoom.Anamorphic;
                case VideoZoom.Anamorphic:
                    return VideoZoom.None;
                case VideoZoom.Windowbox:
                    return VideoZoom.Pillarbox;
                case VideoZoom.Pillarbox:
                    return VideoZoom.Letterbox;
                default:
                    return VideoZoom.None;
            }
        }

        /// <summary>
        /// The current choice is read from the button's Tag string, not from the AudioType
        /// property. A null Tag counts as Main, so the first click selects the value after Main.
        /// </summary>
        private void buttonAudioType_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            StreamAudioType audioType = StreamAudioType.Main;
            if (button.Tag != null)
            {
                // Enum.Parse throws if the Tag holds a string that is not a StreamAudioType name.
                audioType = (StreamAudioType)Enum.Parse(typeof(StreamAudioType), (string)button.Tag);
            }
            AudioType = Utils.GetNextEnumValue<StreamAudioType>(audioType);
            // The new name is written back to Tag so the next click continues from it. A value
            // assigned to AudioType elsewhere is not seen by this button.
            button.Tag = AudioType.ToString();
        }

        /// <summary>
        /// Forwards to the timeline's own fast-forward handler with the same sender and args.
        /// </summary>
        private void buttonToLiveVideo_Click(object sender, RoutedEventArgs e)
        {
            TimelineControl timeline = GetTemplateChild("PART_TimelineControl") as TimelineControl;
            if (timeline != null)
            {
                timeline.ButtonFastForward_Click(sender, e);
            }
        }

        /// <summary>
        /// Forwards to the timeline's own fast-backward handler with the same sender and args.
        /// </summary>
        private void buttonSkipBack_Click(object sender, RoutedEventArgs e)
        {
            TimelineControl timeline = GetTemplateChild("PART_TimelineControl") as TimelineControl;
            if (timeline != null)
            {
                timeline.ButtonFastBackward_Click(sender, e);
            }
        }

        /// <summary>
        /// Preview is delegated entirely to the timeline part.
        /// </summary>
        void cnsAssist_CNSPreview(object sender, EventArgs e)
        {
            TimelineControl timelineControl = GetTemplateChild("PART_TimelineControl") as TimelineControl;

            if (timelineControl != null)
            {
                timelineControl.StartClipPreview();
            }
        }
        #endregion

        #region Private event handlers
        private void buttonSligboxDirectory_Click(object sender, RoutedEventArgs e)
        {
            OnSligboxDirectory();
        }

        private void menuItemEncodingOptions_Click(object sender, RoutedEventArgs e)
        {
            OnEncodingOptions();
        }

        /// <summary>
        /// Asks the shared application object to launch its smart menu, if that resource exists.
        /// </summary>
        private void buttonMediaSmart_Click(object sender, RoutedEventArgs e)
        {
            ObreVel.Core.SelleVan selleVan = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];
            if (selleVan != null)
            {
                selleVan.SmartMenuLaunch();
            }
        }

        /// <summary>
        /// The remote checkbox's Checked and Unchecked events are turned into
        /// RemoteControlVisibleChanged with true or false.
        /// </summary>
        private void checkBoxRemoteControl_Unchecked(object sender, RoutedEventArgs e)
        {
            OnRemoteControlVisibleChanged(false);
        }

        private void checkBoxRemoteControl_Checked(object sender, RoutedEventArgs e)
        {
            OnRemoteControlVisibleChanged(true);
        }

        /// <summary>
        /// These handlers are also attached to the Play and Stop button clicks in OnApplyTemplate.
        /// </summary>
        private void checkBoxPlay_Unchecked(object sender, RoutedEventArgs e)
        {
            OnVideoPlayChanged(false);
        }

        private void checkBoxPlay_Checked(object sender, RoutedEventArgs e)
        {
            OnVideoPlayChanged(true);
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Does nothing here; derived pages may override it.
        /// </summary>
        public virtual void SetPlayStatus(bool isPlay)
        {
        }
        #endregion

        /// <summary>
        /// Callback registered with the downloader in the constructor. The flag turns the remote
        /// button's animation on or off.
        /// </summary>
        private void OnDownloadProgress(bool bAnimate)
        {
            StartRemoteButtonAnimation(bAnimate);
        }

        private void StartRemoteButtonAnimation(bool bAnimation)
        {
            // Only a CheckBoxRemote part can animate, so a plain CheckBox under this name is
            // ignored. A trace line is written only when the animation flag is actually applied.
            ObreVel.Controls.CheckBoxRemote checkBoxRemote = GetTemplateChild("PART_checkBoxRemoteControl") as ObreVel.Controls.CheckBoxRemote;
            if (checkBoxRemote != null)
            {
                // The flag is appended as text, so the trace ends in "True" or "False".
                ObreVel.Utilities.Utils.TraceInformation("HPRemotes PagePlaybackControl::StartRemoteButtonAnimation Call Received" + bAnimation.ToString());
                checkBoxRemote.RemoteCheckBoxAnimation = bAnimation;
            }
        }

        /// <summary>
        /// Finds the directory's current item, then asks the players manager shared with
        /// PagePlayVideo for that item's player. It returns null when no item is current.
        /// </summary>
        private Player GetCurrentPlayer()
        {
            SlingDirectoryXAML slingDirectory = (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];

            if (slingDirectory.CurrentIxdarel != null)
            {
                PlayerStruct playerStruct = PagePlayVideo.PlayersManager.GetPlayerStruct(slingDirectory.CurrentIxdarel);
                return (playerStruct.Player);
            }

            return null;
        }
    }
}
