// Stand-in for the vendor device SDK: the player that streams video from a device. It keeps the
// state, the settings and the time-shift positions a player reports; no video is received or drawn.
using System;
using System.Drawing;
using System.Windows.Forms;
using SlingSDK.Requests;
using SlingSDK.Requests.Utility;
using SMBridge.SBILBridge.Defs;
using SMBridge.Shared.Playback;

namespace SlingSDK.Core
{
    public enum PlayerState
    {
        Closed,
        Opening,
        Opened,
        Playing = Opened,
        Closing
    }

    public enum PlayerRenderMethod
    {
        Default,
        Direct3D
    }

    public enum PlayerAspectRatio
    {
        Source,
        Automatic = Source,
        Ratio_4_3,
        Ratio4x3 = Ratio_4_3,
        Ratio_16_9,
        Ratio16x9 = Ratio_16_9
    }

    public enum PlayerControlMode
    {
        Default
    }

    public enum VideoCropMethod
    {
        Stretch,
        Letterbox,
        Pillarbox,
        Windowbox,
        Inflate
    }

    [Flags]
    public enum StreamStartFlags
    {
        None = 0,
        Force = 1
    }

    [Flags]
    public enum PlaybackStateChangeFlags
    {
        None = 0,
        AspectRatioChanged = 1
    }

    public enum StreamState
    {
        Disconnected,
        Connected
    }

    public enum StreamEncodingType
    {
        Adaptive,
        Manual,
        NextGenSling
    }

    public enum StreamAudioType
    {
        Main,
        Secondary
    }

    public enum LanQuality
    {
        Normal,
        Highest
    }

    public enum StreamVideoResolution
    {
        Video128x96 = 1,
        Video160x120 = 2,
        Video176x120 = 4,
        Video224x176 = 8,
        Video256x192 = 16,
        Video320x240 = 32,
        Video320x480 = 64,
        Video352x240 = 128,
        Video448x240 = 256,
        Video640x240 = 512,
        Video640x480 = 1024
    }

    public class PlayerStatistics
    {
    }

    public class PlaybackInfo
    {
        /// <summary>
        /// The source's aspect ratio; Source (unknown) here, as no video is decoded.
        /// </summary>
        public PlayerAspectRatio VideoAspectRatio { get; internal set; }
    }

    public class StreamEncodeSettings
    {
        public StreamEncodingType EncodingType { get; set; }
        public StreamAudioType AudioType { get; set; }
        public LanQuality HighQualityModeLAN { get; set; }
        public int Profile { get; set; }
        public int FrameRate { get; set; }
        public int VideoBitrate { get; set; }
        public int IFrameInterval { get; set; }
        public int VideoSmoothness { get; set; }
        public int AudioBitrate { get; set; }
        public StreamVideoResolution VideoResolutionManual { get; set; }
        public StreamVideoResolution VideoResolution { get; set; }
        public StreamVideoResolution VideoResolutionWAN { get; set; }

        /// <summary>
        /// Sends the settings to the device's encoder; the stand-in has none and keeps them as set.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class SlingStream
    {
        internal SlingStream()
        {
            EncodeSettings = new StreamEncodeSettings();
        }

        public StreamState State { get; internal set; }

        public StreamEncodeSettings EncodeSettings { get; private set; }
    }

    public class Player : IDisposable
    {
        public delegate void StartedEventHandler(object sender, RequestCompletedEventArgs eventArgs);
        public delegate void StoppedEventHandler(object sender, RequestCompletedEventArgs eventArgs);
        public delegate void PlaybackStateChangedEventHandler(Player sender, PlaybackStateChangeFlags flags);
        public delegate void PlaybackPositionChangedEventHandler(object sender, RequestCompletedEventArgs eventArgs);

        public event StartedEventHandler Started;
        public event StoppedEventHandler Stopped;
        public event PlaybackStateChangedEventHandler PlaybackStateChanged;
        public event PlaybackPositionChangedEventHandler PlaybackPositionChanged;

        const int StartOperation = 2;

        readonly DeviceThread _thread = new DeviceThread();
        readonly PlaybackClock _clock = new PlaybackClock();
        Ixdarel _device;
        Control _viewport;
        bool _disposed;

        public Player()
        {
            Statistics = new PlayerStatistics();
            PlaybackInfo = new PlaybackInfo();
            Volume = 100;
        }

        public PlayerState State { get; private set; }
        public SlingStream Stream { get; private set; }
        public PlayerStatistics Statistics { get; private set; }
        public PlaybackInfo PlaybackInfo { get; private set; }
        public PlayerRenderMethod RenderMethod { get; set; }
        public int Volume { get; set; }
        public bool Mute { get; set; }
        public PlayerAspectRatio AspectRatio { get; set; }
        public VideoCropMethod CropMethod { get; set; }
        public bool ClosedCaptionEnabled { get; set; }
        public bool LiveModeEnabled { get; set; }
        public PlayerControlMode ControlMode { get; set; }

        public bool IsClipAndSlingAvailable
        {
            get { return State == PlayerState.Playing; }
        }

        /// <summary>
        /// The time-shift buffer in seconds; the oldest position kept is that far behind live.
        /// </summary>
        public int PlaybackBufferDuration
        {
            get { return _clock.BufferSeconds; }
            set { _clock.BufferSeconds = value; }
        }

        public bool Paused
        {
            get { return _clock.Paused; }
            set { _clock.Paused = value; }
        }

        public TimeSpan MinPlaybackPosition
        {
            get { return _clock.Min; }
        }

        public TimeSpan MaxPlaybackPosition
        {
            get { return _clock.Max; }
        }

        public TimeSpan CurrentPlaybackPosition
        {
            get { return _clock.Current; }
        }

        public void SetIxdarel(Ixdarel ixdarel)
        {
            _device = ixdarel;
            Stream = new SlingStream();
        }

        /// <summary>
        /// Starts streaming from the device set. Another player already streaming from it keeps
        /// the device unless Force is given, which stops that player.
        /// </summary>
        public void Play(StreamStartFlags flags)
        {
            if (_device == null)
            {
                throw new InvalidOperationException("SetIxdarel has not been called.");
            }
            State = PlayerState.Opening;
            _thread.Post(delegate
            {
                Player other = _device.Streamer;
                if (other != null && other != this && (flags & StreamStartFlags.Force) == 0)
                {
                    State = PlayerState.Closed;
                    RaiseStarted(new RequestCompletedEventArgs(RequestCompletionStatus.Failed,
                        new SBILRequestError((int)SBILErrorCode.SBIL_ErrStreamCreateFailed_CurrentUserAlreadyStreaming, StartOperation)));
                    return;
                }
                if (other != null && other != this)
                {
                    other.Stop();
                }
                _device.Streamer = this;
                State = PlayerState.Playing;
                Stream.State = StreamState.Connected;
                _clock.Start();
                RaiseStarted(new RequestCompletedEventArgs(RequestCompletionStatus.Complete, null));
                PlaybackStateChangedEventHandler handler = PlaybackStateChanged;
                if (handler != null && !_disposed)
                {
                    handler(this, PlaybackStateChangeFlags.AspectRatioChanged);
                }
            });
        }

        /// <summary>
        /// Stops streaming; false when the player was not started.
        /// </summary>
        public bool Stop()
        {
            if (State == PlayerState.Closed || State == PlayerState.Closing)
            {
                return false;
            }
            State = PlayerState.Closing;
            _thread.Post(delegate
            {
                Close();
                StoppedEventHandler handler = Stopped;
                if (handler != null && !_disposed)
                {
                    handler(this, new RequestCompletedEventArgs(RequestCompletionStatus.Complete, null));
                }
            });
            return true;
        }

        public void SetPlaybackPosition(TimeSpan position, bool keyFrame)
        {
            _clock.Seek(position);
            _thread.Post(delegate
            {
                PlaybackPositionChangedEventHandler handler = PlaybackPositionChanged;
                if (handler != null && !_disposed)
                {
                    handler(this, new RequestCompletedEventArgs(RequestCompletionStatus.Complete, null));
                }
            });
        }

        /// <summary>
        /// Places the video in the control's client area.
        /// </summary>
        public bool SetViewport(Control host)
        {
            _viewport = host;
            return host != null;
        }

        public void GetViewport(out Rectangle viewport)
        {
            viewport = _viewport != null ? _viewport.ClientRectangle : Rectangle.Empty;
        }

        public void ResetViewport()
        {
            _viewport = null;
        }

        /// <summary>
        /// Repaints the video in the viewport; there is no video to paint here.
        /// </summary>
        public void RedrawViewport()
        {
        }

        /// <summary>
        /// The area the video covers, or (-1, -1, 0, 0) while none is shown.
        /// </summary>
        public Rectangle GetVideoRect()
        {
            if (State != PlayerState.Playing || _viewport == null)
            {
                return new Rectangle(-1, -1, 0, 0);
            }
            return _viewport.ClientRectangle;
        }

        public void Dispose()
        {
            _disposed = true;
            Close();
            _viewport = null;
        }

        void Close()
        {
            State = PlayerState.Closed;
            if (Stream != null)
            {
                Stream.State = StreamState.Disconnected;
            }
            if (_device != null && _device.Streamer == this)
            {
                _device.Streamer = null;
            }
            _clock.Stop();
        }

        void RaiseStarted(RequestCompletedEventArgs args)
        {
            StartedEventHandler handler = Started;
            if (handler != null && !_disposed)
            {
                handler(this, args);
            }
        }
    }
}

namespace SMBridge.Shared.Playback
{
    /// <summary>
    /// The time-shift positions of a stream: live is the time since it started, the oldest kept
    /// position is BufferSeconds behind live, and the current one follows live unless paused or
    /// moved back.
    /// </summary>
    internal sealed class PlaybackClock
    {
        readonly object _sync = new object();
        DateTime _start;
        TimeSpan _behind;
        DateTime? _pausedAt;
        bool _running;

        internal int BufferSeconds { get; set; }

        internal void Start()
        {
            lock (_sync)
            {
                _start = DateTime.UtcNow;
                _behind = TimeSpan.Zero;
                _pausedAt = null;
                _running = true;
            }
        }

        internal void Stop()
        {
            lock (_sync)
            {
                _running = false;
            }
        }

        internal bool Paused
        {
            get { return _pausedAt.HasValue; }
            set
            {
                lock (_sync)
                {
                    if (value && !_pausedAt.HasValue)
                    {
                        _pausedAt = DateTime.UtcNow;
                    }
                    else if (!value && _pausedAt.HasValue)
                    {
                        _behind += DateTime.UtcNow - _pausedAt.Value;
                        _pausedAt = null;
                    }
                }
            }
        }

        internal TimeSpan Max
        {
            get { return _running ? DateTime.UtcNow - _start : TimeSpan.Zero; }
        }

        internal TimeSpan Min
        {
            get
            {
                TimeSpan max = Max;
                TimeSpan buffer = TimeSpan.FromSeconds(BufferSeconds);
                return max > buffer ? max - buffer : TimeSpan.Zero;
            }
        }

        internal TimeSpan Current
        {
            get
            {
                lock (_sync)
                {
                    return Clamp((_pausedAt ?? DateTime.UtcNow) - _start - _behind);
                }
            }
        }

        internal void Seek(TimeSpan position)
        {
            lock (_sync)
            {
                _behind = (_pausedAt ?? DateTime.UtcNow) - _start - Clamp(position);
            }
        }

        TimeSpan Clamp(TimeSpan position)
        {
            TimeSpan min = Min;
            TimeSpan max = Max;
            return position < min ? min : (position > max ? max : position);
        }
    }
}
