// Stand-in for the vendor device SDK: a device (ixdarel) as the ini file given to SlingCore
// describes it, with its session, its inputs and their channels. No device is reached.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using SlingSDK.Evolution;
using SlingSDK.Requests;
using SlingSDK.Requests.Utility;
using SMBridge.SBILBridge.Defs;

namespace SlingSDK.Core
{
    public enum UserAccountType
    {
        Admin,
        Administrator = Admin,
        Owner = Admin,
        Regular,
        User = Regular
    }

    public enum IxdarelSessionStatus
    {
        Closed,
        Opening,
        Opened,
        Closing
    }

    public enum InputType
    {
        Tuner,
        TelevisionInput = Tuner,
        Composite,
        SVideo,
        Component,
        HDMI
    }

    public class Ixdarel
    {
        public delegate void DeviceOpenedEventHandler(object sender, RequestCompletedEventArgs eventArgs);
        public delegate void DeviceClosedEventHandler(object sender, RequestCompletedEventArgs eventArgs);
        public delegate void ConfigurationLoadedEventHandler(object sender, RequestCompletedEventArgs eventArgs);

        public event DeviceOpenedEventHandler DeviceOpened;
        public event DeviceClosedEventHandler DeviceClosed;
        public event ConfigurationLoadedEventHandler ConfigurationLoaded;
#pragma warning disable 0067 // raised by a real device only: the stand-in has no other client and no video signal
        public event EventHandler<DeviceTakenoverEventArgs> DeviceTakenOver;
        public event EventHandler<DeviceErrorEventArgs> DeviceError;
        public event EventHandler<VideoLockChangeEventArgs> VideoLockChanged;
#pragma warning restore 0067

        readonly DeviceThread _thread = new DeviceThread();

        internal Ixdarel(Dictionary<string, string> settings)
        {
            FinderId = new FinderId(IniFile.Get(settings, "FinderId", ""));
            Alias = IniFile.Get(settings, "Alias", "");
            LanIPAddress = IniFile.Get(settings, "Address", "");
            LanPort = int.Parse(IniFile.Get(settings, "Port", "0"), CultureInfo.InvariantCulture);
            FirmwareVersion = Version.Parse(IniFile.Get(settings, "Firmware", "0.0"));
            IsConfigured = !string.Equals(IniFile.Get(settings, "Configured", "yes"), "no", StringComparison.OrdinalIgnoreCase);
            Session = new IxdarelSession(this, IniFile.Get(settings, "AdminPassword", ""), IniFile.Get(settings, "UserPassword", ""));
            Inputs = new InputCollection();
            for (int i = 1; settings.ContainsKey("Input" + i); i++)
            {
                Input input = new Input(this, Inputs, settings["Input" + i]);
                string prefix = "Input" + i + ".";
                foreach (KeyValuePair<string, string> detail in settings)
                {
                    // "InputN.LineupId=..." and the like: a detail of the input that its line does not give.
                    if (detail.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        PropertyInfo property = typeof(Input).GetProperty(detail.Key.Substring(prefix.Length), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        property.SetValue(input, Convert.ChangeType(detail.Value, property.PropertyType, CultureInfo.InvariantCulture), null);
                    }
                }
                Inputs.Add(input);
            }
        }

        public FinderId FinderId { get; private set; }

        public string Alias { get; set; }

        public IxdarelSession Session { get; private set; }

        public InputCollection Inputs { get; private set; }

        public Version FirmwareVersion { get; private set; }

        public string LanIPAddress { get; private set; }

        public int LanPort { get; private set; }

        public bool IsInProfile { get; set; }

        /// <summary>
        /// False for a device still as it left the factory (ini: Configured=no).
        /// </summary>
        public bool IsConfigured { get; private set; }

        // Details that the ini file does not describe: the stand-in leaves them unknown.
        public string FirmwareReleaseDate { get; set; }
        public Version HardwareVersion { get; set; }
        public Version IrVersion { get; set; }
        public string MacAddressString { get; set; }
        public string ProductIdString { get; set; }
        public string LanIpAddressType { get; set; }
        public string LanSubnetMask { get; set; }
        public string LanDefaultGateway { get; set; }
        public string RouterIPAddress { get; set; }
        public int RouterPort { get; set; }
        public string RouterUrl { get; set; }
        public bool IsWanAccessEnabled { get; set; }
        public bool IsWanAccessConfigured { get; set; }
        public string SlingServerIP { get; set; }
        public int SlingServerPort { get; set; }
        public bool Register { get; set; }
        public int RegistrationPeriod { get; set; }
        public bool Ping { get; set; }
        public int PingPeriod { get; set; }

        /// <summary>
        /// The player streaming from this device, if any.
        /// </summary>
        internal Player Streamer { get; set; }

        /// <summary>
        /// Loads the device's configuration, which needs an open session.
        /// </summary>
        public void LoadConfiguration()
        {
            RequestCompletedEventArgs args = new RequestCompletedEventArgs(Session.IsOpened ? RequestCompletionStatus.Complete : RequestCompletionStatus.Failed, null);
            _thread.Post(delegate
            {
                ConfigurationLoadedEventHandler handler = ConfigurationLoaded;
                if (handler != null)
                {
                    handler(this, args);
                }
            });
        }

        /// <summary>
        /// Returns the newest firmware in the folder that is newer than the device's own: a file
        /// whose name, less its extension, is a version such as 1.4 (1.4.bin); null when none is.
        /// </summary>
        public Firmware GetCandidateFirmware(string firmwareDirectory)
        {
            Firmware best = null;
            if (!Directory.Exists(firmwareDirectory))
            {
                return null;
            }
            foreach (string file in Directory.GetFiles(firmwareDirectory))
            {
                Version version;
                if (Version.TryParse(Path.GetFileNameWithoutExtension(file), out version) && version.CompareTo(FirmwareVersion) > 0
                    && (best == null || version.CompareTo(best.Version) > 0))
                {
                    best = new Firmware(file, version);
                }
            }
            return best;
        }

        internal void Post(Action action)
        {
            _thread.Post(action);
        }

        internal void RaiseOpened(RequestCompletedEventArgs args)
        {
            DeviceOpenedEventHandler handler = DeviceOpened;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        internal void RaiseClosed(RequestCompletedEventArgs args)
        {
            DeviceClosedEventHandler handler = DeviceClosed;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }

    /// <summary>
    /// A login to the device: it opens when the password matches the one the ini file gives for
    /// the account type (AdminPassword or UserPassword).
    /// </summary>
    public class IxdarelSession
    {
        const int OpenOperation = 1;

        readonly Ixdarel _device;
        readonly string _adminPassword;
        readonly string _userPassword;

        internal IxdarelSession(Ixdarel device, string adminPassword, string userPassword)
        {
            _device = device;
            _adminPassword = adminPassword;
            _userPassword = userPassword;
            UserAccountType = UserAccountType.Regular;
            UserPassword = "";
            CurrentIpAddress = device.LanIPAddress;
            DirectIpAddress = device.LanIPAddress;
            DirectPort = device.LanPort;
        }

        public IxdarelSessionStatus Status { get; private set; }

        public bool IsOpened
        {
            get { return Status == IxdarelSessionStatus.Opened; }
        }

        public UserAccountType UserAccountType { get; set; }

        public string UserPassword { get; set; }

        public string CurrentIpAddress { get; private set; }

        public string DirectIpAddress { get; set; }

        public int DirectPort { get; set; }

        public bool UseDirectConnection { get; set; }

        public string LastConflictedIP { get; private set; }

        public static UserAccountType ConvertUserAccountNameToType(string name)
        {
            return string.Equals(name, "admin", StringComparison.OrdinalIgnoreCase) ? UserAccountType.Admin : UserAccountType.Regular;
        }

        public static string ConvertUserAccountTypeToName(UserAccountType type)
        {
            return type == UserAccountType.Admin ? "admin" : "user";
        }

        public void Open()
        {
            string expected = UserAccountType == UserAccountType.Admin ? _adminPassword : _userPassword;
            bool accepted = (UserPassword ?? "") == expected;
            Status = IxdarelSessionStatus.Opening;
            _device.Post(delegate
            {
                Status = accepted ? IxdarelSessionStatus.Opened : IxdarelSessionStatus.Closed;
                _device.RaiseOpened(accepted
                    ? new RequestCompletedEventArgs(RequestCompletionStatus.Complete, null)
                    : new RequestCompletedEventArgs(RequestCompletionStatus.Failed, new SBILRequestError((int)SBILErrorCode.kSBILErr_LoginFailed, OpenOperation)));
            });
        }

        public void Close()
        {
            Status = IxdarelSessionStatus.Closing;
            _device.Post(delegate
            {
                Status = IxdarelSessionStatus.Closed;
                _device.RaiseClosed(new RequestCompletedEventArgs(RequestCompletionStatus.Complete, null));
            });
        }
    }

    public class InputCollection : List<Input>
    {
        public event EventHandler<CurrentInputSwitchedEventArgs> CurrentInputSwitched;

        readonly DeviceThread _thread = new DeviceThread();
        Input _currentInput;

        /// <summary>
        /// The input the device shows; the first one until another is switched to.
        /// </summary>
        public Input CurrentInput
        {
            get { return _currentInput != null || Count == 0 ? _currentInput : this[0]; }
            set
            {
                if (value == CurrentInput)
                {
                    return;
                }
                _currentInput = value;
                _thread.Post(delegate
                {
                    EventHandler<CurrentInputSwitchedEventArgs> handler = CurrentInputSwitched;
                    if (handler != null)
                    {
                        handler(this, new CurrentInputSwitchedEventArgs());
                    }
                });
            }
        }
    }

    /// <summary>
    /// An input of the device, from an ini line "InputN=Type" or "InputN=Type:channel,channel,...",
    /// where a channel is a number or major.minor.
    /// </summary>
    public class Input
    {
        /// <summary>
        /// An IR code the device sends to the equipment on this input.
        /// </summary>
        public enum IRControlKey : byte
        {
        }

        public delegate void ConfigurationLoadedEventHandler(object sender, RequestCompletedEventArgs eventArgs);

        public event ConfigurationLoadedEventHandler ConfigurationLoaded;

        const int DeviceFlagTuner = 16;

        readonly Ixdarel _device;
        readonly InputCollection _owner;
        readonly DeviceThread _thread = new DeviceThread();

        internal Input(Ixdarel device, InputCollection owner, string description)
        {
            _device = device;
            _owner = owner;
            string[] parts = description.Split(new char[] { ':' }, 2);
            Type = (InputType)Enum.Parse(typeof(InputType), parts[0].Trim(), true);
            TypeString = parts[0].Trim();
            Channels = new TVChannelCollection();
            if (parts.Length > 1)
            {
                foreach (string number in parts[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] majorMinor = number.Trim().Split('.');
                    Channels.Add(new TVChannel(Channels, int.Parse(majorMinor[0], CultureInfo.InvariantCulture),
                        majorMinor.Length > 1 ? int.Parse(majorMinor[1], CultureInfo.InvariantCulture) : -1));
                }
            }
            if (Channels.Count > 0)
            {
                Channels[0].SwitchTo();
            }
            CountryString = "";
            DeviceBrand = "";
            DeviceCategoryString = "";
            DeviceId = "";
            DeviceModel = "";
            LineupId = "";
            SupportedIRKeysString = "";
            VideoStandardString = "";
            ZipCode = "";
        }

        public InputType Type { get; private set; }

        public string TypeString { get; private set; }

        public TVChannelCollection Channels { get; private set; }

        public bool IsCurrent
        {
            get { return _owner.CurrentInput == this; }
        }

        public int DeviceFlags
        {
            get { return Type == InputType.Tuner ? DeviceFlagTuner : 0; }
        }

        public bool IsDigitalAntennaOrCable
        {
            get { return Channels.Exists(delegate(TVChannel channel) { return channel.ChannelNumberMinor >= 0; }); }
        }

        public int NumOfChannels
        {
            get { return Channels.Count; }
        }

        public string CurrentChannelNumber
        {
            get { return Channels.ChannelNumberAsString; }
        }

        /// <summary>
        /// The last IR key sent to this input; null before any.
        /// </summary>
        public IRControlKey? LastIRKey { get; private set; }

        // Details that the ini file does not describe.
        public bool ChannelNeedsEnter { get; set; }
        public int DelayBetweenIRKeys { get; set; }
        public int Country { get; set; }
        public string CountryString { get; set; }
        public string DeviceBrand { get; set; }
        public string DeviceCategoryString { get; set; }
        public string DeviceId { get; set; }
        public string DeviceModel { get; set; }
        public string LineupId { get; set; }
        public int SupportedIRKeysCount { get; set; }
        public string SupportedIRKeysString { get; set; }
        public string VideoStandardString { get; set; }
        public string ZipCode { get; set; }

        public void SendIRKey(IRControlKey key)
        {
            LastIRKey = key;
        }

        public void LoadConfiguration()
        {
            RequestCompletedEventArgs args = new RequestCompletedEventArgs(_device.Session.IsOpened ? RequestCompletionStatus.Complete : RequestCompletionStatus.Failed, null);
            _thread.Post(delegate
            {
                ConfigurationLoadedEventHandler handler = ConfigurationLoaded;
                if (handler != null)
                {
                    handler(this, args);
                }
            });
        }
    }

    public class TVChannel
    {
        readonly TVChannelCollection _owner;

        internal TVChannel(TVChannelCollection owner, int channelNumber, int channelNumberMinor)
        {
            _owner = owner;
            ChannelNumber = channelNumber;
            ChannelNumberMinor = channelNumberMinor;
        }

        public int ChannelNumber { get; private set; }

        /// <summary>
        /// The minor number of a digital channel; -1 for an analog one.
        /// </summary>
        public int ChannelNumberMinor { get; private set; }

        public void SwitchTo()
        {
            _owner.Switch(ChannelNumber, ChannelNumberMinor);
        }
    }

    /// <summary>
    /// The channels of an input and the channel it is tuned to (-1 while unknown).
    /// </summary>
    public class TVChannelCollection : List<TVChannel>
    {
        public delegate void ChannelsLoadedEventHandler(object sender, RequestCompletedEventArgs eventArgs);

        public event ChannelsLoadedEventHandler ChannelsLoaded;

        readonly DeviceThread _thread = new DeviceThread();
        int _number = -1;
        int _minor = -1;
        int _lastNumber = -1;
        int _lastMinor = -1;

        public TVChannel CurrentChannel
        {
            get { return Find(delegate(TVChannel channel) { return channel.ChannelNumber == _number && channel.ChannelNumberMinor == _minor; }); }
        }

        public int CurrentChannelNumber
        {
            get { return _number; }
        }

        public int CurrentChannelNumberMinor
        {
            get { return _minor; }
        }

        public string ChannelNumberAsString
        {
            get
            {
                if (_number < 0)
                {
                    return "";
                }
                return _minor >= 0 ? _number + "." + _minor : _number.ToString(CultureInfo.InvariantCulture);
            }
        }

        public void Load()
        {
            _thread.Post(delegate
            {
                ChannelsLoadedEventHandler handler = ChannelsLoaded;
                if (handler != null)
                {
                    handler(this, new RequestCompletedEventArgs(RequestCompletionStatus.Complete, null));
                }
            });
        }

        public void SwitchToATSCChannel(int major, int minor)
        {
            Switch(major, minor);
        }

        // The device tunes relative to its current channel; the numbers passed are not used here.
        public void TuneATSCChannelUp(int major, int minor)
        {
            Step(1);
        }

        public void TuneATSCChannelDown(int major, int minor)
        {
            Step(-1);
        }

        public void TuneATSCLastChannel(int major, int minor)
        {
            if (_lastNumber >= 0)
            {
                Switch(_lastNumber, _lastMinor);
            }
        }

        internal void Switch(int number, int minor)
        {
            _lastNumber = _number;
            _lastMinor = _minor;
            _number = number;
            _minor = minor;
        }

        void Step(int step)
        {
            if (Count == 0)
            {
                if (_number >= 0)
                {
                    Switch(Math.Max(1, _number + step), -1);
                }
                return;
            }
            int index = IndexOf(CurrentChannel);
            index = index < 0 ? 0 : (index + step + Count) % Count;
            Switch(this[index].ChannelNumber, this[index].ChannelNumberMinor);
        }
    }
}
