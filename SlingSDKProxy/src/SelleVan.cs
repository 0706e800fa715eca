using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Drawing;
using NativeLayer;
using SlingSDK.Core;
using SlingSDK.COM;
using log4net.Config;
using log4net;

namespace SlingSDKProxy
{
    /// <summary>
    /// Defines the SelleVan control and its functionalities.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ISelleVan))]
    [ComSourceInterfaces(typeof(ISelleVanEvents))]
    [Guid("CB089386-AA59-4ff6-97AA-836F2152FA1D")]
    [ComVisible(true)]
    public class SelleVan : Control, ISelleVan, IObjectSafety
    {
        /// <summary>
        /// Provides a generic sync root object for thread-safe access to critical sections.
        /// </summary>
        object _syncRoot = new object();

        delegate void RefreshDelegate();

        /// <summary>
        /// Tracks the media player object that the control wraps.
        /// </summary>
        Player _player;

        /// <summary>
        /// Holds the components added to this control.
        /// </summary>
        IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelleVan"/> class.
        /// </summary>
        public SelleVan()
        {
            // Create a new native media player object.
            this.Player = new Player();

            // Subscribe to the events that should we should pass through.
            this.SubscribePlayerEvents();

            // Calls the Visual Studio-generated code.
            this.InitializeComponent();

            // Initializes the control styles
            this.InitializeStyles();
        }

        /// <inheritdoc/>
        public PlayerStatistics Statistics
        {
            get
            {
                return this.Player.Statistics;
            }
        }

        /// <inheritdoc/>
        public SlingStream Stream
        {
            get
            {
                return this.Player.Stream;
            }
        }

        /// <inheritdoc/>
        public PlayerRenderMethod RenderMethod
        {
            get
            {
                return this.Player.RenderMethod;
            }
            set
            {
                this.Player.RenderMethod = value;
            }
        }

        /// <inheritdoc/>
        public PlayerState State
        {
            get
            {
                return this.Player.State;
            }
        }

        /// <inheritdoc/>
        public int Volume
        {
            get
            {
                return this.Player.Volume;
            }
            set
            {
                this.Player.Volume = value;
            }
        }

        /// <inheritdoc/>
        public bool Mute
        {
            get
            {
                return this.Player.Mute;
            }
            set
            {
                this.Player.Mute = value;
            }
        }

        /// <inheritdoc/>
        public PlayerAspectRatio AspectRatio
        {
            get
            {
                return this.Player.AspectRatio;
            }
            set
            {
                this.Player.AspectRatio = value;
            }
        }

        /// <inheritdoc/>
        public bool ClosedCaptionEnabled
        {
            get
            {
                return this.Player.ClosedCaptionEnabled;
            }
            set
            {
                this.Player.ClosedCaptionEnabled = value;
            }
        }

        /// <inheritdoc/>
        public bool LiveModeEnabled
        {
            get
            {
                return this.Player.LiveModeEnabled;
            }
            set
            {
                this.Player.LiveModeEnabled = value;
            }
        }

        /// <inheritdoc/>
        public bool IsClipAndSlingAvailable
        {
            get
            {
                return this.Player.IsClipAndSlingAvailable;
            }
        }

        /// <inheritdoc/>
        public PlayerControlMode ControlMode
        {
            get
            {
                return this.Player.ControlMode;
            }
            set
            {
                this.Player.ControlMode = value;
            }
        }

        /// <inheritdoc/>
        public void SetIxdarel(Ixdarel device)
        {
            this.Player.SetIxdarel(device);

            // The caller does not have to set the render method explicitly.
            this.Player.RenderMethod = PlayerRenderMethod.Default;

            // Let the newly shown window cover the whole client area.
            this.UpdateVideoWindowPosition();
        }

        /// <inheritdoc/>
        public void Play(StreamStartFlags flags)
        {
            this.Player.Play(flags);
        }

        /// <inheritdoc/>
        public bool Stop()
        {
            return this.Player.Stop();
        }

        /// <summary>
        /// Registers the ActiveX control.
        /// </summary>
        /// <param name="key">The key.</param>
        [ComRegisterFunction]
        public static void RegisterClass(string key)
        {
            try
            {
                // This code "Registers" this ActiveX control when it is called
                // from Visual Studio or RegAsm.exe or custom 
                // install programs. It will populate this information into 
                // the registry so it can run in Web browsers. This
                // key is the Class ID to be Registered for this control.
                ComUtils.RegisterControl(key);
                ComUtils.RegisterSafety(key);
            }
            catch (Exception)
            {
                throw; // the registration tool reports the failure
            }
        }

        /// <summary>
        /// Unregisters the control.
        /// </summary>
        /// <param name="key">The key.</param>
        [ComUnregisterFunction]
        public static void UnregisterClass(string key)
        {
            try
            {
                // This code "UnRegisters" this ActiveX control when it is called
                // from RegAsm.exe or custom uninstall programs. 
                // It will clean up the registry appropriately.
                ComUtils.UnregisterControl(key);
                ComUtils.UnregisterSafety(key);
            }
            catch (Exception)
            {
                throw; // the registration tool reports the failure
            }
        }

        #region IObjectSafety Impl

        int IObjectSafety.GetInterfaceSafetyOptions(
            ref Guid riid,
            out int supportedOptions,
            out int enabledOptions)
        {
            return IObjectSafetyImpl.GetInterfaceSafetyOptions(
                    out supportedOptions, out enabledOptions);
        }

        int IObjectSafety.SetInterfaceSafetyOptions(
            ref Guid riid,
            int optionSetMask, int enabledOptions)
        {
            return IObjectSafetyImpl.SetInterfaceSafetyOptions();
        }

        #endregion

        /// <inheritdoc/>
        public event Player.StartedEventHandler Started
        {
            add { this.Player.Started += value; }
            remove { this.Player.Started -= value; }
        }

        /// <inheritdoc/>
        public event Player.StoppedEventHandler Stopped
        {
            add { this.Player.Stopped += value; }
            remove { this.Player.Stopped -= value; }
        }

        /// <summary>
        /// Gets the synchronization context.
        /// </summary>
        object SyncRoot
        {
            get
            {
                return _syncRoot;
            }
        }

        /// <summary>
        /// Gets or sets the underlying media player object.
        /// </summary>
        internal Player Player
        {
            get
            {
                this.EnsureNotDisposed();
                return _player;
            }
            set
            {
                this.EnsureNotDisposed();
                if (_player != null)
                {
                    // Dispose the old player.
                    _player.Dispose();
                }
                _player = value;
            }
        }

        /// <summary>
        /// Initializes the components of this control.
        /// </summary>
        void InitializeComponent()
        {
            components = new Container();
        }

        /// <summary>
        /// Initializes the control styles.
        /// </summary>
        void InitializeStyles()
        {
            ControlStyles styles =
                ControlStyles.UserPaint |
                ControlStyles.StandardClick |
                ControlStyles.StandardDoubleClick;
            SetStyle(~styles, false);
            SetStyle(styles, true);
        }

        internal void EnsureNotDisposed()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(this.ToString());
            }
        }

        /// <summary>
        /// Subscribes to events from the player object.
        /// </summary>
        void SubscribePlayerEvents()
        {
            lock (this.SyncRoot)
            {
                if (this.Player != null)
                {
                    this.Player.Stopped += Player_Stopped;
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the events from the player object.
        /// </summary>
        void UnsubscribePlayerEvents()
        {
            lock (this.SyncRoot)
            {
                if (this.Player != null)
                {
                    this.Player.Stopped -= Player_Stopped;
                }
            }
        }

        /// <inheritdoc/>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.UpdateVideoWindowPosition();
        }

        /// <inheritdoc/>
        protected override void OnMove(EventArgs e)
        {
            base.OnMove(e);
            this.UpdateVideoWindowPosition();
        }

        /// <inheritdoc/>
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            this.UpdateVideoWindowPosition();
        }

        /// <inheritdoc/>
        protected override void OnMarginChanged(EventArgs e)
        {
            base.OnMarginChanged(e);
            this.UpdateVideoWindowPosition();
        }

        /// <inheritdoc/>
        protected override void OnPaddingChanged(EventArgs e)
        {
            base.OnPaddingChanged(e);
            this.UpdateVideoWindowPosition();
        }

        /// <inheritdoc/>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The native DirectShow window that overlays inside this client area may be opaque.
            // So we should always update the native window's contents to make sure it is 
            // refreshed or repainted in this call.
            this.UpdateVideoWindowContent();
        }

        /// <inheritdoc/>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            var paintBackground = true;
            try
            {
                // Hide the background while the player is playing.
                paintBackground = this.Player.State != SlingSDK.Core.PlayerState.Playing;
            }
            catch { }

            if (paintBackground)
            {
                using (var graphics = this.CreateGraphics())
                {
                    // Exclude the portion where the native Direct Show window overlaps, otherwise flickering will occur.
                    Rectangle videoRect;
                    _player.GetViewport(out videoRect);
                    graphics.ExcludeClip(videoRect);

                    // Call the event handler to paint outside the native Direct Show window
                    var paintArgsBack = new PaintEventArgs(graphics, this.ClientRectangle);
                    base.OnPaintBackground(paintArgsBack);
                }
            }
        }

        /// <summary>
        /// Releases the managed resources used by the control.
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
            // Unsubscribe from the events so they won't bother the
            // proxy again. Also, the proxy object that has been
            // marked for disposal will eventually be garbage collected.
            this.UnsubscribePlayerEvents();
            this.Player = null;
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    // Dispose all components added through the IContainer API,
                    // except this control itself. That allows the framework to
                    // have the Control.Dispose method clean up the latter after
                    // walking the control tree.
                    components.Dispose();
                }

                // Dispose resources under proxy's own management
                this.DisposeManagedResources();
            }

            // Uninitialize this control
            base.Dispose(disposing);
        }

        /// <summary>
        /// Updates the position of the native player window to cover the whole client area.
        /// </summary>
        void UpdateVideoWindowPosition()
        {
            try
            {
                lock (this.SyncRoot)
                {
                    // Let the newly shown window cover the whole client area.
                    _player.SetViewport(this);

                    // Refreshes the window, or the black artifact might not be removed.
                    this.UpdateVideoWindowContent();
                }
            }
            catch
            {
                // It is possible to have a zero-sized client area when the status
                // bar of the web browser used for hosting is not shown.
            }
        }

        /// <summary>
        /// Ensures that the native player window in the client area is refreshed.
        /// </summary>
        void UpdateVideoWindowContent()
        {
            try
            {
                lock (this.SyncRoot)
                {
                    _player.RedrawViewport();
                }
            }
            catch
            {
                // It is possible to have a zero-sized client area when the status
                // bar of the web browser used for hosting is not shown.
            }
        }

        /// <param name="sender">The source of the event, which should be the player object.</param>
        /// <param name="eventArgs">Describes the event arguments being raised.</param>
        void Player_Stopped(object sender, BaseEventArgs eventArgs)
        {
            // Update the native window content when the player is stopped.
            if (this.IsHandleCreated)
            {
                this.Invoke(new RefreshDelegate(this.Refresh));
            }
        }
    }
}
