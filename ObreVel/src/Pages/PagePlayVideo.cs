/*
 * A WPF page that shows video from a player inside a WindowsFormsHost viewport. Setting Ixdarel
 * fetches a player from the shared PlayersManager. The viewport is attached to that player when
 * the template is applied and on page enter, and detached on page leave. Events from the
 * application-wide "SelleVan" resource resize the video grid, apply the selected zoom and crop
 * mode, or resize the player viewport.
 */
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ObreVel.Controls;
using ObreVel.Core;
using ObreVel.Managers;
using SlingSDK.Core;
using ObreVel.Windows;
using ObreVel.Utilities;


namespace ObreVel.Pages
{
    public class PagePlayVideo : PageBase
    {
        /// <summary>
        /// Registered in the static constructor; only Ixdarel has a change callback, and only
        /// MainWindowPlayer sets an explicit default, so the rest start at false or null.
        /// </summary>
        public static DependencyProperty NotApplySettingsProperty;
        public static DependencyProperty QualityProfileProperty;
        public static DependencyProperty IxdarelProperty;
        public static DependencyProperty PlayerProperty;
        public static DependencyProperty IsPlayProperty;
        public static DependencyProperty MainWindowPlayerProperty;

        private Grid _videoMainGrid;

        /// <summary>
        /// A single manager shared by every PagePlayVideo instance, created once in the static
        /// constructor; IxdarelChangedCallback asks it for the player that matches each new Ixdarel
        /// value.
        /// </summary>
        public static PlayersManager PlayersManager;

        static PagePlayVideo()
        {
            NotApplySettingsProperty = DependencyProperty.Register("NotApplySettings", typeof(bool), typeof(PagePlayVideo));
            QualityProfileProperty = DependencyProperty.Register("QualityProfile", typeof(string), typeof(PagePlayVideo));
            IxdarelProperty = DependencyProperty.Register("Ixdarel", typeof(IxdarelXAML), typeof(PagePlayVideo), new PropertyMetadata(IxdarelChangedCallback));
            PlayerProperty = DependencyProperty.Register("Player", typeof(PlayerStruct), typeof(PagePlayVideo));
            IsPlayProperty = DependencyProperty.Register("IsPlay", typeof(bool), typeof(PagePlayVideo));
            MainWindowPlayerProperty = DependencyProperty.Register("MainWindowPlayer", typeof(bool), typeof(PagePlayVideo), new PropertyMetadata(false));
            PlayersManager = new PlayersManager();

            // Replacing the default Template means a page with no styled template gets one
            // containing only the host named PART_VideoWindowHost; with that template,
            // PART_VideoGrid is not found and the grid-stretching step does nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PagePlayVideo), new FrameworkPropertyMetadata(typeof(PagePlayVideo)));
            TemplateProperty.OverrideMetadata(typeof(PagePlayVideo), new FrameworkPropertyMetadata(CreateDefaultControlTemplate()));
        }

        public PagePlayVideo()
        {
            // The Resources indexer returns null for a missing key, so a missing resource just
            // skips the subscriptions. A value of another type would make the direct cast throw.
            ObreVel.Core.SelleVan selleVan = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];
            if (selleVan != null)
            {
                selleVan.VideoSizeChanged += new EventHandler(selleVan_VideoSizeChanged);
                selleVan.VideoSizeReset += new EventHandler(selleVan_VideoSizeReset); 
            }
            this.SizeChanged += new SizeChangedEventHandler(this.SizeChangedHandler);
        }

        /// <summary>
        /// Only raises the host control's IsVideoResizing flag on every page size change; nothing
        /// is done when no player or host control exists yet.
        /// </summary>
        public void SizeChangedHandler(object sender, SizeChangedEventArgs e)
        {
            if (Player != null)
            {
                NativeVideoCtrl vwhostctrl = Player.GetViewportHostControl;
                if (vwhostctrl != null)
                {
                    vwhostctrl.IsVideoResizing = true;
                }
            }
        }

        public bool NotApplySettings
        {
            get { return (bool)GetValue(NotApplySettingsProperty); }
            set { SetValue(NotApplySettingsProperty, value); }
        }

        public string QualityProfile
        {
            get { return (string)GetValue(QualityProfileProperty); }
            set { SetValue(QualityProfileProperty, value); }
        }

        public IxdarelXAML Ixdarel
        {
            get { return (IxdarelXAML)GetValue(IxdarelProperty); }
            set { SetValue(IxdarelProperty, value); }
        }

        public PlayerStruct Player
        {
            get { return (PlayerStruct)GetValue(PlayerProperty); }
            set { SetValue(PlayerProperty, value); }
        }

        public bool IsPlay
        {
            get { return (bool)GetValue(IsPlayProperty); }
            set { SetValue(IsPlayProperty, value); }
        }

        public bool MainWindowPlayer
        {
            get { return (bool)GetValue(MainWindowPlayerProperty); }
            set { SetValue(MainWindowPlayerProperty, value); }
        }

        public event PropertyChangedEventHandler PlayerPropertyChanged;

        private static void PlayerPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PagePlayVideo).OnPlayerPropertyChanged(e);
        }

        /// <summary>
        /// Seal freezes the template so this one instance can be shared as default metadata by all
        /// pages.
        /// </summary>
        private static ControlTemplate CreateDefaultControlTemplate()
        {
            ControlTemplate template = null;
            FrameworkElementFactory vwHost = new FrameworkElementFactory(typeof(WindowsFormsHost), "PART_VideoWindowHost");
            template = new ControlTemplate(typeof(PagePlayVideo));
            template.VisualTree = vwHost;
            template.Seal();
            return template;
        }

        /// <summary>
        /// Forwards a dependency property change as a PropertyChangedEventArgs carrying that
        /// property's registered name.
        /// </summary>
        public void OnPlayerPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (PlayerPropertyChanged != null)
            {
                PropertyChangedEventArgs eventArgs = new PropertyChangedEventArgs(e.Property.Name);
                PlayerPropertyChanged(this, eventArgs);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // when property Ixdarel of PagePlayVideo is changed by binding,
            // OnApplyTemplate is called before IxdarelChangedCallback.

            // Due to bad programming in this project, WindowsFormsHost is re-created in program.
            // The WindowsFormsHost must be re-attached every time when the program changes it.

            // Check if video host has been created
            if (this.GetTemplateChild("PART_VideoWindowHost") == null)
            {
                // Recreate an empty one 
                FrameworkElementFactory vwHostFactory = new FrameworkElementFactory(typeof(WindowsFormsHost), "PART_VideoWindowHost");
                // Attach it to the template
                if (this.Template.VisualTree != null)
                {
                    this.Template.VisualTree.AppendChild(vwHostFactory);
                }
            }

            // Cached for StretchMainGridAccordingAspectRatio; stays null when the applied template
            // has no PART_VideoGrid.
            _videoMainGrid = this.GetTemplateChild("PART_VideoGrid") as Grid;

            // Per the note above, Player may still be null here, in which case AttachViewport
            // returns false and OnPageEnter attaches later.
            AttachViewport(this.GetTemplateChild("PART_VideoWindowHost") as WindowsFormsHost);

            /*set the zoom mode and aspect ratio when the IxdarelPageVideo initialize*/
            ObreVel.Core.SelleVan selleVan = Application.Current.FindResource("SelleVan") as ObreVel.Core.SelleVan;
            SelleVanWindow mainWindow = (SelleVanWindow)Application.Current.MainWindow;
            if (selleVan != null)
            {
                // Short-circuit evaluation means mainWindow is only read when MainWindowPlayer is
                // true; so a non-main player always updates the size, and the main one only while
                // the window is maximized.
                if (!MainWindowPlayer || mainWindow.IsMaximized)
                {
                    selleVan.UpdateVideoSize();
                }

            }
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();

            // Attaches again on entry because OnPageLeave reset the player's viewport host.
            AttachViewport(this.GetTemplateChild("PART_VideoWindowHost") as WindowsFormsHost);
        }

        public override void OnPageLeave()
        {
            base.OnPageLeave();
            DetachViewport();
        }

        /// <summary>
        /// Raised by the host control's Resize event, which AttachViewport subscribes; it lets the
        /// player refit the video to the new control size.
        /// </summary>
        private void OnvwhostctrlResizing(object sender, EventArgs e)
        {
            if (Player == null)
                return;
            
            Player.ResizeViewport();
        }

        /// <summary>
        /// Returns false without subscribing anything when the host or player is missing or
        /// SetViewportHost refuses the host. Each successful call adds one more Resize and
        /// VideoLockChanged subscription, so a second attach before DetachViewport makes both
        /// handlers run twice per event.
        /// </summary>
        public bool AttachViewport(WindowsFormsHost vwHost)
        {
            if ((vwHost == null) || (Player == null))
                return false;

            if (!Player.SetViewportHost(vwHost))
                return false;

            if (Player.GetViewportHostControl != null)
                Player.GetViewportHostControl.Resize += OnvwhostctrlResizing;
           
            if (Player != null)
                Player.VideoLockChanged += new PlayerStruct.VideoLockChangedHandler(selleVan_VideoLockChanged);

            return true;
        }

        // This user control gets unloaded when the user navigates to divx or DRM,
        // but navigating back to RCWnd/player video does not trigger OnpageEnter,
        // so we need to call Player.SetViewportHost again.
        public void DetachViewport()
        {
            if (Player == null)
                return;

            // The Resize handler is removed before ResetViewportHost, taking it off the control
            // the player reports at that moment.
            if (Player.GetViewportHostControl != null)
                Player.GetViewportHostControl.Resize -= OnvwhostctrlResizing;

            Player.ResetViewportHost();

            if (Player != null)
                Player.VideoLockChanged -= new PlayerStruct.VideoLockChangedHandler(selleVan_VideoLockChanged);
        }

        /// <summary>
        /// Forwarded from the SelleVan VideoSizeReset event subscribed in the constructor.
        /// </summary>
        void selleVan_VideoSizeReset(object sender, EventArgs e)
        {
            ResetVideoSize();
        }

        void selleVan_VideoLockChanged(object sender, EventArgs e)
        {
            if (Player == null)
                return;

            Player.ResizeViewport();
        }

        /// <summary>
        /// Ignored unless an Ixdarel is bound and reports IsStreaming; the grid is sized first,
        /// then the player's crop and aspect settings follow.
        /// </summary>
        void selleVan_VideoSizeChanged(object sender, EventArgs e)
        {
            if (Ixdarel != null && Ixdarel.IsStreaming)
            {
                StretchMainGridAccordingAspectRatio();
                ChangeVideoZoom();
            }
        }

        private void StretchMainGridAccordingAspectRatio()
        {
            // FindResource throws when the key is missing, unlike the indexer used elsewhere; the
            // as cast yields null for a wrong type, which skips the resize.
            ObreVel.Core.SelleVan selleVan = Application.Current.FindResource("SelleVan") as ObreVel.Core.SelleVan;
            if (selleVan != null && _videoMainGrid != null)
            {
                // The grid takes the SelleVan aspect dimensions directly, so the video area
                // follows those values rather than the page's own size.
                _videoMainGrid.Width = selleVan.WidthAspect;
                _videoMainGrid.Height = selleVan.HeightAspect; 
            }
        }

        /// <summary>
        /// Needs a viewport host. Four modes set the crop method of the same name, with None
        /// mapping to Stretch, and reset the aspect ratio to Source. Anamorphic has its own logic,
        /// and any other value leaves the player as it was.
        /// </summary>
        private void ChangeVideoZoom()
        {
            ObreVel.Core.SelleVan selleVan = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];
            if (selleVan == null || Player == null || Player.GetViewportHost == null)
                return;

            switch (selleVan.ZoomMode)
            {
                case VideoZoom.None:
                    Player.Player.CropMethod = SlingSDK.Core.VideoCropMethod.Stretch;
                    Player.Player.AspectRatio = PlayerAspectRatio.Source;
                    break;
                case VideoZoom.Letterbox:
                    Player.Player.CropMethod = SlingSDK.Core.VideoCropMethod.Letterbox;
                    Player.Player.AspectRatio = PlayerAspectRatio.Source;
                    break;
                case VideoZoom.Pillarbox:
                    Player.Player.CropMethod = SlingSDK.Core.VideoCropMethod.Pillarbox;
                    Player.Player.AspectRatio = PlayerAspectRatio.Source;
                    break;
                case VideoZoom.Windowbox:
                    Player.Player.CropMethod = SlingSDK.Core.VideoCropMethod.Windowbox;
                    Player.Player.AspectRatio = PlayerAspectRatio.Source;
                    break;
                case VideoZoom.Anamorphic:
                    SetVideoCropAnamorphic();

                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// For a 4:3 source the player is told the picture is 16:9 and stretched, so the 4:3 frame
        /// fills a 16:9 area. A 16:9 source keeps its aspect setting and is inflated instead. Any
        /// other source ratio changes nothing.
        /// </summary>
        private void SetVideoCropAnamorphic()
        {
            // The source's own ratio, as the player's becomes the 16:9 set below for a 4:3 source.
            var aspectRatio = Player.Player.PlaybackInfo.VideoAspectRatio;

            if (aspectRatio == PlayerAspectRatio.Ratio_4_3)
            {

                Player.Player.AspectRatio = PlayerAspectRatio.Ratio_16_9;
                Player.Player.CropMethod = VideoCropMethod.Stretch;
            }
            else if (aspectRatio == PlayerAspectRatio.Ratio_16_9)
            {
                Player.Player.CropMethod = VideoCropMethod.Inflate;
            }
        }

        /// <summary>
        /// Needs both a player and a viewport host; otherwise nothing is resized.
        /// </summary>
        public void ResetVideoSize()
        {
            if ((Player == null) || (Player.GetViewportHost == null ))
                return;

            Player.ResizeViewport();

        }
        public void VideoFrame(BitmapSource bs)
        {
            return;
        } 

        public void ClearVideoImage()
        {
            return;
        }

        /// <summary>
        /// Changing from one Ixdarel to another first clears Player, then fetches the new one.
        /// Setting null only clears it. The viewport is not attached here; that happens in
        /// OnApplyTemplate or OnPageEnter.
        /// </summary>
        private static void IxdarelChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PagePlayVideo page = (PagePlayVideo)d;
            page.ClearVideoImage();
            IxdarelXAML oldIxdarel = (IxdarelXAML)e.OldValue;
            IxdarelXAML newIxdarel = (IxdarelXAML)e.NewValue;
            if (oldIxdarel != null)
            {
                page.Player = null;
            }
            if (newIxdarel != null)
            {
                // The new source's signal state is reset to SemiBoolean.__Null before its player
                // is looked up.
                newIxdarel.VideoSignalIsNotAvailable = SemiBoolean.__Null;
                page.Player = PlayersManager.GetPlayerStruct(newIxdarel);
            }
        }

        private delegate void frameDelegate();
               
    }

}
