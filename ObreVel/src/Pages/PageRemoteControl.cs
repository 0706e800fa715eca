/*
 * Shows an on-screen remote for the current streaming box's input and turns remote-button presses
 * and keyboard shortcuts into channel changes or infrared key sends. Key presses on the main
 * window are turned into shortcut strings and looked up on the remote. Those lookups and the
 * remote's own button events both end in OnRemoteCommand. For tuner inputs, typed digits build a
 * channel number until it is full or a 2-second pause ends it, and then SetChannel switches to it.
 * The remote is rebuilt only when the input's device id changes, and the view swaps between a flat
 * sprite and a textured 3D plane around the show and hide animations.
 */
#region Using Directives
using System.Runtime;
using System;
using System.Windows;
using System.Windows.Controls;

using SlingSDK.Core;
using SlingSDK.Requests;
using ObreVel.Controls;
using ObreVel.Core;
using ObreVel.Navigation;
using ObreVel.Utilities;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;
#endregion

namespace ObreVel.Pages
{
    /// <summary>
    /// Page control whose template supplies the remote, the 3D plane, both viewboxes and the show
    /// checkbox as PART_ elements; most members assume OnApplyTemplate has found them.
    /// </summary>
    public class PageRemoteControl : UserControl
    {
        /// <summary>
        /// Registered in the static constructor with a change callback, so that setting Ixdarel
        /// moves the input event handlers from the old box to the new one.
        /// </summary>
        public static DependencyProperty IxdarelProperty;

        /// <summary>
        /// The streaming box whose current input receives channel changes and IR keys; most channel
        /// code reads Ixdarel.Ixdarel.Inputs.CurrentInput through it.
        /// </summary>
        public IxdarelXAML Ixdarel
        {
            get { return (IxdarelXAML)GetValue(IxdarelProperty); }
            set { SetValue(IxdarelProperty, value); }
        }

        private const string REMOTES_FOLDER = "Remotes\\";
        private const string SKIN_FILE = "Skin.xaml";

        /// <summary>
        /// Digit limits for typed channel input: when the entry reaches this length it is sent at
        /// once without waiting for the timer.
        /// </summary>
        private const int CHANNEL_INPUT_NUM_DIGITS = 3; // Max 3 digits in channel list.
        private const int DIGITAL_CHANNEL_INPUT_NUM_DIGITS = 7; // Max 7 digits in digital channel list.
        private const string ID_KEYPAD_0 = "id.remote.pad.0";
        private const string ID_KEYPAD_1 = "id.remote.pad.1";
        private const string ID_KEYPAD_2 = "id.remote.pad.2";
        private const string ID_KEYPAD_3 = "id.remote.pad.3";
        private const string ID_KEYPAD_4 = "id.remote.pad.4";
        private const string ID_KEYPAD_5 = "id.remote.pad.5";
        private const string ID_KEYPAD_6 = "id.remote.pad.6";
        private const string ID_KEYPAD_7 = "id.remote.pad.7";
        private const string ID_KEYPAD_8 = "id.remote.pad.8";
        private const string ID_KEYPAD_9 = "id.remote.pad.9";
        private const string ID_KEYPAD_DOT = "id.remote.pad.dot";
        private const string ID_KEYPAD_CLEAR = "id.remote.clear";
        private const string ID_KEYPAD_EXIT = "id.remote.exit";
        private const string ID_KEYPAD_ENTER = "id.remote.pad.enter";
        private const string ID_CTRL_CHANNEL_LAST = "id.remote.channel.last";
        private const string ID_CTRL_CHANNEL_NUMBER = "id.remote.channel.number";
        private const string ID_CTRL_CHANNEL_UP = "id.remote.channel.up";
        private const string ID_CTRL_CHANNEL_DOWN = "id.remote.channel.down";
        private const string ID_KEYPAD_SELECT = "id.remote.select";

        /// <summary>
        /// Used to tell when to generate a new remote control.
        /// </summary>
        private string _currentDeviceId = "...";

        /// <summary>
        /// The show-remote checkbox from the template; keyboard shortcuts work only while it is
        /// checked, and unchecking it starts the 3D hiding view.
        /// </summary>
        public CheckBox _checkBoxShowRemote;

        /// <summary>
        /// Holds the channel that was current just before an explicit switch to a channel found in
        /// the list.
        /// </summary>
        TVChannel _lastChannel = null;
        /// <summary>
        /// Typed channel entry state: _bChannelInput is true while an entry is open, and
        /// _iChannelDigits always equals the length of _szChannelDigits (dots count as characters).
        /// </summary>
        private bool _bChannelInput = false;
        private int _iChannelDigits = 0;
        private string _szChannelDigits = "";

        /// <summary>
        /// Closes an open channel entry 2000 ms after the last keypad press.
        /// </summary>
        private System.Timers.Timer _finishInputTimer = null;
        delegate void FinishInputTimerDelegate();

        /// <summary>
        /// Refreshes the displayed channel number 3000 ms after an up, down or last command, once
        /// the box has reported the new channel.
        /// </summary>
        private System.Timers.Timer _channelNumberTimer = null;

        /// <summary>
        /// Builds both timers and hooks keyboard handling on the application's main window, so a
        /// main window must exist before this page is created.
        /// </summary>
        public PageRemoteControl()
        {
            _finishInputTimer = new System.Timers.Timer(2000);
            _finishInputTimer.Elapsed += new System.Timers.ElapsedEventHandler(finishInputTimer_Tick);

            // For keyboard remote control.
            Window wnd = Application.Current.MainWindow;
            // Keys are caught on the whole main window and not on this control, so shortcuts work
            // without the remote having focus; OnKeyDown filters out the cases where they should
            // not apply.
            wnd.KeyDown += new System.Windows.Input.KeyEventHandler(OnKeyDown);

            _channelNumberTimer = new System.Timers.Timer(3000); // 3000 ms.
            _channelNumberTimer.Elapsed += new System.Timers.ElapsedEventHandler(_channelNumberTimer_Elapsed);
        }

        /// <summary>
        /// Runs once, 3 s after a relative channel change, and shows the channel string that the
        /// current input then reports.
        /// </summary>
        void _channelNumberTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the work is
            // marshalled onto the UI thread before it touches the remote control.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (SimpleDelegate)delegate()
            {
                // The timer repeats by default, so it is stopped on the first tick so that it
                // fires once per channel command.
                _channelNumberTimer.Stop();

                TVChannelCollection channels = Ixdarel.Ixdarel.Inputs.CurrentInput.Channels;
                Remote.SetChannelNumber(channels.ChannelNumberAsString);
            });
        }

        /// <summary>
        /// Registers the Ixdarel dependency property and points the default style key at this
        /// type, so the theme style with the PART_ template is applied.
        /// </summary>
        static PageRemoteControl()
        {
            IxdarelProperty =
                DependencyProperty.Register("Ixdarel", typeof(IxdarelXAML), typeof(PageRemoteControl),
                    new FrameworkPropertyMetadata(new PropertyChangedCallback(IxdarelPropertyChangedCallback)));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(PageRemoteControl), new FrameworkPropertyMetadata(typeof(PageRemoteControl)));
        }

        /// <summary>
        /// Root folder for remote data, the SDK path plus a trailing backslash; OnApplyTemplate
        /// appends "Remotes" to it to get RemoteDBPath.
        /// </summary>
        private string _remotePath = Utils.Instance.SDKPath + "\\";

        public string RemotePath
        {
            get { return _remotePath; }
            set { _remotePath = value; }
        }

        /// <summary>
        /// The remote control taken from the template; it stays null until OnApplyTemplate runs and
        /// whenever the template lacks PART_RemoteControl.
        /// </summary>
        private RemoteControl _remote = null;
        public RemoteControl Remote
        {
            get { return _remote; }
        }

        /// <summary>
        /// Template parts for the two views: the flat sprite is shown at rest, and the 3D viewbox
        /// with a textured plane is used while the remote animates.
        /// </summary>
        private System.Windows.Media.Media3D.GeometryModel3D _plane;
        private System.Windows.Controls.Viewbox _remoteSprite;
        private System.Windows.Controls.Viewbox _remote3D;

        // The path to remotes DB (The file itself hold the device id).
        private string _remoteDBPath;

        private double _remoteWidthMin;
        private double _remoteWidthMax;
        private double _remoteHeightMin;
        private double _remoteHeightMax;

        public string RemoteDBPath
        {
            get { return _remoteDBPath; }
            set { _remoteDBPath = value; }
        }

        public double RemoteWidthMin
        {
            get { return _remoteWidthMin; }
            set { _remoteWidthMin = value; }
        }
        public double RemoteWidthMax
        {
            get { return _remoteWidthMax; }
            set { _remoteWidthMax = value; }
        }
        public double RemoteHeightMin
        {
            get { return _remoteHeightMin; }
            set { _remoteHeightMin = value; }
        }
        public double RemoteHeightMax
        {
            get { return _remoteHeightMax; }
            set { _remoteHeightMax = value; }
        }

        private const double viewportZoom = 1;

        private ObreVel.Navigation.NavigatorManager _navigatorManager = null;

        /// <summary>
        /// Picks up the template parts and wires the checkbox, storyboard and program guide events,
        /// then rebuilds the remote for the device id already in use. Every part is fetched with
        /// "as", so a missing part leaves its field null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Used by OnKeyDown to check that the player screen is the current page.
            _navigatorManager = Application.Current.TryFindResource("Navigator") as NavigatorManager;

            // If PART_RemoteControl is missing, _remote is null and InitRemote's body throws; that
            // error is caught there.
            _remote = GetTemplateChild("PART_RemoteControl") as RemoteControl;
            _plane = GetTemplateChild("PART_GeometryModel3DPlane") as System.Windows.Media.Media3D.GeometryModel3D;
            _remoteSprite = GetTemplateChild("PART_ViewboxRemoteSprite") as System.Windows.Controls.Viewbox;
            _remote3D = GetTemplateChild("PART_ViewboxRemote3D") as System.Windows.Controls.Viewbox;
            _checkBoxShowRemote = GetTemplateChild("PART_CheckBoxShowRemote") as CheckBox;

            if (_checkBoxShowRemote != null)
            {
                _checkBoxShowRemote.Unchecked += new RoutedEventHandler(RemoteHidingStarted);
            }

            Storyboard remoteShowing = GetTemplateChild("PART_RemoteShowing") as Storyboard;
            if (remoteShowing != null)
            {
                remoteShowing.Completed += new EventHandler(RemoteShowingCompleted);
            }

            // The remote database folder is set before GenerateRemoteControl, because InitRemote
            // passes it to the remote as its RemotesFolder.
            RemoteDBPath = _remotePath + "Remotes";

            // GenerateRemoteControl does nothing while the id equals _currentDeviceId, so the
            // field is reset to the "..." marker to force a rebuild for the saved id with the new
            // template parts. If no device was set yet, the saved id is "..." itself, it matches
            // the reset value, and nothing is rebuilt.
            string savedDeviceId = _currentDeviceId;

            // Init the current device id.
            _currentDeviceId = "...";

            GenerateRemoteControl(savedDeviceId);

            // The handler is added every time the template is applied, and OnRemotesAvailable
            // applies it again on a reload.
            EPGDirectory epgDirectory = Application.Current.Resources["EPGDirectory"] as EPGDirectory;
            if (epgDirectory != null)
            {
                epgDirectory.SelectedChannelChanged += new EPGDirectory.SelectedChannelChangedDelegate(ePGDirectory_SelectedChannelChanged);
            } 

            // The installed remotes to choose from; the choice goes to the remote through
            // RcDownloaderHelper.
            System.Windows.Controls.Primitives.Selector remotesList = GetTemplateChild(XamlPartNames.PART_ListRemoteControls) as System.Windows.Controls.Primitives.Selector;
            if (remotesList != null && _remote != null)
            {
                remotesList.ItemsSource = _remote.Remotes;
                remotesList.SelectionChanged -= new SelectionChangedEventHandler(ListRemoteControls_SelectionChanged);
                remotesList.SelectionChanged += new SelectionChangedEventHandler(ListRemoteControls_SelectionChanged);
            }
        }

        private void ListRemoteControls_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RemoteDownloadHelpers.RcDownloaderHelper.RemoteDownloader.OnRemoteSelectionChanged(this, new PageRemoteArgs(((System.Windows.Controls.Primitives.Selector)sender).SelectedItem as string));

            // The chosen layout is sized as InitRemote sizes a generated remote, and the Remote
            // check box follows it.
            SizeViewsToRemote();
            if (_remoteControlGenerated != null)
                _remoteControlGenerated();
        }

        /// <summary>
        /// Turns a key press into a remote shortcut string and runs the matching button. It acts
        /// only while the remote checkbox is checked, the player screen is current and the current
        /// box is streaming.
        /// </summary>
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
        // These parts come from OnApplyTemplate, and keys pressed before it has run are ignored.
        if (_checkBoxShowRemote == null || _navigatorManager == null)
            return;

        if (_checkBoxShowRemote.IsChecked == false)
            return;

        // Shortcuts act only on the player screen, so typing on other pages does not reach the
        // remote.
        if (_navigatorManager.CurrentPage != "PART_ScreenPlayer")
            return;

            string orgShortcutString = null;
            string buttonId = null;
            // When there is no directory or no current box, the streaming check is skipped and the
            // key is still handled.
            SlingDirectoryXAML directory = (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];
            if (directory != null && directory.CurrentIxdarel != null)
            {
                // Don't handle these shortcuts if we are not streaming
                if (!directory.CurrentIxdarel.IsStreaming)
                {
                    return;
                }
            }

            // Keys that need special handling regarding shortcuts
            bool digitKey = (e.Key >= Key.D0 && e.Key <= Key.D9);  // Digit keys
            // Top-row and numeric keypad digits both give the bare digit, so either one presses
            // the same remote button.
            bool numPadKey = (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);  // Num pad keys
            if (digitKey)
            {
                // Key enum values for D0 to D9 are consecutive, so the difference is the digit;
                // for example Key.D5 minus Key.D0 gives 5, which becomes "5".
                orgShortcutString = (e.Key - Key.D0).ToString();
            }
            else if (numPadKey)
            {
                orgShortcutString = (e.Key - Key.NumPad0).ToString();
            }
            else
            {
                // Modifier state is read from the keyboard device at the time of the event.
                bool altPressed = (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt));
                bool ctrlPressed = (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                bool shiftPressed = (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));

                // Build shortcut key string
                bool letterKey = (e.Key >= Key.A && e.Key <= Key.Z);     // A-Z
                // With Alt held, WPF reports the key as Key.System and puts the real key in
                // SystemKey, so Alt combinations are recognised through SystemKey.
                bool systemLetterKey = (e.SystemKey >= Key.A && e.SystemKey <= Key.Z);     // A-Z

                // The order of tests matters: Ctrl+Shift is checked before plain Ctrl, otherwise a
                // Ctrl+Shift+letter press would match the Ctrl-only shortcut.
                if (ctrlPressed && shiftPressed && letterKey)
                {
                    orgShortcutString = "Ctrl+Shift+" + e.Key.ToString();
                }
                else if (ctrlPressed && letterKey)
                {
                    orgShortcutString = "Ctrl+" + e.Key.ToString();
                }
                else if (systemLetterKey && altPressed)
                {
                    // This branch handles Alt with a letter.
                    orgShortcutString = "Alt+" + e.SystemKey.ToString();
                }
                else if (letterKey)
                {
                    orgShortcutString = e.Key.ToString();
                }
            }


            // Some keys need to be translated into strings
            if (orgShortcutString == null)
            {
                // Keys that are not letters or digits, such as arrows, Enter or Esc, fall back to
                // the fixed name table in GetShortcutString.
                orgShortcutString = GetShortcutString(e.Key);
            }

            // Found a shortcut?
            if (orgShortcutString != null)
            {
                if (Remote != null)
                {
                    // The remote's shortcut table returns the button id. Its IR code is then sent
                    // through OnRemoteCommand, the same path a mouse click on the remote takes, so
                    // the channel-entry logic applies to both.
                    if (Remote.LookForShortCut(orgShortcutString, ref buttonId))
                    {
                        if (buttonId != null)
                        {
                            int irKey = Remote.GetIRCodeForButtonId(buttonId);
                            OnRemoteCommand(irKey, buttonId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the shortcut name for a non-letter key, or null when the key has no shortcut
        /// name, in which case OnKeyDown does nothing.
        /// </summary>
        private string GetShortcutString(Key key)
        {
            string keyString = null;

            switch (key)
            {
                case Key.Home: keyString = "Home"; break;
                case Key.Return: keyString = "Enter"; break;
                case Key.Prior: keyString = "PageUp"; break;
                case Key.Next: keyString = "PageDown"; break;
                // The numeric keypad decimal key and the main period key both map to ".", the
                // separator for digital minor channel numbers.
                case Key.Decimal:
                case Key.OemPeriod: keyString = "."; break;
                case Key.Left: keyString = "Left"; break;
                case Key.Right: keyString = "Right"; break;
                case Key.Up: keyString = "Up"; break;
                case Key.End: keyString = "End"; break;
                case Key.Clear: keyString = "Clear"; break;
                case Key.Back: keyString = "Backspace"; break;
                case Key.Delete: keyString = "Del"; break;
                case Key.Tab: keyString = "Tab"; break;
                case Key.Pause: keyString = "Pause"; break;
                case Key.Escape: keyString = "Esc"; break;
                case Key.OemPlus: keyString = "="; break;
                case Key.OemMinus: keyString = "-"; break;         
            }
            return keyString;
        }



        /// <summary>
        /// Points the remote at the database folder and device id, sizes both views to the remote's
        /// native size, picks the view that matches the checkbox and refreshes the 3D texture. Any
        /// failure, such as a missing template part, is swallowed and leaves the remote as it was.
        /// </summary>
        public void InitRemote(string remoteConfigString)
        {
            try
            {
                _remote.RemotesFolder = _remoteDBPath;
                _remote.DecryptionPassword = "<decryption-password>";
                _remote.DeviceId = remoteConfigString;
                // The download handler is only registered while InitiateDownloadRequest is true;
                // OnRemotesAvailable turns it off while it reloads so the reload does not
                // register again.
                if (_remote.InitiateDownloadRequest == true)
                {
                    _remote.RegisterForDownloadEvent(new RemoteDownloadHelpers.OnNewRemotesAvailable(OnRemotesAvailable));
                    DownloadRemote(remoteConfigString);
                }
                SizeViewsToRemote();
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Sizes both views to the remote's native size, picks the view that matches the checkbox
        /// and refreshes the 3D texture.
        /// </summary>
        private void SizeViewsToRemote()
        {
            // Both viewboxes share the remote's native size so the flat and 3D views line up
            // during the swap.
            _remote3D.Width = _remoteSprite.Width = _remote.NativeWidth;
            _remote3D.Height = _remoteSprite.Height = _remote.NativeHeight;

            // When the remote is shown, the flat sprite is the visible view. When it is
            // hidden, the 3D view is kept visible at zero size, ready for the showing
            // animation to grow it.
            if (_checkBoxShowRemote.IsChecked.Value)
            {
                _remoteSprite.Visibility = Visibility.Visible;
                _remote3D.Visibility = Visibility.Hidden;
            }
            else
            {
                _remoteSprite.Visibility = Visibility.Hidden;
                _remote3D.Visibility = Visibility.Visible;
                _remote3D.Width = 0;
                _remote3D.Height = 0;
            }
            // Update 3D Texture
            Update3DTexture();
        }

        /// <summary>
        /// Asks the remote-control service for the remote of the current input's IR setup (its
        /// device type, brand and device id as the IR code, which names the package), telling it
        /// the installed remotes; OnRemotesAvailable shows what arrives.
        /// </summary>
        private void DownloadRemote(string irCode)
        {
            try
            {
                if (irCode.Length > 0)
                {
                    Input input = Ixdarel.Ixdarel.Inputs.CurrentInput;
                    RemoteDownloadHelpers.RcDownloaderHelper.RemoteDownloader.InitiateRemotesDownload(irCode, input.DeviceCategoryString, input.DeviceBrand, irCode, new System.Collections.Generic.List<string>(_remote.Remotes));
                }
            }
            catch (Exception e)
            {
                Utils.TraceException(e);
            }
        }

        /// <summary>
        /// When new remote data has been downloaded, clears the device id, reapplies the template
        /// to rebuild the remote, then moves the download registration off and turns download
        /// requests back on.
        /// </summary>
        public void OnRemotesAvailable(object source, RemoteDownloadHelpers.RemoteDownloadArgs downloadArgs)
        {
            if (downloadArgs.enAction == RemoteDownloadHelpers.DownloadAction.ReloadRemotes)
            {
                // Forcibly reload the remotes
                _remote.DeviceId = "";
                // OnApplyTemplate below reaches InitRemote, which would register this handler
                // again while the flag is true, so the flag is off during the reload.
                _remote.InitiateDownloadRequest = false;
                this.OnApplyTemplate();
                _remote.UnRegisterForDownloadEvent(new RemoteDownloadHelpers.OnNewRemotesAvailable(OnRemotesAvailable));
                _remote.InitiateDownloadRequest = true;
            }
        }

        /// <summary>
        /// Channel command kinds: an explicit number, relative up or down, or a return to the last
        /// channel.
        /// </summary>
        public enum teChannelCtrl
        {
            CHANNEL_EXPLICIT,
            CHANNEL_UP,
            CHANNEL_DOWN,
            CHANNEL_LAST
        }

        private SimpleDelegate _remoteControlUpdated = null;
        private RemoteControlGeneratedEventHandler _remoteControlGenerated = null;

        public delegate void SimpleDelegate();
        public delegate void RemoteControlGeneratedEventHandler();


        /// <summary>
        /// Carries out a channel command on the current input and updates the remote's channel
        /// display. For an explicit number it first searches the input's channel list; with an
        /// empty list it types the number through the IR blaster. Up, down and last are sent only
        /// when IsTuner is true. All errors are swallowed.
        /// </summary>
        public void SetChannel(teChannelCtrl controlCommand, int channel, int channelMinor)
        {
            try
            {
                // A null box or input makes this line throw, and the outer catch then ends the
                // command with no effect.
                TVChannelCollection channels = Ixdarel.Ixdarel.Inputs.CurrentInput.Channels;
                TVChannel currentChannel = channels.CurrentChannel;
                int numChannels = channels.Count;

                // -1 means the current channel is unknown. The collection's numbers are tried
                // first, and a current channel object overrides them when one exists.
                int currentChannelNumber = -1;
                int currentChannelMinor = -1;
                try
                {
                    currentChannelNumber = channels.CurrentChannelNumber;
                    currentChannelMinor = channels.CurrentChannelNumberMinor;
                }
                catch (Exception)
                {
                    // May not be able to read current channel number yet.
                }
                if (currentChannel != null)
                {
                    currentChannelNumber = currentChannel.ChannelNumber;
                    currentChannelMinor = currentChannel.ChannelNumberMinor;
                }

                switch (controlCommand)
                {
                    // Example: channel 7 with minor -1 picks the first listed channel numbered 7,
                    // while channel 7 with minor 2 picks only 7.2.
                    case teChannelCtrl.CHANNEL_EXPLICIT:
                        if (numChannels > 0)
                        {
                            bool bFound = false;
                            foreach (TVChannel ch in channels)
                            {
                                if (CompareChannels(channel, channelMinor, ch))
                                {
                                    // The channel being left is recorded before SwitchTo changes
                                    // the current channel.
                                    _lastChannel = channels.CurrentChannel;
                                    ch.SwitchTo();
                                    currentChannelNumber = ch.ChannelNumber;
                                    currentChannelMinor = ch.ChannelNumberMinor;
                                    bFound = true;
                                    break;
                                }
                            }

                            // Not found,  Start streaming channel and hope we get something back.
                            if (!bFound)
                            {
                                // A number missing from the list is still tuned directly, and the
                                // display shows the requested number.
                                channels.SwitchToATSCChannel(channel, channelMinor);
                                currentChannelNumber = channel;
                                currentChannelMinor = channelMinor;
                            }
                        }
                        else
                        {
                            // No channels in this input, assume it's a cable box, and switch 
                            // channel using IR blaster.
                            SwitchChannelUsingIRBlaster(channel);
                        }
                        break;

                    case teChannelCtrl.CHANNEL_UP:
                        if (IsTuner())
                        {
                            // Relative tuning is left to the box, so the new channel number is not
                            // known yet here.
                            channels.TuneATSCChannelUp(0, -1);
                        }
                        break;

                    case teChannelCtrl.CHANNEL_DOWN:
                        if (IsTuner())
                        {
                            channels.TuneATSCChannelDown(0, -1);
                        }
                        break;

                    case teChannelCtrl.CHANNEL_LAST:
                        if (IsTuner())
                        {
                            channels.TuneATSCLastChannel(0, -1);
                        }
                        break;

                }

                if (Remote != null)
                {
                    // An explicit switch shows its number at once, while up, down and last wait 3
                    // s for the box to report the channel and then read it in
                    // _channelNumberTimer_Elapsed.
                    if (controlCommand == teChannelCtrl.CHANNEL_EXPLICIT)
                    {
                        Remote.SetChannelNumber(currentChannelNumber, currentChannelMinor);
                    }
                    else
                    {
                        // Do this with a delay in order to make sure we get proper 
                        // channel number feedback before displaying it.
                        _channelNumberTimer.Start();
                    }
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Matches on the major number, and also on the minor number when it is 0 or more; a
        /// negative minor matches any minor under that major.
        /// </summary>
        public static bool CompareChannels(int channel, int channelMinor, TVChannel ch)
        {
            bool isSame = false;
            if (ch.ChannelNumber == channel)
            {
                isSame = true;
                if (channelMinor >= 0)
                {
                    if (ch.ChannelNumberMinor != channelMinor)
                        isSame = false;
                }
            }
            return isSame;
        }

        /// <summary>
        /// Subscriptions are locked on the page, so adding and removing handlers from different
        /// threads cannot overwrite each other.
        /// </summary>
        public event RemoteControlGeneratedEventHandler RemoteControlGenerated
        {
            add
            {
                lock (this)
                {
                    _remoteControlGenerated += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _remoteControlGenerated -= value;
                }
            }
        }

        public event SimpleDelegate RemoteControlUpdated
        {
            add
            {
                lock (this)
                {
                    _remoteControlUpdated += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _remoteControlUpdated -= value;
                }
            }
        }

        /// <summary>
        /// Changes channel when a guide channel is picked. With a program selected, the switch
        /// happens only if that program is on the air now (start at or before now, end at or after
        /// now). With no program selected, it happens for dotted digital channel numbers or when
        /// the box's country has no program guide support.
        /// </summary>
        private void ePGDirectory_SelectedChannelChanged(ObreVel.Core.EPGChannel channel)
        {
            if (channel != null)
            {
                EPGDirectory epgDirectory = Application.Current.Resources["EPGDirectory"] as EPGDirectory;
                SlingDirectoryXAML directory = Application.Current.FindResource("IxdarelDirectory") as SlingDirectoryXAML;
                if (epgDirectory != null && epgDirectory.SelectedProgram != null)
                {
                    // Picking a future or past program only selects it in the guide and does not
                    // change the channel.
                    if (epgDirectory.SelectedProgram.GMTStartDateTime <= DateTime.Now && epgDirectory.SelectedProgram.GMTEndDateTime >= DateTime.Now)
                    {
                        SwitchToChannel(channel);
                    }
                }
                // ChannelNumber contains "." only for OTA and Cable Digital Channels
                // CountrySupportsEPG  - If EPG is supported, then clicking on a current program will change the channel.
                // If EPG is not supported, then single clicking on a listed channel will change the channel.
                else if (channel.ChannelNumber.Contains(".") || !directory.CurrentIxdarel.CountrySupportsEPG)
                {
                    SwitchToChannel(channel);
                }
            }
        }


        /// <summary>
        /// Splits a guide channel number such as "7.2" into major 7 and minor 2, or "12" into 12
        /// with minor -1, and sends an explicit channel change. Each part must be numeric, since
        /// Convert.ToInt32 throws on other text.
        /// </summary>
        private void SwitchToChannel(EPGChannel channel)
        {
            int channelNumber = -1; 
            int channelMinor = -1;
            
            string[] channelStringTokens = channel.ChannelNumber.Split('.');
            if (channelStringTokens.Length > 0) { channelNumber = Convert.ToInt32(channelStringTokens[0]); }
            if (channelStringTokens.Length > 1) { channelMinor = Convert.ToInt32(channelStringTokens[1]); }

            if(channelNumber >= 0)
            {
                SetChannel(teChannelCtrl.CHANNEL_EXPLICIT, channelNumber, channelMinor);
            }
        }


        /// <summary>
        /// Button presses on the remote control take the same path as keyboard shortcuts.
        /// </summary>
        private void Remote_RemoteEvent(object sender, RemoteEventArgs e)
        {
            OnRemoteCommand(e.GetIRKey(), e.GetCommand());
        }

        /// <summary>
        /// Builds the remote for the current input once the box's inputs have loaded; errors are
        /// traced and not rethrown.
        /// </summary>
        private void Ixdarel_InputsLoaded(object sender)
        {
            InputXAMLList inputs = (InputXAMLList)sender;
            Input input = inputs.CurrentInput.Input;

            try
            {
                GenerateRemoteControl(input.DeviceId);
            }
            catch(Exception e)
            {
                Utils.TraceException(e);
            }
           

        }



        /// <summary>
        /// Runs when a tuner input's channel list finishes loading. It removes itself first so each
        /// Load call is handled once, tells the player the channels are ready, then shows the
        /// current channel number on the remote.
        /// </summary>
        private void Channels_ChannelsLoaded(object sender, RequestCompletedEventArgs eventArgs)
        {
            TVChannelCollection inputChannels = (TVChannelCollection)sender;
            // A fresh handler is added for every LoadChannels call, so removing it here stops
            // handlers from piling up across input switches.
            inputChannels.ChannelsLoaded -= new TVChannelCollection.ChannelsLoadedEventHandler(Channels_ChannelsLoaded);

            ObreVel.Core.SelleVan player = Application.Current.FindResource("SelleVan") as ObreVel.Core.SelleVan;
            player.IsChannelsLoaded = true;
            player.RaiseChannelsLoaded();

            // ApplyTemplate makes sure the template parts, and with them Remote, exist before the
            // channel number is set.
            this.ApplyTemplate();
            if (Remote != null)
            {
                try
                {
                    Remote.SetChannelNumber(inputChannels.CurrentChannelNumber, inputChannels.CurrentChannelNumberMinor);
                }
                catch(Exception e)
                {
                    Utils.TraceException(e);
                }

            }

        }


        // Generate new remote control for the new input if the new input has a different device ID.
        private void Inputs_CurrentInputSwitched(object sender, InputXAML xinput)
        {
            InputXAMLList inputs = (InputXAMLList)sender;
            Input input = xinput.Input;

            try
            {
                // The player's channels-loaded flag is cleared before the new input's channels
                // load; Channels_ChannelsLoaded sets it again.
                ObreVel.Core.SelleVan player = Application.Current.FindResource("SelleVan") as ObreVel.Core.SelleVan;
                player.IsChannelsLoaded = false;
                // Only tuner inputs load channels, so for other inputs the flag stays false.
                this.LoadChannels(input);

                GenerateRemoteControl(input.DeviceId);
            }
            catch (Exception e)
            {
                Utils.TraceException(e);
            }
        }

        /// <summary>
        /// Starts an asynchronous channel load for tuner inputs; Channels_ChannelsLoaded receives
        /// the result.
        /// </summary>
        public void LoadChannels(Input input)
        {
            try
            {
                if (input.Type == SlingSDK.Core.InputType.Tuner)
                {
                    input.Channels.ChannelsLoaded += new TVChannelCollection.ChannelsLoadedEventHandler(Channels_ChannelsLoaded);
                    input.Channels.Load();
                }
            }
            catch (Exception e)
            {
                Utils.TraceException(e);
            }
        }

        /// <summary>
        /// Dependency property change callback; it forwards the old and new box to the instance.
        /// </summary>
        private static void IxdarelPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PageRemoteControl page = (PageRemoteControl)d;
            page.IxdarelChanged(e.OldValue as IxdarelXAML, e.NewValue as IxdarelXAML);
        }

        /// <summary>
        /// Moves the input-switch and inputs-loaded handlers from the old box to the new one, so
        /// only the current box's input events reach this page.
        /// </summary>
        private void IxdarelChanged(IxdarelXAML oldIxdarel, IxdarelXAML newIxdarel)
        {
            if (oldIxdarel != null)
            {
                InputXAMLList oldInputs = oldIxdarel.Inputs;
                oldInputs.CurrentInputSwitched -= new InputXAMLList.CurrentInputSwitchedEventHandler(Inputs_CurrentInputSwitched);
                oldInputs.InputsLoaded -= new InputXAMLList.LoadedEventHandler(Ixdarel_InputsLoaded);
            }
            if (newIxdarel != null)
            {
                InputXAMLList newInputs = newIxdarel.Inputs;
                newInputs.CurrentInputSwitched += new InputXAMLList.CurrentInputSwitchedEventHandler(Inputs_CurrentInputSwitched);
                newInputs.InputsLoaded += new InputXAMLList.LoadedEventHandler(Ixdarel_InputsLoaded);
            }
        }

        /// <summary>
        /// Rebuilds the remote only when the device id differs from the current one, rewires the
        /// remote's button events and shows the current channel. The updated and generated events
        /// are raised on every call, even when nothing was rebuilt.
        /// </summary>
        private void GenerateRemoteControl(string deviceId)
        {
            // Dashes are removed before comparing, so "AB-12" and "AB12" count as the same device.
            deviceId = deviceId.Replace("-", "");

            if (_currentDeviceId != deviceId)
            {
                _currentDeviceId = deviceId;
                // The id is stored before InitRemote runs, so a failed initialisation is not
                // retried for the same id.
                this.InitRemote(deviceId);

                if (Remote != null)
                {
                    // The handler is removed before it is added, so repeated rebuilds keep exactly
                    // one subscription.
                    this.Remote.RemoteEvent -= new RemoteEventHandler(Remote_RemoteEvent);
                    this.Remote.RemoteEvent += new RemoteEventHandler(Remote_RemoteEvent);
                }

                try
                {
                    SlingDirectoryXAML directory = (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];
                    TVChannelCollection channels = directory.CurrentIxdarel.Ixdarel.Inputs.CurrentInput.Channels;
                    // A current channel object is preferred, and the collection's own number is
                    // the fallback.
                    if (channels.CurrentChannel != null)
                    {
                        Remote.SetChannelNumber(channels.CurrentChannel.ChannelNumber, channels.CurrentChannel.ChannelNumberMinor);
                    }
                    else
                    {
                        Remote.SetChannelNumber(channels.CurrentChannelNumber, channels.CurrentChannelNumberMinor);
                    }
                }
                catch
                {
                }
            }
           
            // Delegates are read into no local copy; both events fire once per call, first updated
            // and then generated.
            if (_remoteControlUpdated != null)
            {
                _remoteControlUpdated();
            }
            if (_remoteControlGenerated != null)
            {
                _remoteControlGenerated();
            }
        }

        /// <summary>
        /// Routes a remote command: channel entry and channel controls are handled first, then up,
        /// down and last on inputs that skipped that step, and any other command is sent to the box
        /// as its IR key.
        /// </summary>
        private void OnRemoteCommand(int keyCode, string command)
        {
            // First, check if the command was from the number pad or the channel controls
            if (HandleChannelInput(command))
            {
                return;
            }

            // Switch on the command to see if it was one of the control buttons that 
            // the player handles directly
            switch (command)
            {
                // These cases are reached only when HandleChannelInput returned false, which for
                // these ids means the current input is not a tuner or could not be read.
                case ID_CTRL_CHANNEL_UP:
                    SetChannel(ID_CTRL_CHANNEL_UP, 0, -1);
                    return;

                case ID_CTRL_CHANNEL_DOWN:
                    SetChannel(ID_CTRL_CHANNEL_DOWN, 0, -1);
                    return;

                case ID_CTRL_CHANNEL_LAST:
                    SetChannel(ID_CTRL_CHANNEL_LAST, 0, -1);
                    return;
            }


            // Send IR key
            SendIrKey(keyCode);
        }

        // Send IR key to the current input.
        private void SendIrKey(int keyCode)
        {
            try
            {
                // The IR code goes through a byte cast, so only its low 8 bits reach the input;
                // errors such as a missing input are swallowed.
                Ixdarel.Ixdarel.Inputs.CurrentInput.SendIRKey((Input.IRControlKey)(byte)keyCode);
            }
            catch
            {
            }        
        }

        /// <summary>
        /// Handles keypad digits, clear, exit, enter, dot and the channel controls on tuner inputs
        /// and returns true when the command was used. Any other command closes an open entry
        /// without sending it and returns false so the caller can send it as an IR key.
        /// </summary>
        private bool HandleChannelInput(string command)
        {
            // Check if the current input is even a tuner
            try
            {
                // Non-tuner inputs get every key as plain IR.
                if (Ixdarel.Ixdarel.Inputs.CurrentInput.Type != SlingSDK.Core.InputType.Tuner)
                {
                    return false;
                }
            }
            catch
            {
                return false; // No current input or no inputs at all
            }

            // The keypad ids end in their digit, so the last character is the digit to add; for
            // example "id.remote.pad.7" gives "7".
            switch (command)
            {
                // Number pad keys
                case ID_KEYPAD_0:
                case ID_KEYPAD_1:
                case ID_KEYPAD_2:
                case ID_KEYPAD_3:
                case ID_KEYPAD_4:
                case ID_KEYPAD_5:
                case ID_KEYPAD_6:
                case ID_KEYPAD_7:
                case ID_KEYPAD_8:
                case ID_KEYPAD_9:
                    InputChannelDigit(command.Substring(command.Length - 1, 1));
                    break;
                // Clear erases the last typed digit, through the "*" marker, only while an entry
                // is open; otherwise it is consumed and does nothing.
                case ID_KEYPAD_CLEAR:
                    if (_bChannelInput)
                    {
                        InputChannelDigit("*");
                    }
                    break;
                // Exit drops the typed number, and Enter sends it at once without waiting for the
                // timer.
                case ID_KEYPAD_EXIT:
                    FinishChannelInput(false);
                    break;
                case ID_KEYPAD_ENTER:
                    FinishChannelInput(true);
                    break;
                // Any open entry is dropped before jumping to the last channel, so a half-typed
                // number is not sent later by the timer.
                case ID_CTRL_CHANNEL_LAST:
                    FinishChannelInput(false);
                    SetChannel(ID_CTRL_CHANNEL_LAST, 0, -1);
                    break;


                // The dot is accepted only on digital antenna or cable inputs, which use
                // major.minor numbers; elsewhere it is consumed and ignored.
                case ID_KEYPAD_DOT:
                    if (IsDigitalAntennaOrCable())
                    {
                        InputChannelDigit(".");
                    }
                    break;

                // Control buttons
                case ID_CTRL_CHANNEL_UP:
                    SetChannel(ID_CTRL_CHANNEL_UP, 0, -1);
                    break;
                case ID_CTRL_CHANNEL_DOWN:
                    SetChannel(ID_CTRL_CHANNEL_DOWN, 0, -1);
                    break;
                // Any other button ends channel entry without switching, so the typed digits are
                // not sent later by the timer.
                default:
                    FinishChannelInput(false);
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a remote control id to a channel command and runs it; it returns false for ids that
        /// are not channel controls and true after running one.
        /// </summary>
        private bool SetChannel(string commandId, int number, int numberMinor)
        {
            teChannelCtrl eChanCtrl;
            switch (commandId)
            {
                case ID_CTRL_CHANNEL_NUMBER:
                    {
                        eChanCtrl = teChannelCtrl.CHANNEL_EXPLICIT;
                        break;
                    }
                case ID_CTRL_CHANNEL_UP:
                    {
                        eChanCtrl = teChannelCtrl.CHANNEL_UP;
                        break;
                    }
                case ID_CTRL_CHANNEL_DOWN:
                    {
                        eChanCtrl = teChannelCtrl.CHANNEL_DOWN;
                        break;
                    }
                case ID_CTRL_CHANNEL_LAST:
                    {
                        eChanCtrl = teChannelCtrl.CHANNEL_LAST;
                        break;
                    }
                default:
                    {
                        return false; // no further action.
                    }
            }

            // Relative commands pass 0 and -1, which the enum overload ignores for up, down and
            // last.
            SetChannel(eChanCtrl, number, numberMinor);

            return true; // no further processing.
        }

        /// <summary>
        /// Reports whether the current box's current input is a digital antenna or cable input, and
        /// false when there is no directory or no current box. This decides both the dot key and
        /// the 7-digit limit.
        /// </summary>
        private bool IsDigitalAntennaOrCable()
        {
            bool isDigital = false;
            Input input = null;
            SlingDirectoryXAML directory = (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];
            if (directory != null)
            {
                if(directory.CurrentIxdarel != null)
                {
                    input = directory.CurrentIxdarel.Ixdarel.Inputs.CurrentInput;
                }
            }

            if (input != null)
            {
                isDigital = input.IsDigitalAntennaOrCable;
            }
            return isDigital;
        }


        /// <summary>
        /// Closes an open channel entry and, when asked, switches to the typed number. It does
        /// nothing if no entry is open, and it never sends an empty entry.
        /// </summary>
        private void FinishChannelInput(bool send)
        {
            if (!_bChannelInput) return;

            if (_iChannelDigits == 0)
            {
                send = false;
            }

            // The entry is closed and the timer stopped before the switch, so a later timer tick
            // finds no open entry and does nothing.
            _bChannelInput = false;
            _finishInputTimer.Stop();

            // The typed text is not cleared on this path; InputChannelDigit clears it when the
            // next entry opens.
            if (!send) return;

            int channelMajor = -1, channelMinor = -1;

            // Example: "12.3" gives major 12 and minor 3, and "45" gives major 45 and minor -1.
            GetChannelFromString(_szChannelDigits, ref channelMajor, ref channelMinor);
            if (channelMajor < 0) return;

            SetChannel(teChannelCtrl.CHANNEL_EXPLICIT, channelMajor, channelMinor);

            _szChannelDigits = "";
            _iChannelDigits = 0;
        }

        /// <summary>
        /// Splits typed digits into major and minor channel numbers; without a dot, the minor is
        /// -1, which CompareChannels treats as any minor.
        /// </summary>
        private void GetChannelFromString(string channelDigits, ref int nChannelMajor, ref int nChannelMinor)
        {
            if (channelDigits.Contains(".") == false)
            {    // Could not find the "." OTA Analog Channel
                nChannelMajor = DataHelpers.ParseInt(channelDigits);
                nChannelMinor = -1;
            }
            else
            {
                // A trailing dot, as in "7.", leaves an empty minor part for ParseInt.
                string[] digitStrings = channelDigits.Split('.');
                nChannelMajor = DataHelpers.ParseInt(digitStrings[0]);
                nChannelMinor = DataHelpers.ParseInt(digitStrings[1]);
            }
        }

        // Get the requested channel number's digits from the number pad and switch channels if necessary
        private bool InputChannelDigit(string ch)
        {
            // Accepts only a digit, the "*" erase marker or a dot; other text is rejected without
            // opening an entry.
            if (Regex.IsMatch(ch, "[\\d\\*\\.]") == false)
            {
                return false;
            }

            // The first accepted key opens a fresh entry and clears anything left from an earlier
            // one.
            if (!_bChannelInput)
            {
                _bChannelInput = true;
                _iChannelDigits = 0;
                _szChannelDigits = "";
            }

            // Can have only one "." per channel number.
            if (ch == "." && _szChannelDigits.Contains(".")) return false;

            // "*" removes the last character; with nothing typed, it closes the entry without
            // sending.
            if (ch == "*")
            {
                // Erase a digit
                if (_iChannelDigits > 0)
                {
                    _szChannelDigits = _szChannelDigits.Substring(0, _szChannelDigits.Length - 1);
                    _iChannelDigits--;
                }
                else
                {
                    // The timer started below then finds no open entry and does nothing.
                    FinishChannelInput(false);
                }
            }
            else
            {
                // Include a digit
                _szChannelDigits += ch;
                _iChannelDigits++;
            }

            // Max Channel Length is 3 for analog and 7 for digital antenna or cable.
            int currentMaxChannelDigits = IsDigitalAntennaOrCable() ? DIGITAL_CHANNEL_INPUT_NUM_DIGITS : CHANNEL_INPUT_NUM_DIGITS;

            // Example on an analog tuner: typing 1, 2, 3 reaches 3 characters and switches at
            // once, while typing only 4 switches to 4 when the 2-second timer fires. On digital
            // inputs "123.456" reaches 7 and is sent at once.
            if (_iChannelDigits == currentMaxChannelDigits)
            {
                // Number is complete, send it to the player
                FinishChannelInput(true);
            }
            else
            {
                // Number not complete yet, start a timer that will send the number 
                // when the timer expires if the user doesn't type in more digits
                _finishInputTimer.Start();
            }

            return true;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the entry is finished on the UI thread, where the digit
        /// state is also changed.
        /// </summary>
        private void finishInputTimer_Tick(object sender, EventArgs e)
        {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (FinishInputTimerDelegate)delegate() 
            {
                // Stopped so that one pause sends the entry once instead of every 2 seconds.
                _finishInputTimer.Stop();
                FinishChannelInput(true);
            });
        }

        /// <summary>
        /// Types a channel number on the IR-blasted device by sending the keypad key for each
        /// digit, followed by select; for example 42 sends pad 4, pad 2, then select.
        /// </summary>
        private void SwitchChannelUsingIRBlaster(int uChannel)
        {
            // Characters other than 0 to 9 leave the keypad id empty, and SendIRBlasterKeyPad
            // skips empty ids.
            string szKeyString = DataHelpers.GetString(uChannel);

            for (int i = 0; i < szKeyString.Length; ++i)
            {
                string szKeyPad = "";

                switch (szKeyString[i])
                {
                    case '0':
                        {
                            szKeyPad = ID_KEYPAD_0;
                            break;
                        }
                    case '1':
                        {
                            szKeyPad = ID_KEYPAD_1;
                            break;
                        }
                    case '2':
                        {
                            szKeyPad = ID_KEYPAD_2;
                            break;
                        }
                    case '3':
                        {
                            szKeyPad = ID_KEYPAD_3;
                            break;
                        }
                    case '4':
                        {
                            szKeyPad = ID_KEYPAD_4;
                            break;
                        }
                    case '5':
                        {
                            szKeyPad = ID_KEYPAD_5;
                            break;
                        }
                    case '6':
                        {
                            szKeyPad = ID_KEYPAD_6;
                            break;
                        }
                    case '7':
                        {
                            szKeyPad = ID_KEYPAD_7;
                            break;
                        }
                    case '8':
                        {
                            szKeyPad = ID_KEYPAD_8;
                            break;
                        }
                    case '9':
                        {
                            szKeyPad = ID_KEYPAD_9;
                            break;
                        }
                }
                SendIRBlasterKeyPad(szKeyPad);
            }

            SendIRBlasterKeyPad(ID_KEYPAD_SELECT);
        }

        /// <summary>
        /// Looks up the IR code for a remote button id and sends it to the current input, skipping
        /// empty ids or a missing remote.
        /// </summary>
        private void SendIRBlasterKeyPad(string idKeyPad)
        {
            if (idKeyPad.Length > 0)
            {
                if (Remote != null)
                {
                    int irKey = Remote.GetIRCodeForButtonId(idKeyPad);
                    SendIrKey(irKey);
                }
            }
        }

        /// <summary>
        /// Tests the tuner bit (16) of the current input's device flags; for example flags 24 have
        /// that bit set and return true, flags 8 do not. A missing input throws here, and
        /// SetChannel's catch handles that.
        /// </summary>
        private bool IsTuner()
        {
            int deviceFlags = (int)Ixdarel.Ixdarel.Inputs.CurrentInput.DeviceFlags;
            int DEVFLAG_TUNER = 16;
            return ((deviceFlags & DEVFLAG_TUNER) != 0);
        }

        /// <summary>
        /// When the showing animation ends with the remote checked, the flat sprite takes over from
        /// the 3D plane for the resting view.
        /// </summary>
        private void RemoteShowingCompleted(object sender, EventArgs e)
        {
            if (_checkBoxShowRemote.IsChecked.Value)
            {
                _remoteSprite.Visibility = Visibility.Visible;
                _remote3D.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Before the hiding animation, copies the sprite's current image and opacity to the 3D
        /// plane and shows the plane in its place, so the animation starts from what was on screen.
        /// </summary>
        private void RemoteHidingStarted(object sender, EventArgs e)
        {
            // Keep Updating the 3d texture to mirror the sprite texture so that we get smooth inputs during animations
            Update3DTexture();
            _remote3D.Opacity = _remoteSprite.Opacity;

            _remote3D.Visibility = Visibility.Visible;
            _remoteSprite.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Paints the plane with the remote's current image as a diffuse material; if the plane
        /// part is missing, the material is built and dropped.
        /// </summary>
        private void Update3DTexture()
        {
            System.Windows.Media.Media3D.DiffuseMaterial mat = new System.Windows.Media.Media3D.DiffuseMaterial(_remote.GetRemoteImageBrush());
            if (_plane != null)
                _plane.Material = mat;
        }
    }
}
