/*
 * Holds the video player's view state as dependency properties and turns the zoom mode and aspect
 * ratio into the width, height and proportion values used to size the video area. Changing
 * ZoomMode or AspectRatio runs a callback that calls UpdateVideoSize, which picks the aspect
 * values and raises VideoSizeChanged. The zoom callback also stores the mode in the persisted
 * settings, and the aspect callback sets a flag shared by all players. The aspect getters return
 * defaults unless the application's directory resource reports a streaming box. The class also
 * creates the clip-sharing service client on first use, opens external links and signals another
 * window.
 */
using System;
using System.Windows;
using ObreVel.PublicEvents;
using SlingSDK.WebServices;
using ObreVel.Managers;
using ObreVel.Utilities;
using System.Diagnostics;
using System.Windows.Forms.Integration;
using System.Windows.Controls;
using ObreVel.Pages;

namespace ObreVel.Core
{
    /// <summary>
    /// Derives from UIElement, which supplies the GetValue, SetValue, AddHandler and RemoveHandler
    /// calls used throughout.
    /// </summary>
    public class SelleVan : UIElement
    {
        /// <summary>
        /// 4:3 values, which the aspect getters return whenever no box is streaming.
        /// </summary>
        private const double DEFAULT_WIDTH_ASPECT_VALUE = 4.0;
        private const double DEFAULT_HEIGHT_ASPECT_VALUE = 3.0;

        /// <summary>
        /// 16:9 values used by the Letterbox and Anamorphic zoom modes.
        /// </summary>
        private const double HD_WIDTH_ASPECT_VALUE = 16.0;
        private const double HD_HEIGHT_ASPECT_VALUE = 9.0;

        const double DEFAULT_WINDOW_PROPORTION = 1.33;
        /// <summary>
        /// Backing field for the ClipAndSlingService client, created on first read; the setter can
        /// replace it.
        /// </summary>
        SlingSDK.WebServices.ClipAndSlingService _clipAndSlingService;

        public SelleVan()
        {
            ZoomMode = SelleVanSettings.Default.ZoomMode;
        }
        

        public event EventHandler ExternalLinkOpened;

        public bool IsClipAndSlingMode
        {
            get { return (bool)GetValue(IsClipAndSlingModeProperty); }
            set { SetValue(IsClipAndSlingModeProperty, value); }
        }

        public int BufferSize
        {
            get { return (int)GetValue(BufferSizeProperty); }
            set { SetValue(BufferSizeProperty, value); }
        }

        public CalbeNia.WPF.SelleVanControls.ClipNSlingState ClipAndSlingState
        {
            get { return (CalbeNia.WPF.SelleVanControls.ClipNSlingState)GetValue(ClipAndSlingStateProperty); }
            set { SetValue(ClipAndSlingStateProperty, value); }
        }
        
        public ClipsCollection MyClips
        {
            get { return (ClipsCollection)GetValue(MyClipsProperty); }
            set { SetValue(MyClipsProperty, value); }
        }
        
        public ClipAndSlingService ClipAndSlingService 
        {
            get
            {
                // Created once on the first read and reused afterwards.
                if (_clipAndSlingService == null)
                {
                    ConfigSet config = System.Windows.Application.Current.TryFindResource("ConfigSet") as ConfigSet;
                    if (config != null)
                    {
                            _clipAndSlingService = new ClipAndSlingService(new System.Uri(config.ConfigSettings.ConfigSetUrl));
                            _clipAndSlingService.TempPath = @"c:\temp\CNS\";
                    }
                    else
                    {
                        _clipAndSlingService = new ClipAndSlingService(new System.Uri(new ConfigSettings().ConfigSetUrl));
                    }
                }
                return _clipAndSlingService;
            }
            set
            {
                _clipAndSlingService = value;
            }
        }

        public void OpenExternalLink(string url)
        {
            // Process.Start hands the URL to the shell. If it throws, ExternalLinkOpened is not
            // raised.
            System.Diagnostics.Process.Start(url);

            /* trigger event*/
            if (ExternalLinkOpened != null)
            {
                ExternalLinkOpened(this, new EventArgs());
            }
        }

        public void SmartMenuLaunch()
        {
            // Looks up a top-level window by this exact title and sends it a message registered
            // under this name, with wParam 0 and lParam 1.
            string msSmartMenuWindowTitle = "MSServiceWindow";
            string registeredMsgName = "MEDIASMARTKBDINPUT";
            UIntPtr wParam = (UIntPtr)0;
            IntPtr lParam = (IntPtr)1;

            //Find the SmartMenu Window Handle
            IntPtr hwndSmartMenu = NativeMethods.FindWindow(null, msSmartMenuWindowTitle);

            // FindWindow returns zero when no such window exists, and then nothing is sent.
            // SendNotifyMessage does not wait for a window on another thread to process the
            // message.
            if (hwndSmartMenu != IntPtr.Zero)
            {
                NativeMethods.SendNotifyMessage(hwndSmartMenu, NativeMethods.RegisterWindowMessage(registeredMsgName), wParam, lParam);
            }
        }

        public void SetAspectRatio(AspectRatio ratio)
        {
            // Goes through the dependency property, so AspectRatioChangedCallback runs only if the
            // ratio differs from the current one.
            this.AspectRatio = ratio;
        }

        // Public properties
        #region Public properties
        public VideoZoom ZoomMode
        {
            get { return (VideoZoom)GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }

        public AspectRatio AspectRatio
        {
            get { return (AspectRatio)GetValue(AspectRatioProperty); }
            set { SetValue(AspectRatioProperty, value); }
        }

        /// <summary>
        /// The stored value is returned only while the application's IxdarelDirectory resource has
        /// a current box that is streaming. Otherwise the getter returns the 4:3 default, even
        /// right after UpdateVideoSize has stored 9.0. The setter always stores the value.
        /// </summary>
        public double HeightAspect
        {
            get
            {
                SlingDirectoryXAML directory = (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];
                if (directory != null && directory.CurrentIxdarel != null && directory.CurrentIxdarel.IsStreaming)
                    return (double)GetValue(HeightAspectProperty);

                return DEFAULT_HEIGHT_ASPECT_VALUE;
            }
            set { SetValue(HeightAspectProperty, value); }
        }

        public double WidthAspect
        {
            get
            {
                SlingDirectoryXAML directory = (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];
                if (directory != null && directory.CurrentIxdarel != null && directory.CurrentIxdarel.IsStreaming)
                    return (double)GetValue(WidthAspectProperty);

                return DEFAULT_WIDTH_ASPECT_VALUE;
            }
            set { SetValue(WidthAspectProperty, value); }
        }

        /// <summary>
        /// Width divided by height, as set by UpdateVideoSize. Like the aspect getters, it falls
        /// back to DEFAULT_WINDOW_PROPORTION while nothing is streaming.
        /// </summary>
        public double WindowProportion
        {
            get
            {
                SlingDirectoryXAML directory = (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];
                if (directory != null && directory.CurrentIxdarel != null && directory.CurrentIxdarel.IsStreaming)
                    return (double)GetValue(WindowProportionProperty);

                return DEFAULT_WINDOW_PROPORTION;
            }

            set { SetValue(WindowProportionProperty, value); }
        }
        #endregion Public properties

        // Public methods
        #region Public methods
        //Public events
        public event RoutedEventHandler VideoZoomChanged
        {
            add { AddHandler(VideoZoomChangedEvent,value);}
            remove { RemoveHandler(VideoZoomChangedEvent, value);}
        }

        /// <summary>
        /// Maps zoom mode and aspect ratio to three values. None follows AspectRatio, Letterbox and
        /// Anamorphic always use 16:9, and Pillarbox and Windowbox always use 4:3. For example,
        /// ZoomMode None with Ratio16x9 stores 1.777, 16.0 and 9.0. Any other enum value leaves the
        /// properties unchanged, but VideoSizeChanged is still raised.
        /// </summary>
        public void UpdateVideoSize()
        {
            switch (this.ZoomMode)
            {
                case VideoZoom.None:
                    if (AspectRatio == AspectRatio.Ratio16x9)
                    {
                        // 1.777 is 16 divided by 9 cut to three decimals, and 1.333 below is 4
                        // divided by 3 cut the same way.
                        WindowProportion = 1.777;
                        WidthAspect = HD_WIDTH_ASPECT_VALUE;
                        HeightAspect = HD_HEIGHT_ASPECT_VALUE;
                    }
                    else
                    {
                        WindowProportion = 1.333;
                        WidthAspect = DEFAULT_WIDTH_ASPECT_VALUE;
                        HeightAspect = DEFAULT_HEIGHT_ASPECT_VALUE;    
                    }

                    break;
                case VideoZoom.Letterbox:
                    WindowProportion = 1.777;
                    WidthAspect = HD_WIDTH_ASPECT_VALUE;
                    HeightAspect = HD_HEIGHT_ASPECT_VALUE;
                    break;

                case VideoZoom.Pillarbox:
                    WindowProportion = 1.333;
                    WidthAspect = DEFAULT_WIDTH_ASPECT_VALUE;
                    HeightAspect = DEFAULT_HEIGHT_ASPECT_VALUE;
                    break;
                case VideoZoom.Windowbox:
                    WindowProportion = 1.333;
                    WidthAspect = DEFAULT_WIDTH_ASPECT_VALUE;
                    HeightAspect = DEFAULT_HEIGHT_ASPECT_VALUE;
                    break;
                case VideoZoom.Anamorphic:
                    WindowProportion = 1.777;
                    WidthAspect = HD_WIDTH_ASPECT_VALUE;
                    HeightAspect = HD_HEIGHT_ASPECT_VALUE;
                    break;
            }

            // Raised after every call, even when the values did not change, so listeners
            // re-measure each time.
            this.RaiseVideoSizeChanged();
        }

        public bool IsAspectRatio16_9()
        {
            return AspectRatio == AspectRatio.Ratio16x9;
        }
        #endregion Public methods

        // Private methods
        #region Private methods

        private static void ZoomChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Stores the new mode in the shared settings object before resizing, so the persisted
            // choice follows every zoom change.
            SelleVanSettings.Default.ZoomMode = (d as SelleVan).ZoomMode;
            (d as SelleVan).UpdateVideoSize();
        }

        /// <summary>
        /// Sets the settings flag, then resizes. The flag is static, so one player's ratio change
        /// sets it for every player.
        /// </summary>
        private static void AspectRatioChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {		// the callback is invoked when the AspectRatioProperty is set up        
            (d as SelleVan).SettingsNeedUpdate = true;
            (d as SelleVan).UpdateVideoSize();
        }

        #endregion

        #region external public events

        public event EventHandler VideoSizeChanged;
        public event EventHandler VideoSizeReset;
        public event EventHandler Disconnect;

        /// <summary>
        /// Plain CLR event raised only from UpdateVideoSize; VideoZoomChanged is a separate routed
        /// event.
        /// </summary>
        private void RaiseVideoSizeChanged()
        {
            if (VideoSizeChanged != null)
                VideoSizeChanged(this, new EventArgs());
        }

        // !!!!!!!!!!! public methods for externa call only!!!!!!!!!!!!!!!
        // raise ONLY if you want the event invoked outside of SelleVan control
        public void RaiseVideoSizeReset()
        {
            if (VideoSizeReset != null)
                VideoSizeReset(this, new EventArgs());
        }

        public void RaiseDisconnect()
        {
            if (Disconnect != null)
                Disconnect(this, new EventArgs());
        }

        #endregion external public events

        #region Public dependency properties

        /// <summary>
        /// Metadata defaults below are what GetValue returns until a value is set.
        /// </summary>
        public static DependencyProperty IsClipAndSlingModeProperty =
            DependencyProperty.Register("IsClipAndSlingMode", typeof(bool), typeof(SelleVan),
                new PropertyMetadata(false));

        public static DependencyProperty ClipAndSlingStateProperty =
            DependencyProperty.Register("ClipAndSlingState", typeof(CalbeNia.WPF.SelleVanControls.ClipNSlingState), typeof(SelleVan),
                new PropertyMetadata(CalbeNia.WPF.SelleVanControls.ClipNSlingState.Inactive));

        public static DependencyProperty BufferSizeProperty =
            DependencyProperty.Register("BufferSize", typeof(int), typeof(SelleVan),
                new PropertyMetadata(10));

        /// <summary>
        /// The default ClipsCollection is a single instance created at registration. Every player
        /// that never sets MyClips shares that same collection.
        /// </summary>
        public static DependencyProperty MyClipsProperty =
            DependencyProperty.Register("MyClips", typeof(ClipsCollection), typeof(SelleVan),
                                        new UIPropertyMetadata(new ClipsCollection()));

        /// <summary>
        /// The default VideoZoom.None does not invoke the callback; it runs only when ZoomMode
        /// changes to another value.
        /// </summary>
        public static DependencyProperty ZoomModeProperty =
            DependencyProperty.Register("ZoomMode", typeof(VideoZoom), typeof(SelleVan),
                new FrameworkPropertyMetadata(VideoZoom.None, new PropertyChangedCallback(ZoomChangedCallback)));

        /// <summary>
        /// Starts at Ratio4x3 without calling the callback, so the aspect values keep their
        /// registered defaults until the ratio or zoom changes.
        /// </summary>
        public static DependencyProperty AspectRatioProperty =
            DependencyProperty.Register("AspectRatio", typeof(AspectRatio), typeof(SelleVan),
                new FrameworkPropertyMetadata(AspectRatio.Ratio4x3, new PropertyChangedCallback(AspectRatioChangedCallback)));

        /// <summary>
        /// The registered defaults are the 4:3 constants, matching what the getters return while
        /// nothing is streaming.
        /// </summary>
        public static DependencyProperty HeightAspectProperty =
            DependencyProperty.Register("HeightAspect", typeof(double), typeof(SelleVan),
                new PropertyMetadata(DEFAULT_HEIGHT_ASPECT_VALUE));

        public static DependencyProperty WidthAspectProperty =
            DependencyProperty.Register("WidthAspect", typeof(double), typeof(SelleVan),
                new PropertyMetadata(DEFAULT_WIDTH_ASPECT_VALUE));

        public static DependencyProperty WindowProportionProperty =
            DependencyProperty.Register("WindowProportion", typeof(double), typeof(SelleVan),
                new PropertyMetadata(DEFAULT_WINDOW_PROPORTION));



        //VideoZoomChangedEvent routed event registration
        public static readonly RoutedEvent VideoZoomChangedEvent = EventManager.RegisterRoutedEvent(
            "VideoZoomChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelleVan));
        #endregion Public dependency properties

        public static DependencyProperty EPGValidatedProperty =
            DependencyProperty.Register("EPGValidated", typeof(bool), typeof(SelleVan),
                new PropertyMetadata(true));

        public static DependencyProperty ShowEPGConditionsProperty =
            DependencyProperty.Register("ShowEPGConditions", typeof(bool), typeof(SelleVan),
                new PropertyMetadata(false));

        public static DependencyProperty IsPlaybackActiveProperty =
            DependencyProperty.Register("IsPlaybackActive", typeof(bool), typeof(SelleVan),
                                        new PropertyMetadata(false));

        public static DependencyProperty IsChannelsLoadedProperty =
            DependencyProperty.Register("IsChannelsLoaded", typeof(bool), typeof(SelleVan),
                                        new PropertyMetadata(false));

        public static DependencyProperty IsRemoteCtrlVisibleProperty =
            DependencyProperty.Register("IsRemoteCtrlVisible", typeof(bool), typeof(SelleVan),
                                        new PropertyMetadata(false));		

        public bool EPGValidated
        {
            get { return (bool)GetValue(EPGValidatedProperty); }
            set { SetValue(EPGValidatedProperty, value); }
        }

        public bool ShowEPGConditions
        {
            get { return (bool)GetValue(ShowEPGConditionsProperty); }
            set { SetValue(ShowEPGConditionsProperty, value); }
        }
        
        public bool IsPlaybackActive
        {
            get { return (bool)GetValue(IsPlaybackActiveProperty); }
            set { SetValue(IsPlaybackActiveProperty, value); }
        }

        public bool IsChannelsLoaded
        {
            get { return (bool)GetValue(IsChannelsLoadedProperty); }
            set { SetValue(IsChannelsLoadedProperty, value); }
        }

        public bool IsRemoteCtrlVisible
        {
            get { return (bool)GetValue(IsRemoteCtrlVisibleProperty); }
            set { SetValue(IsRemoteCtrlVisibleProperty, value); }
        }

        /// <summary>
        /// The cast to double is needed because a metadata default must match the property type
        /// exactly; an int 0 would be rejected at registration.
        /// </summary>
        public static DependencyProperty RemoteCtrlWidthProperty =
            DependencyProperty.Register("RemoteCtrlWidth", typeof(double), typeof(SelleVan),
                                        new PropertyMetadata((double)0));

        public double RemoteCtrlWidth
        {
            get { return (double)GetValue(RemoteCtrlWidthProperty); }
            set { SetValue(RemoteCtrlWidthProperty, value); }
        }

        public event EventHandler ChannelsLoaded;
        /// <summary>
        /// Called by outside code to signal that channels have finished loading; this class never
        /// raises it itself.
        /// </summary>
        public void RaiseChannelsLoaded()
        {
            if (ChannelsLoaded != null)
                ChannelsLoaded(this, new EventArgs());
        }

        // settings update should be triggered by aspect ratio event change only
        static bool _SettingsNeedUpdate = false;
        /// <summary>
        /// Backed by a static field, so reads and writes are shared by every SelleVan. Here only
        /// AspectRatioChangedCallback sets it, and clearing it is left to the caller.
        /// </summary>
        public bool SettingsNeedUpdate
        {
            get { return SelleVan._SettingsNeedUpdate; }
            set { SelleVan._SettingsNeedUpdate = value; }
        }
    }
}
