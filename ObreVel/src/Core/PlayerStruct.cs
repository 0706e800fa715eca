/*
 * Couples one player object with one Ixdarel device session and drives both through a table-driven
 * state machine. A caller names a target mix of credentials, session state and stream state. The
 * first ChangePlayerState overload fills in any missing credentials. The second looks up a path of
 * intermediate states in playerStatesMap and stores it in _playerStates. GotoNextState then
 * performs one asynchronous step and returns; the device and player completion handlers call it
 * again until the target is reached, and the pending RequestCompleted handlers fire once. The
 * class also hosts the native video control in a WindowsFormsHost, mirrors mute, audio type and
 * volume into the player and saved settings, and re-raises device and player events. Dispose
 * detaches handlers and waits out any stream step in flight.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

using ObreVel.Utilities;
using ObreVel.Controls;
using ObreVel.ZenlaTor;

using SlingSDK.Core;
using SlingSDK.Requests;

namespace ObreVel.Core
{
  /// <summary>
  /// Derives from DependencyObject so Mute, AudioType and SoundVolume can be bound from XAML and
  /// use the dispatcher for marshalling frames. Each instance owns one Player, created in the
  /// constructor and disposed in Dispose.
  /// </summary>
  public class PlayerStruct : DependencyObject
  {
    #region Events

    /// <summary>
    /// Every delegate below passes this instance as sender, so subscribers can tell which player
    /// raised the event when several instances share a handler.
    /// </summary>
    public delegate void DeviceOpenedHandler(PlayerStruct sender, RequestCompletedEventArgs eventArgs);

    public delegate void VideoLockChangedHandler(PlayerStruct sender, VideoLockChangeEventArgs eventArgs);

    public delegate void DeviceClosedHandler(PlayerStruct sender, RequestCompletedEventArgs eventArgs);

    public delegate void DeviceTakenOverHandler(PlayerStruct sender, DeviceTakenoverEventArgs eventArgs);

    public delegate void DeviceErrorHandler(PlayerStruct sender, DeviceErrorEventArgs eventArgs);

    public delegate void PlayerStartedHandler(PlayerStruct sender, RequestCompletedEventArgs eventArgs);

    public delegate void PlayerStoppedHandler(PlayerStruct sender, BaseEventArgs eventArgs);

    public delegate void PlayerStateChangedHandler(PlayerStruct sender, BaseEventArgs eventArgs);

    /// <summary>
    /// Used both for the public RequestCompleted event and for the one-shot callback a caller
    /// passes to OpenAndPlay, StopAndClose, SwitchUser or ChangePlayerState.
    /// </summary>
    public delegate void RequestCompletedHandler(PlayerStruct sender, PlayerRequestCompletedArgs args);

    /// <summary>
    /// Receives a frozen BitmapSource built in Player_VideoFrame, so subscribers can use it on the
    /// dispatcher thread without copying it.
    /// </summary>
    public delegate void VideoFrameHandler(PlayerStruct sender, BitmapSource imgSource);

    public event DeviceOpenedHandler DeviceOpened;
    public event VideoLockChangedHandler VideoLockChanged;
    public event DeviceClosedHandler DeviceClosed;
    public event DeviceTakenOverHandler DeviceTakenOver;
    public event DeviceErrorHandler DeviceError;
    public event PlayerStartedHandler PlayerStarted;
    public event PlayerStoppedHandler PlayerStopped;
    /// <summary>
    /// Raised from Player_PlaybackStateChanged only when the aspect-ratio flag is set, and always
    /// with null event args.
    /// </summary>
    public event PlayerStateChangedHandler PlayerAspectRatioChanged;
    /// <summary>
    /// Holds the handlers of the current state request. RaiseRequestCompleted clears it before
    /// invoking, so each handler fires once per request. ChangePlayerState replaces it and sends
    /// Cancelled to the old handlers when a different target arrives.
    /// </summary>
    public event RequestCompletedHandler RequestCompleted;
    public event VideoFrameHandler VideoFrame;
    #endregion

    #region Player changed dependency properties

    /// <summary>
    /// The change callbacks for these properties write the new value into SelleVanSettings.Default
    /// and push it into Player. OnMuteChanged and OnVolumeChanged dereference player.Player, so
    /// they rely on Player being non-null when the value changes.
    /// </summary>
    public static DependencyProperty MuteProperty = DependencyProperty.Register("Mute",
    typeof(bool), typeof(PlayerStruct),
    new PropertyMetadata(OnMuteChanged));

    public static DependencyProperty AudioTypeProperty = DependencyProperty.Register("AudioType",
    typeof(StreamAudioType), typeof(PlayerStruct),
    new PropertyMetadata(OnAudioTypeChanged));

    /// <summary>
    /// No default value is supplied, so the property starts at 0. WPF calls OnVolumeChanged only
    /// when a set changes that value.
    /// </summary>
    public static DependencyProperty SoundVolumeProperty = DependencyProperty.Register("SoundVolume",
     typeof(int), typeof(PlayerStruct),
     new PropertyMetadata(OnVolumeChanged));
    #endregion

    #region Player manager members
    /// <summary>
    /// Records the settings most recently passed to ApplyEncodeSettings.
    /// </summary>
    private PlayerEncodeSettingsXAML _currentEncodeSettings = new PlayerEncodeSettingsXAML();

    /// <summary>
    /// The device events are hooked before Player exists. Each of their handlers returns early
    /// while Player is null, so an event raised during construction is dropped. Dispose removes
    /// these same subscriptions.
    /// </summary>
    public PlayerStruct(IxdarelXAML ixdarel)
    {
      Ixdarel = ixdarel;
      Ixdarel.Ixdarel.DeviceTakenOver += Ixdarel_DeviceTakenOver;
      Ixdarel.Ixdarel.DeviceOpened += Ixdarel_DeviceOpened;
      Ixdarel.Ixdarel.DeviceClosed += Ixdarel_DeviceClosed;

      Ixdarel.Ixdarel.VideoLockChanged += Ixdarel_VideoLockChanged;
      ixdarel.Ixdarel.DeviceError += Ixdarel_DeviceError;


      // Created before InitViewportHost and before the player events are hooked. NativeCtrl_Paint
      // and every other handler read this property.
      Player = new SlingSDK.Core.Player();

      InitViewportHost();

      Player.Started += Player_Started;
      Player.Stopped += Player_Stopped;
      Player.PlaybackStateChanged += Player_PlaybackStateChanged;
    }

    /// <summary>
    /// While true, ShowViewportHost, SetViewportHost and ResetViewportHost return without doing
    /// anything. The caller sets and clears it around work that must not be disturbed by visibility
    /// or parent changes. Dispose clears it before detaching the control.
    /// </summary>
    public bool ViewportHostInProgress
    {
      get { return _vwhost_in_progress; }
      set { _vwhost_in_progress = value; }
    }

    public bool NoVideoSignalDetected
    {
      get { return _vwhost_no_videosignal; }
      // The flag is stored before ShowViewportHost runs. Setting false clears the block that
      // ShowViewportHost applies to showing, so the host can reappear. Setting true hides the
      // host, and it stays hidden until the flag is cleared.
      set { _vwhost_no_videosignal = value; ShowViewportHost(!value); }
    }

    /// <summary>
    /// Creates the native control once and hooks its Paint handler. Later calls return true without
    /// creating another control, so Paint is never subscribed twice. SetViewportHost calls this
    /// before attaching.
    /// </summary>
    public bool InitViewportHost()
    {
      if (_vwhostctrl != null)
        return true;

      _vwhostctrl = new NativeVideoCtrl();

      if (_vwhostctrl == null)
        return false;

      _vwhostctrl.Paint += NativeCtrl_Paint;

      return true;
    }

    /// <summary>
    /// Lets the player draw its own video into the native control. It asks Player.RedrawViewport to
    /// repaint, then removes the video rectangle from the clip region. Any painting done later for
    /// this Paint event then leaves the video area untouched.
    /// </summary>
    private void NativeCtrl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
    {
      if (Player == null)
        return;

      NativeVideoCtrl ctrl = (NativeVideoCtrl)sender;
      if (ctrl == null)
        return;

      System.Drawing.Rectangle videoRect = Player.GetVideoRect();
      // A rectangle with all four edges at -1 is taken to mean there is no video area. No redraw
      // is requested and the clip is left alone, so normal painting covers the whole control.
      if (videoRect.Left == -1 && videoRect.Right == -1 && videoRect.Top == -1 && videoRect.Bottom == -1)
        return;

      Player.RedrawViewport();

      e.Graphics.ExcludeClip(videoRect);
    }

    public WindowsFormsHost GetViewportHost
    {
      get { return _vwhost; }
    }

    public NativeVideoCtrl GetViewportHostControl
    {
      get { return _vwhostctrl; }
    }

    /// <summary>
    /// Reports the WPF IsVisible of the current host, and false when no host has been attached.
    /// </summary>
    public bool IsViewportHostVisible()
    {
      return _vwhost != null ? _vwhost.IsVisible : false;
    }

    /// <summary>
    /// Shows or hides the native control and its WPF host together. Collapsed also removes the host
    /// from layout. The no-signal flag blocks only showing, so hiding always goes through unless
    /// the in-progress flag is set. The in-progress flag blocks both directions.
    /// </summary>
    public void ShowViewportHost(bool bshow)
    {
      if (_vwhost_no_videosignal && bshow)
        return;

      if (_vwhost_in_progress)
        return;

      if (_vwhostctrl != null)
        _vwhostctrl.Visible = bshow;

      if (_vwhost != null)
        _vwhost.Visibility = bshow ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Moves the native control into the given host and shows it. It returns false without changes
    /// when the in-progress flag is set, when the host is null, or when the control cannot be
    /// created.
    /// </summary>
    public bool SetViewportHost(WindowsFormsHost vwhost)
    {
      if (_vwhost_in_progress)
        return false;

      if (vwhost == null)
        return false;

      if (!InitViewportHost())
        return false;

      // When the host changes, the control is first hidden and removed as Child of the old host,
      // so the old host no longer holds it. Calling again with the same host skips this and only
      // re-shows the control.
      if (_vwhost != vwhost)
      {
        ResetViewportHost();
        _vwhost = vwhost;
      }

      // The assignment is skipped when the control is already the child, so repeated calls leave
      // the host's child in place.
      if (_vwhost.Child != _vwhostctrl)
        _vwhost.Child = _vwhostctrl;

      ShowViewportHost(true);

      return true;

    }

    /// <summary>
    /// Hides the control and detaches it from its host, but keeps the _vwhost reference. A later
    /// SetViewportHost with the same host can then reattach it. Only Dispose clears _vwhost itself.
    /// </summary>
    public void ResetViewportHost()
    {
      if (_vwhost_in_progress)
        return;

      if (_vwhost == null || _vwhost.Child == null)
        return;

      ShowViewportHost(false);

      _vwhost.Child = null;
    }

    /// <summary>
    /// Re-binds the player output to the control after a size change. Nothing happens unless the
    /// control is currently the child of the current host. If Player.SetViewport returns false, the
    /// host is hidden instead of showing an unbound control.
    /// </summary>
    public void ResizeViewport()
    {
      if (_vwhostctrl == null || _vwhost == null || _vwhost.Child != _vwhostctrl)
        return;

      bool bres = Player.SetViewport(_vwhostctrl);

      ShowViewportHost(bres);
    }

    /// <summary>
    /// These wrappers go through SetValue, so the change callbacks that persist settings and update
    /// Player run only when a set changes the value.
    /// </summary>
    public bool Mute
    {
      get { return (bool)GetValue(MuteProperty); }
      set { SetValue(MuteProperty, value); }
    }

    public StreamAudioType AudioType
    {
      get { return (StreamAudioType)GetValue(AudioTypeProperty); }
      set { SetValue(AudioTypeProperty, value); }
    }

    public int SoundVolume
    {
      get { return (int)GetValue(SoundVolumeProperty); }
      set { SetValue(SoundVolumeProperty, value); }
    }

    /// <summary>
    /// Set in Player_Started when the stream request completes successfully.
    /// </summary>
    public DateTime TimeStart { get; private set; }
    public Player Player { get; private set; }
    public IxdarelXAML Ixdarel { get; private set; }

    /// <summary>
    /// Reads and writes a field of the _currentState struct in place. This works because
    /// _currentState is a field, not a property returning a copy.
    /// </summary>
    public SessionState SessionStatus
    {
      get { return _currentState.sessionState; }
      private set { _currentState.sessionState = value; }
    }

    public StreamState StreamStatus
    {
      get { return _currentState.streamState; }
      private set { _currentState.streamState = value; }
    }

    /// <summary>
    /// Builds the target state and hands it to the private overload. UpdateCurrentState runs first
    /// so the current credentials reflect the live session before they are compared. With no
    /// account given and the session closed or closing, the default credentials are used. Otherwise
    /// a null account or password means keep the current one.
    /// </summary>
    public void ChangePlayerState(bool force, UserAccountType? account, string password, bool sessionOpen, bool streamOpen, RequestCompletedHandler handler)
    {
      UpdateCurrentState(false);

      PreparePlayer();

      if (account == null && (SessionStatus == SessionState.Closed || SessionStatus == SessionState.Closing))
      {
        GetDefaultAccountParams(out account, out password);
      }

      SelleVanState targetState = new SelleVanState();

      targetState.force = force;
      targetState.account = account ?? _currentState.account;
      targetState.password = password ?? _currentState.password;
      targetState.sessionState = sessionOpen ? SessionState.Opened : SessionState.Closed;
      // The target counts as User1 when its credentials equal the current ones, and User2
      // otherwise. For example, OpenAndPlay with account A while the session holds account B gives
      // User2. The planned path then includes a credential switch, taken while the session is
      // closed.
      targetState.user = (targetState.account == _currentState.account && targetState.password == _currentState.password) ? User.User1 : User.User2;
      // Maps the two flags to a stream state. Stream and session open gives Opened. Stream open
      // with the session closed gives Idle. Stream closed gives Closed whatever the session flag
      // is.
      targetState.streamState = streamOpen ? (sessionOpen ? StreamState.Opened : StreamState.Idle) : StreamState.Closed;

      ChangePlayerState(targetState, handler);
    }

    /// <summary>
    /// Opens the session and the stream, keeping the current credentials, or using the defaults
    /// when the session is closed.
    /// </summary>
    public void OpenAndPlay(bool force, RequestCompletedHandler handler)
    {
      ChangePlayerState(force, null, null, true, true, handler);
    }

    public void OpenAndPlay(bool force, UserAccountType account, string password, RequestCompletedHandler handler)
    {
      ChangePlayerState(force, account, password, true, true, handler);
    }

    /// <summary>
    /// Targets a closed session and closed stream, without force and with the current credentials.
    /// </summary>
    public void StopAndClose(RequestCompletedHandler handler)
    {
      ChangePlayerState(false, null, null, false, false, handler);
    }

    /// <summary>
    /// Switches credentials while keeping the session and stream as open or closed as the live
    /// objects report. An Opening state counts as open. If the new credentials equal the current
    /// ones the target is User1, so no switch step is planned.
    /// </summary>
    public void SwitchUser(bool force, UserAccountType user, string password, RequestCompletedHandler handler)
    {
      IxdarelSessionStatus sessionStatus = Ixdarel.Ixdarel.Session.Status;
      PlayerState playerState = Player.State;

      bool sessionOpen = sessionStatus == IxdarelSessionStatus.Opened || sessionStatus == IxdarelSessionStatus.Opening;
      bool streamOpen = playerState == PlayerState.Opened || playerState == PlayerState.Opening;

      ChangePlayerState(force, user, password, sessionOpen, streamOpen, handler);
    }

    /// <summary>
    /// Applies the saved encode settings, but only while the player reports Opened. Any exception
    /// from reading or applying them is caught and discarded, so callers such as PreparePlayer and
    /// Player_Started continue either way.
    /// </summary>
    public void UpdateEncodeSettings()
    {
      try
      {
        bool bPlayerStarted = (Player.State == PlayerState.Opened);

        if (bPlayerStarted)
        {
          PlayerEncodeSettingsXAML actualSettings = GetActualEncodeSettings();

          ApplyEncodeSettings(actualSettings);
        }
      }
      catch { }
    }

    #endregion

    /// <summary>
    /// Tears down in a fixed order. Device events are detached first. A second call returns at the
    /// Player null check. The viewport is released next. Player is then nulled, so late events take
    /// their null branches, and the loop waits for any open or close step in flight.
    /// </summary>
    public void Dispose()
    {
      Ixdarel.Ixdarel.DeviceTakenOver -= Ixdarel_DeviceTakenOver;
      Ixdarel.Ixdarel.DeviceOpened -= Ixdarel_DeviceOpened;
      Ixdarel.Ixdarel.DeviceClosed -= Ixdarel_DeviceClosed;

      Ixdarel.Ixdarel.VideoLockChanged -= Ixdarel_VideoLockChanged;
      Ixdarel.Ixdarel.DeviceError -= Ixdarel_DeviceError;

      if (Player == null)
        return;

      // Cleared so ResetViewportHost is not skipped by a caller that left the in-progress flag
      // set.
      _vwhost_in_progress = false;

      ResetViewportHost();
      _vwhost = null;
      _vwhostctrl = null;

      Player.ResetViewport();

      // Only PlaybackStateChanged is removed here. Started and Stopped stay hooked through the
      // wait below, because their Player null branches set StreamStatus and end the loop.
      Player.PlaybackStateChanged -= Player_PlaybackStateChanged;

      Player player = Player;
      Player = null;
      Ixdarel = null;

      Utils.TraceInformation("Player request is running. Player state: " + StreamStatus);
      // Pumps messages with Utils.DoEvents until a pending Play or Stop completes. Player_Started
      // or Player_Stopped then sets StreamStatus to Opened or Closed.
      while (StreamStatus == StreamState.Opening || StreamStatus == StreamState.Closing)
      {
        Utils.DoEvents();
      }
      Utils.TraceInformation("Player request stopped. Player state: " + StreamStatus);

      // Uses the local copy because the Player property is already null.
      player.Started -= Player_Started;
      player.Stopped -= Player_Stopped;
      player.Dispose();
    }

    #region Player states

    /// <summary>
    /// User1 marks states that use the credentials current when the plan was made, and User2 those
    /// that use the requested ones. CalculateStates casts the value to an index into its
    /// two-element accounts and passwords arrays, so User1 must stay 0 and User2 must stay 1.
    /// </summary>
    private enum User
    {
      User1,
      User2
    }

    /// <summary>
    /// Opening and Closing are set only while a session request is outstanding. While either is
    /// set, UpdateCurrentState(false) leaves the state alone and ChangePlayerState only records the
    /// new target.
    /// </summary>
    public enum SessionState
    {
      Opened,
      Closed,
      Opening,
      Closing
    }

    /// <summary>
    /// Idle is what UpdateCurrentState reports when the player is Opened but its stream is not
    /// Connected. The paths in playerStatesMap reach it by opening the stream and then closing the
    /// session.
    /// </summary>
    public enum StreamState
    {
      Opened,
      Closed,
      Idle,
      Opening,
      Closing
    }

    /// <summary>
    /// One node of the state machine. Equality covers all six fields, so two states with the same
    /// session and stream but different force or credentials are different. The table entries leave
    /// force, account and password at their defaults, and CalculateStates fills them in.
    /// </summary>
    private struct SelleVanState
    {
      public bool force;
      public User? user;
      public UserAccountType? account;
      public string password;
      public SessionState sessionState;
      public StreamState streamState;

      /// <summary>
      /// Leaves force false and the credentials null. This is how both table entries and the lookup
      /// keys built in CalculateStates are created, so the keys match the table.
      /// </summary>
      public SelleVanState(User? user, SessionState sessionState, StreamState streamState)
      {
        this.force = false;
        this.user = user;
        this.sessionState = sessionState;
        this.streamState = streamState;

        account = null;
        password = null;
      }

      /// <summary>
      /// Field-by-field comparison. Nullable user and account are equal when both are null, and
      /// passwords compare by string value.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (!(obj is SelleVanState))
          return false;

        SelleVanState other = (SelleVanState)obj;

        return this.force == other.force && this.user == other.user && this.account == other.account &&
               this.password == other.password && this.sessionState == other.sessionState && this.streamState == other.streamState;
      }

      /// <summary>
      /// XOR of the field hashes, with null fields adding 0.
      /// </summary>
      public override int GetHashCode()
      {
        return force.GetHashCode() ^
               (user.HasValue ? user.GetHashCode() : 0) ^
               (account.HasValue ? user.GetHashCode() : 0) ^
               (password != null ? password.GetHashCode() : 0) ^
               sessionState.GetHashCode() ^
               streamState.GetHashCode();
      }
    }

    /// <summary>
    /// Dictionary key for playerStatesMap, made of a start state and a target state. Both are
    /// compared with SelleVanState.Equals.
    /// </summary>
    private struct PlayerStatePair
    {
      public SelleVanState startState;
      public SelleVanState targetState;

      public PlayerStatePair(SelleVanState startState, SelleVanState targetState)
      {
        this.startState = startState;
        this.targetState = targetState;
      }

      public override bool Equals(object obj)
      {
        if (!(obj is PlayerStatePair))
          return false;

        PlayerStatePair stateObj = (PlayerStatePair)obj;

        return this.startState.Equals(stateObj.startState) && this.targetState.Equals(stateObj.targetState);
      }

      public override int GetHashCode()
      {
        return startState.GetHashCode() ^ targetState.GetHashCode();
      }
    }

    /// <summary>
    /// The planned path. CalculateStates puts a copy of the current state at index 0, followed by
    /// the table entries with credentials filled in. GotoNextState removes the head once the
    /// current state matches it. It abandons the plan when, after a step completes, the current
    /// state no longer matches the head.
    /// </summary>
    private readonly List<SelleVanState> _playerStates = new List<SelleVanState>();
    /// <summary>
    /// Final state of the latest request. ChangePlayerState may replace it while a step is in
    /// flight; GotoNextState then sees it differs from the last plan entry and replans.
    /// </summary>
    private SelleVanState _targetState;
    /// <summary>
    /// Starts with no user and with session and stream closed. The handlers and GotoNextState
    /// maintain the session state; UpdateCurrentState refreshes the stream state and credentials
    /// from the live objects.
    /// </summary>
    private SelleVanState _currentState = new SelleVanState(null, SessionState.Closed, StreamState.Closed);

    /// <summary>
    /// Path table with 45 entries: each of the five User1 start states maps to its four other User1
    /// states and all five User2 states. Each value lists the states to pass through in order,
    /// ending at the target. For example, from Opened/Opened to User2 Opened/Opened the path closes
    /// the stream, closes the session, switches credentials, then reopens both. In every path the
    /// credential switch happens while the session is Closed. Equal start and target have no entry;
    /// CalculateStates handles them.
    /// </summary>
    private readonly Dictionary<PlayerStatePair, SelleVanState[]> playerStatesMap = new Dictionary<PlayerStatePair, SelleVanState[]>
        {
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Opened)),
                new []
                {
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Opened),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Opened)),
                new []
                {
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Opened),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Opened)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Opened),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Opened)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Opened),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle),
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Opened),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Closed)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Closed),
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Closed),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Closed),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Opened)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Opened),
                }
            },
            {
                new PlayerStatePair(
                    new SelleVanState(User.User1, SessionState.Opened, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Idle)),
                new []
                {
                    new SelleVanState(User.User1, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Closed, StreamState.Idle),
                    new SelleVanState(User.User2, SessionState.Opened, StreamState.Idle),
                }
            },
        };

    /// <summary>
    /// Starts or redirects a state request. If a session or stream step is in flight, only
    /// _targetState is replaced; the completion handler's GotoNextState notices the change and
    /// replans. Otherwise a plan is computed and the first step starts right away.
    /// </summary>
    private void ChangePlayerState(SelleVanState targetState, RequestCompletedHandler handler)
    {
      UpdateCurrentState(false);

      Utils.TraceInformation("ChangePlayerState: ({0}, {1}, {2}) -> ({3}, {4}, {5})",
          User.User1, _currentState.sessionState, _currentState.streamState,
          targetState.user, targetState.sessionState, targetState.streamState);

      // True when a plan exists and the new target differs from the recorded one. The earlier
      // caller's handlers are then told the request was cancelled.
      bool reset = _playerStates.Count > 0 && !_targetState.Equals(targetState);
      bool gotoNextState = false;

      if (_currentState.sessionState == SessionState.Opening || _currentState.sessionState == SessionState.Closing ||
          _currentState.streamState == StreamState.Opening || _currentState.streamState == StreamState.Closing)
      {
        _targetState = targetState;
      }
      else
      {
        CalculateStates(targetState);
        gotoNextState = true;
      }

      RequestCompletedHandler previousHandler = RequestCompleted;

      // RequestCompleted is replaced before the old handlers run, so a cancelled handler that adds
      // to RequestCompleted is kept with the new request. When the target is unchanged, the new
      // handler is added instead. Both callers then receive the one completion.
      if (reset && RequestCompleted != null)
      {
        RequestCompleted = handler;

        previousHandler(this, new PlayerRequestCompletedArgs(PlayerRequestStatus.Cancelled));
      }
      else
      {
        RequestCompleted += handler;
      }

      // If CalculateStates found no path, _targetState keeps its old value and no step starts
      // here. When start and target are equal, the plan holds only the current state, and
      // GotoNextState reports success at once.
      if (gotoNextState && _targetState.Equals(targetState))
        GotoNextState(null);
    }

    /// <summary>
    /// Builds _playerStates for a move from the current state to targetState. It returns false and
    /// changes nothing when the map has no path for the pair. The lookup key strips force and
    /// credentials and always uses User1 for the start, matching how the table was built.
    /// </summary>
    private bool CalculateStates(SelleVanState targetState)
    {
      SelleVanState[] states = null;
      PlayerStatePair pair = new PlayerStatePair(
          new SelleVanState(User.User1, _currentState.sessionState, _currentState.streamState),
          new SelleVanState(targetState.user, targetState.sessionState, targetState.streamState));

      if (!pair.startState.Equals(pair.targetState) && !playerStatesMap.TryGetValue(pair, out states))
        return false;

      // User and force are set on the current state before it is stored as the plan head. This
      // lets GotoNextState's Equals check between _currentState and _playerStates[0] succeed.
      _currentState.user = User.User1;
      _currentState.force = targetState.force;
      _targetState = targetState;
      _playerStates.Clear();
      _playerStates.Add(_currentState);

      // Index 0 holds the current credentials and index 1 the target's, matching the User1 and
      // User2 values. For example, a User2 entry gets the requested account and password, while a
      // User1 entry keeps the session's current ones.
      string[] passwords = { _currentState.password, targetState.password };
      UserAccountType?[] accounts = { _currentState.account, targetState.account };

      if (states != null)
        foreach (SelleVanState st in states)
        {
          SelleVanState state;
          // Every expanded entry takes the request's force flag. The last entry therefore equals
          // _targetState field by field. GotoNextState relies on this both to detect a changed
          // target and to end its loop.
          state.force = _targetState.force;
          state.user = st.user;
          state.account = accounts[(int)st.user];
          state.password = passwords[(int)st.user];
          state.sessionState = st.sessionState;
          state.streamState = st.streamState;

          _playerStates.Add(state);
        }

      return true;
    }

    /// <summary>
    /// Advances the plan as far as it can without waiting. It is called with null to start, and
    /// from the Started, Stopped, DeviceOpened and DeviceClosed handlers with the request's error,
    /// if any. UpdateCurrentState(true) refreshes the state even while a step is marked as in
    /// flight, since that step has just finished.
    /// </summary>
    private void GotoNextState(SBILRequestError error)
    {
      UpdateCurrentState(true);

      if (_playerStates.Count == 0)
        return;

      // After a step completes, UpdateCurrentState adopts the plan head only if the live state
      // matches it. A mismatch means the step did not land where planned, for example a failed
      // session open leaving the session Closed. The plan is dropped and the error goes to the
      // pending handlers.
      if (!_currentState.Equals(_playerStates[0]))
      {
        _playerStates.Clear();

        RaiseRequestCompleted(new PlayerRequestCompletedArgs(error));

        return;
      }

      // Replans from the current state when ChangePlayerState changed the target while a step was
      // running.
      if (!_targetState.Equals(_playerStates[_playerStates.Count - 1]))
        CalculateStates(_targetState);

      while (!_currentState.Equals(_targetState))
      {
        IxdarelSession session = Ixdarel.Ixdarel.Session;

        SelleVanState nextState = _playerStates[0];

        SessionState curSessionState = _currentState.sessionState;
        SessionState nextSessionState = nextState.sessionState;
        StreamState curStreamState = _currentState.streamState;
        StreamState nextStreamState = nextState.streamState;

        Utils.TraceInformation("({0}, {1}, {2}) -> ({3}, {4}, {5})",
            _currentState.user, curSessionState, curStreamState,
            nextState.user, nextSessionState, nextStreamState);

        // The head equals the current state, which happens for the copy stored by CalculateStates
        // and for a state just adopted after a step. It is consumed and the loop looks at the next
        // entry.
        if (_currentState.Equals(nextState))
        {
          _playerStates.RemoveAt(0);
        }
        else if (_currentState.user != nextState.user)
        {
          session.UserAccountType = nextState.account.Value;
          session.UserPassword = nextState.password;

          _currentState = nextState;

          _playerStates.RemoveAt(0);
        }
        else if (nextSessionState != curSessionState && nextSessionState == SessionState.Opened)
        {
          // If the session is already open, only the recorded state is corrected and the loop
          // continues. Otherwise Opening is recorded and the open request is sent. The method
          // returns, and Ixdarel_DeviceOpened calls it again.
          if (session.IsOpened)
          {
            Utils.TraceInformation("sessionState has invalid value: '{0}', set to '{1}'", _currentState.sessionState, SessionState.Opened);
            _currentState.sessionState = SessionState.Opened;
          }
          else
          {
            _currentState.sessionState = SessionState.Opening;
            Ixdarel.IxdarelSessionOpen();
            return;
          }
        }
        else if (nextSessionState != curSessionState && nextSessionState == SessionState.Closed)
        {
          // Mirror of the open branch. If the session is already closed, the record is corrected.
          // Otherwise Closing is recorded, and Ixdarel_DeviceClosed resumes the plan.
          if (!session.IsOpened)
          {
            Utils.TraceInformation("sessionState has invalid value: '{0}', set to '{1}'", _currentState.sessionState, SessionState.Closed);
            _currentState.sessionState = SessionState.Closed;
          }
          else
          {
            _currentState.sessionState = SessionState.Closing;
            Ixdarel.IxdarelSessionClose();
            return;
          }
        }
        else if (nextStreamState != curStreamState && nextStreamState == StreamState.Opened)
        {
          // Marking Opening first makes ChangePlayerState defer new targets until Player_Started
          // calls back. The force flag copied into the plan becomes the Force start flag.
          _currentState.streamState = StreamState.Opening;
          Player.Play(_currentState.force ? StreamStartFlags.Force : StreamStartFlags.None);
          return;
        }
        else if (nextStreamState != curStreamState && nextStreamState == StreamState.Closed)
        {
          // Player_Stopped resumes the plan after the stop completes.
          _currentState.streamState = StreamState.Closing;
          Player.Stop();
          return;
        }
        else
        {
          // Reached when the next entry differs in a way none of the branches drive, such as a
          // stream moving straight to Idle. The method returns and leaves the plan in place.
          return;
        }
      }

      // The loop exits only when the current state equals the target, so the plan is cleared and
      // success is reported once.
      _playerStates.Clear();

      RaiseRequestCompleted(new PlayerRequestCompletedArgs(PlayerRequestStatus.Succeeded));
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Takes credentials from the application resource "PrivoLor" when it holds an entry for this
    /// Ixdarel; the entry's user name is converted to an account type. Otherwise the Ixdarel's
    /// default account type and password are used.
    /// </summary>
    private void GetDefaultAccountParams(out UserAccountType? accountType, out string password)
    {
      PrivoLor account = (PrivoLor)System.Windows.Application.Current.Resources["PrivoLor"];
      IxdarelInfo info = account.GetIxdarelInfo(Ixdarel);

      IxdarelSession session = Ixdarel.Ixdarel.Session;

      if (info != null)
      {
        accountType = IxdarelSession.ConvertUserAccountNameToType(info.Username);
        password = info.Password;
      }
      else
      {
        accountType = Ixdarel.DefaultAccountType;
        password = Ixdarel.DefaultUserPassword;
      }
    }

    /// <summary>
    /// Runs once per instance, before the first state request. It binds the player to the device,
    /// sets Direct3D rendering and a playback buffer of 60 * 60 = 3600, and loads the saved audio
    /// values. A saved value equal to the property default, such as volume 0 or Mute false, raises
    /// no change callback, so the player is not updated for it here.
    /// </summary>
    private void PreparePlayer()
    {
      if (_isPlayerInitialized)
        return;

      Player.SetIxdarel(Ixdarel.Ixdarel);
      Player.RenderMethod = PlayerRenderMethod.Direct3D;
      Player.PlaybackBufferDuration = 60 * 60;

      SoundVolume = SelleVanSettings.Default.SoundVolume;
      AudioType = SelleVanSettings.Default.AudioType;
      Mute = SelleVanSettings.Default.Mute;

      // Has no effect unless the player is already Opened; Player_Started applies the settings
      // again once a stream starts.
      UpdateEncodeSettings();

      _isPlayerInitialized = true;
    }

    /// <summary>
    /// Always returns the encoding settings stored in SelleVanSettings.Default.
    /// </summary>
    private PlayerEncodeSettingsXAML GetActualEncodeSettings()
    {
      return SelleVanSettings.Default.EncodingSettings;
    }

    /// <summary>
    /// Copies one settings object into the player's stream encode settings and commits them with
    /// Apply. The encoding type is chosen in order. The manual flag wins. Otherwise, when both
    /// local and internet resolutions cast to 512, a third type is used; otherwise Adaptive. For
    /// example, a non-manual setting with local 512 and internet at another value gives Adaptive.
    /// LAN quality is always set to Highest.
    /// </summary>
    private void ApplyEncodeSettings(PlayerEncodeSettingsXAML newSettings)
    {
      StreamEncodeSettings settings = Player.Stream.EncodeSettings;

      if (newSettings.IsManual)
      {
        settings.EncodingType = StreamEncodingType.Manual;
      }
      else if ((int)newSettings.VideoResolutionLocal == 512 &&
               (int)newSettings.VideoResolutionInternet == 512)
      {
        settings.EncodingType = StreamEncodingType.NextGenSling;
      }
      else
      {
        settings.EncodingType = StreamEncodingType.Adaptive;
      }

      settings.HighQualityModeLAN = LanQuality.Highest;
      settings.Profile = newSettings.EncodeProfile;
      settings.FrameRate = newSettings.FrameRate;
      settings.VideoBitrate = newSettings.VideoBitrate;
      settings.IFrameInterval = newSettings.FrameInterval;
      settings.VideoSmoothness = newSettings.VideoSmoothness;
      settings.AudioBitrate = newSettings.AudioBitrate;
      settings.VideoResolutionManual = newSettings.VideoResolutionManual;
      settings.VideoResolution = newSettings.VideoResolutionLocal;
      settings.VideoResolutionWAN = newSettings.VideoResolutionInternet;

      settings.Apply();

      _currentEncodeSettings = newSettings;
    }

    /// <summary>
    /// Persists the new value before touching the player.
    /// </summary>
    private static void OnMuteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      SelleVanSettings.Default.Mute = (bool)e.NewValue;

      PlayerStruct player = (PlayerStruct)d;
      player.Player.Mute = (bool)e.NewValue;
    }

    /// <summary>
    /// Skips the stream when Player.Stream is null. Player_Started copies AudioType into the stream
    /// again, so a value set before a stream exists still reaches it.
    /// </summary>
    private static void OnAudioTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      SelleVanSettings.Default.AudioType = (StreamAudioType)e.NewValue;

      PlayerStruct player = (PlayerStruct)d;

      SlingStream stream = player.Player.Stream;
      if (stream != null)
        stream.EncodeSettings.AudioType = (StreamAudioType)e.NewValue;
    }

    private static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      SelleVanSettings.Default.SoundVolume = (int)e.NewValue;

      PlayerStruct player = (PlayerStruct)d;
      player.Player.Volume = (int)e.NewValue;
    }

    /// <summary>
    /// Dispatcher.Invoke takes a Delegate, to which a lambda cannot convert directly, so this
    /// parameterless delegate type gives it one.
    /// </summary>
    private delegate void VideoFrameDelegate();

    /// <summary>
    /// Formats completion args for trace messages, for example "{status: Complete; result:
    /// unknown}". The code and operation are shown only when the result is an SBILRequestError.
    /// </summary>
    private string ArgsToString(RequestCompletedEventArgs args)
    {
      SBILRequestError sessionError = args.Result as SBILRequestError;

      string errorMsg = sessionError == null ? "unknown" : string.Concat("{code: ", sessionError.ErrorCode, "; operation: ", sessionError.OperationCode, "}");

      return string.Concat("{status: ", args.Status, "; result: ", errorMsg, "}");
    }

    /// <summary>
    /// Refreshes credentials and stream state from the live session and player. Unless forced, it
    /// does nothing while any step is marked Opening or Closing, so those markers survive until the
    /// completion handler runs. It never reads the session's open state; that comes from the device
    /// handlers.
    /// </summary>
    private void UpdateCurrentState(bool force)
    {
      if (!force &&
          (_currentState.sessionState == SessionState.Opening || _currentState.sessionState == SessionState.Closing ||
           _currentState.streamState == StreamState.Opening || _currentState.streamState == StreamState.Closing))
        return;

      IxdarelSession session = Ixdarel.Ixdarel.Session;

      _currentState.account = session.UserAccountType;
      _currentState.password = session.UserPassword;

      // Player states outside the four listed leave the recorded stream state unchanged.
      switch (Player.State)
      {
        case PlayerState.Closed:
          _currentState.streamState = StreamState.Closed;
          break;

        case PlayerState.Opened:
          _currentState.streamState = StreamState.Opened;
          break;

        case PlayerState.Opening:
          _currentState.streamState = StreamState.Opening;
          break;

        case PlayerState.Closing:
          _currentState.streamState = StreamState.Closing;
          break;
      }

      // An opened player whose stream is not Connected is recorded as Idle, which is how a session
      // close with the stream still running appears.
      if (Player.State == PlayerState.Opened && Player.Stream.State != SlingSDK.Core.StreamState.Connected)
      {
        _currentState.streamState = StreamState.Idle;
      }

      // User and force cannot be read from the live objects. When session, stream and credentials
      // all match the plan head, the head is adopted whole, so GotoNextState's Equals check
      // against it succeeds.
      if (_playerStates.Count > 0)
      {
        SelleVanState state = _playerStates[0];

        if (_currentState.sessionState == state.sessionState && _currentState.streamState == state.streamState &&
            _currentState.account == state.account && _currentState.password == state.password)
        {
          _currentState = state;
        }
      }
    }

    #endregion


    #region Player events handlers
    /// <summary>
    /// Converts one decoded frame into a frozen 32-bit BGR bitmap at 96 dpi. The stride is width ×
    /// 4 bytes; for example, a 640-pixel row uses 2560 bytes. Freezing lets the bitmap be read on
    /// the dispatcher thread whatever thread built it.
    /// </summary>
    private void Player_VideoFrame(object sender, VideoFrameEventArgs eventArgs)
    {
      VideoFrameData frameData = eventArgs.VideoFrameData;

      int stride = frameData.Width * 4;
      BitmapSource src = BitmapSource.Create(frameData.Width, frameData.Height, 96, 96,
          System.Windows.Media.PixelFormats.Bgr32, null,
          frameData.PixelData, frameData.PixelDataSize, stride);

      src.Freeze();

      // Synchronous Invoke at Send priority. The Player null check inside drops frames that arrive
      // after Dispose.
      this.Dispatcher.Invoke(DispatcherPriority.Send, new VideoFrameDelegate(() =>
      {
        if (Player == null)
          return;

        RaiseVideoFrame(src);
      }));
    }

    private delegate void PlayerStateChangedDelegate();
    private void Player_PlaybackStateChanged(Player sender, PlaybackStateChangeFlags flag)
    {
      // Bit test on the flags; other playback changes are ignored.
      if ((flag & SlingSDK.Core.PlaybackStateChangeFlags.AspectRatioChanged) != 0)
      {
        this.Dispatcher.Invoke(DispatcherPriority.Send, new PlayerStateChangedDelegate(() =>
        {
          if (Player == null)
            return;

          RaisePlayerStateChanged(null);
        }));
      }
    }

    /// <summary>
    /// With Player null, Dispose is waiting: recording Closed ends its loop. Otherwise the host is
    /// detached and the plan advanced before PlayerStopped is raised. A completed request's
    /// handlers therefore run before PlayerStopped subscribers.
    /// </summary>
    private void Player_Stopped(object sender, BaseEventArgs eventArgs)
    {
      if (Player == null)
      {
        StreamStatus = StreamState.Closed;
        return;
      }

      Ixdarel.IsStreaming = false;

      Utils.TraceInformation("Player Stopped [{0}, {1}]", Ixdarel.Ixdarel.Session.Status, Player.State);

      ResetViewportHost();

      GotoNextState(null);

      RaisePlayerStopped(eventArgs);
    }

    /// <summary>
    /// With Player null, it records the sender's resulting state so Dispose's wait loop can end.
    /// Otherwise it reapplies audio type and encoding to the new stream, records streaming and
    /// error flags, then advances the plan before raising PlayerStarted.
    /// </summary>
    private void Player_Started(object sender, RequestCompletedEventArgs eventArgs)
    {
      if (Player == null)
      {
        StreamStatus = ((Player)sender).State == PlayerState.Opened ? StreamState.Opened : StreamState.Closed;
        return;
      }

      Utils.TraceInformation("Player Started {0} [{1}, {2}]", ArgsToString(eventArgs), Ixdarel.Ixdarel.Session.Status, Player.State);

      Player.Stream.EncodeSettings.AudioType = AudioType;

      UpdateEncodeSettings();

      Ixdarel.IsStreaming = eventArgs.Status == RequestCompletionStatus.Complete;

      SBILRequestError sessionError = eventArgs.Result as SBILRequestError;
      // Flags one specific error code from the start request as an unsupported video resolution.
      // Any other result clears the flag.
      Ixdarel.VideoResolutionIsNotSupported = sessionError != null && sessionError.ErrorCode == -1842020351;

      // On failure with the device session closed, the session is recorded as Closed.
      // GotoNextState then sees the mismatch with the plan head and reports the error.
      if (eventArgs.Status == RequestCompletionStatus.Complete)
        TimeStart = DateTime.Now;
      else if (Ixdarel.Ixdarel.Session.Status == IxdarelSessionStatus.Closed)
        SessionStatus = SessionState.Closed;

      GotoNextState(eventArgs.Result as SBILRequestError);

      RaisePlayerStarted(eventArgs);
    }

    /// <summary>
    /// The session is recorded as Closed whatever the completion status, then the plan advances and
    /// the player's viewport is released.
    /// </summary>
    private void Ixdarel_DeviceClosed(object sender, RequestCompletedEventArgs eventArgs)
    {
      if (Player == null)
        return;

      Utils.TraceInformation("Device Closed {0} [{1}, {2}]", ArgsToString(eventArgs), Ixdarel.Ixdarel.Session.Status, Player.State);

      _currentState.sessionState = SessionState.Closed;

      GotoNextState(eventArgs.Result as SBILRequestError);

      Player.ResetViewport();

      RaiseDeviceClosed(eventArgs);
    }

    /// <summary>
    /// The session counts as Opened only when the request completed. A failure leaves it Closed, so
    /// GotoNextState drops the plan with the error. The viewport is re-bound after subscribers have
    /// been notified.
    /// </summary>
    private void Ixdarel_DeviceOpened(object sender, RequestCompletedEventArgs eventArgs)
    {
      if (Player == null)
        return;

      Utils.TraceInformation("Device Opened {0} [{1}, {2}]", ArgsToString(eventArgs), Ixdarel.Ixdarel.Session.Status, Player.State);

      _currentState.sessionState = eventArgs.Status == RequestCompletionStatus.Complete ? SessionState.Opened : SessionState.Closed;

      GotoNextState(eventArgs.Result as SBILRequestError);

      RaiseDeviceOpened(eventArgs);

      if (_vwhostctrl != null)
        Player.SetViewport(_vwhostctrl);
    }

    /// <summary>
    /// Records the session as Closed but does not advance the plan. The next call to GotoNextState
    /// finds the state no longer matches the plan head.
    /// </summary>
    private void Ixdarel_DeviceTakenOver(object sender, DeviceTakenoverEventArgs eventArgs)
    {
      if (Player == null)
        return;

      Utils.TraceInformation("Device TakenOver [{0}, {1}]", Ixdarel.Ixdarel.Session.Status, Player.State);

      _currentState.sessionState = SessionState.Closed;

      RaiseDeviceTakenOver(eventArgs);
    }

    /// <summary>
    /// Only forwards the error to subscribers; no state is changed.
    /// </summary>
    private void Ixdarel_DeviceError(object sender, DeviceErrorEventArgs eventArgs)
    {
      if (Player == null)
        return;

      RaiseDeviceError(eventArgs);
    }

    /// <summary>
    /// Traces the new lock state and forwards the event unchanged.
    /// </summary>
    private void Ixdarel_VideoLockChanged(object sender, SlingSDK.Core.VideoLockChangeEventArgs eventArgs)
    {
      if (Player == null)
        return;

      Utils.TraceInformation("Ixdarel_VideoLockChanged [{0}]", eventArgs.VideoLockState);

      RaiseVideoLockChanged(eventArgs);
    }
    #endregion

    #region Raise event methods
    /// <summary>
    /// Each Raise method checks for null first, so raising with no subscribers does nothing.
    /// </summary>
    private void RaiseVideoLockChanged(SlingSDK.Core.VideoLockChangeEventArgs eventArgs)
    {
      if (VideoLockChanged != null)
        VideoLockChanged(this, eventArgs);
    }

    private void RaiseDeviceTakenOver(DeviceTakenoverEventArgs eventArgs)
    {
      if (DeviceTakenOver != null)
        DeviceTakenOver(this, eventArgs);
    }

    private void RaiseDeviceError(DeviceErrorEventArgs eventArgs)
    {
      if (DeviceError != null)
        DeviceError(this, eventArgs);
    }

    private void RaiseDeviceOpened(RequestCompletedEventArgs eventArgs)
    {
      if (DeviceOpened != null)
        DeviceOpened(this, eventArgs);
    }

    private void RaiseDeviceClosed(RequestCompletedEventArgs eventArgs)
    {
      if (DeviceClosed != null)
        DeviceClosed(this, eventArgs);
    }

    private void RaisePlayerStarted(RequestCompletedEventArgs eventArgs)
    {
      if (PlayerStarted != null)
        PlayerStarted(this, eventArgs);
    }

    private void RaisePlayerStopped(BaseEventArgs eventArgs)
    {
      if (PlayerStopped != null)
        PlayerStopped(this, eventArgs);
    }

    private void RaisePlayerStateChanged(BaseEventArgs eventArgs)
    {
      if (PlayerAspectRatioChanged != null)
        PlayerAspectRatioChanged(this, eventArgs);
    }

    private void RaiseVideoFrame(BitmapSource imgSource)
    {
      if (VideoFrame != null)
        VideoFrame(this, imgSource);
    }

    /// <summary>
    /// The field is cleared before the handlers run, so each handler is called once. A handler that
    /// starts a new request registers into an empty list rather than being called again for this
    /// completion.
    /// </summary>
    private void RaiseRequestCompleted(PlayerRequestCompletedArgs args)
    {
      if (RequestCompleted != null)
      {
        RequestCompletedHandler handler = RequestCompleted;

        RequestCompleted = null;

        handler(this, args);
      }
    }

    #endregion

  

    #region Private fields
    /// <summary>
    /// The WPF host that currently holds, or last held, the native control.
    /// </summary>
    private WindowsFormsHost _vwhost;
    /// <summary>
    /// Created once by InitViewportHost and reused across hosts until Dispose clears it.
    /// </summary>
    private NativeVideoCtrl _vwhostctrl;
    private bool _vwhost_in_progress;
    private bool _vwhost_no_videosignal;
    /// <summary>
    /// Set at the end of PreparePlayer, so the player is configured only on the first state
    /// request.
    /// </summary>
    private bool _isPlayerInitialized = false;
    #endregion
  }


}
