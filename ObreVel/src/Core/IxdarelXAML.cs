using System;
using System.Windows;
using ObreVel.Utilities;
using SlingSDK.Core;
using SlingSDK.Requests;

namespace ObreVel.Core
{
    /// <summary>
    /// The bindable wrapper of one device of the directory. UpdateProperties reads its properties
    /// from the device; they also follow the device's session, its video signal and its current
    /// input. The device's PlayerStruct sets IsStreaming and VideoResolutionIsNotSupported.
    /// </summary>
    public class IxdarelXAML : DependencyObject
    {
        /// <summary>
        /// The channel guide covers the USA only; elsewhere favourite channels go without it.
        /// </summary>
        private const string EPG_COUNTRY = "US";

        /// <summary>
        /// The categories of equipment that tune TV channels, the ones a channel guide describes.
        /// </summary>
        private static readonly string[] EPG_DEVICE_CATEGORIES = { "Cable", "Satellite", "Antenna" };

        public static readonly DependencyProperty IsLocalProperty = Register("IsLocal", false);
        public static readonly DependencyProperty IsConfiguredProperty = Register("IsConfigured", false);
        public static readonly DependencyProperty IsOpenedProperty = Register("IsOpened", false);
        public static readonly DependencyProperty IsStreamingProperty = Register("IsStreaming", false);
        public static readonly DependencyProperty HasLineupProperty = Register("HasLineup", false);
        public static readonly DependencyProperty IsEPGAvailableProperty = Register("IsEPGAvailable", false);
        public static readonly DependencyProperty CurrentInputIsConfiguredProperty = Register("CurrentInputIsConfigured", false);
        public static readonly DependencyProperty CountrySupportsEPGProperty = Register("CountrySupportsEPG", false);
        public static readonly DependencyProperty DeviceCategorySupportsEPGProperty = Register("DeviceCategorySupportsEPG", false);
        public static readonly DependencyProperty VideoResolutionIsNotSupportedProperty = Register("VideoResolutionIsNotSupported", false);
        public static readonly DependencyProperty VideoSignalIsNotAvailableProperty = Register("VideoSignalIsNotAvailable", SemiBoolean.__Null);

        public IxdarelXAML(Ixdarel ixdarel)
        {
            Ixdarel = ixdarel;
            Inputs = new InputXAMLList(ixdarel.Inputs);

            Ixdarel.DeviceOpened += Ixdarel_SessionChanged;
            Ixdarel.DeviceClosed += Ixdarel_SessionChanged;
            Ixdarel.VideoLockChanged += Ixdarel_VideoLockChanged;
            Inputs.InputsLoaded += Inputs_InputsLoaded;
            Inputs.CurrentInputSwitched += Inputs_CurrentInputSwitched;

            UpdateProperties();
        }

        public Ixdarel Ixdarel { get; private set; }

        public InputXAMLList Inputs { get; private set; }

        public string FinderID
        {
            get { return Ixdarel.FinderId; }
        }

        /// <summary>
        /// A device as it left the factory opens to the administrator with an empty password.
        /// </summary>
        public UserAccountType DefaultAccountType
        {
            get { return UserAccountType.Admin; }
        }

        public string DefaultUserPassword
        {
            get { return ""; }
        }

        /// <summary>
        /// Found on the LAN, so it has a LAN address; otherwise it is reached through its finder id.
        /// </summary>
        public bool IsLocal
        {
            get { return (bool)GetValue(IsLocalProperty); }
            private set { SetValue(IsLocalProperty, value); }
        }

        public bool IsConfigured
        {
            get { return (bool)GetValue(IsConfiguredProperty); }
            private set { SetValue(IsConfiguredProperty, value); }
        }

        public bool IsOpened
        {
            get { return (bool)GetValue(IsOpenedProperty); }
            private set { SetValue(IsOpenedProperty, value); }
        }

        public bool IsStreaming
        {
            get { return (bool)GetValue(IsStreamingProperty); }
            set { SetValue(IsStreamingProperty, value); }
        }

        /// <summary>
        /// The current input has a TV listings lineup.
        /// </summary>
        public bool HasLineup
        {
            get { return (bool)GetValue(HasLineupProperty); }
            private set { SetValue(HasLineupProperty, value); }
        }

        public bool IsEPGAvailable
        {
            get { return (bool)GetValue(IsEPGAvailableProperty); }
            private set { SetValue(IsEPGAvailableProperty, value); }
        }

        /// <summary>
        /// The equipment on the current input has been set up (its remote-control device id).
        /// </summary>
        public bool CurrentInputIsConfigured
        {
            get { return (bool)GetValue(CurrentInputIsConfiguredProperty); }
            private set { SetValue(CurrentInputIsConfiguredProperty, value); }
        }

        public bool CountrySupportsEPG
        {
            get { return (bool)GetValue(CountrySupportsEPGProperty); }
            private set { SetValue(CountrySupportsEPGProperty, value); }
        }

        public bool DeviceCategorySupportsEPG
        {
            get { return (bool)GetValue(DeviceCategorySupportsEPGProperty); }
            private set { SetValue(DeviceCategorySupportsEPGProperty, value); }
        }

        public bool VideoResolutionIsNotSupported
        {
            get { return (bool)GetValue(VideoResolutionIsNotSupportedProperty); }
            set { SetValue(VideoResolutionIsNotSupportedProperty, value); }
        }

        /// <summary>
        /// A SemiBoolean: Null until the device reports whether it has a video signal.
        /// </summary>
        public string VideoSignalIsNotAvailable
        {
            get { return (string)GetValue(VideoSignalIsNotAvailableProperty); }
            set { SetValue(VideoSignalIsNotAvailableProperty, value); }
        }

        public void IxdarelSessionOpen()
        {
            Ixdarel.Session.Open();
        }

        public void IxdarelSessionClose()
        {
            Ixdarel.Session.Close();
        }

        public void UpdateProperties()
        {
            Input input = Ixdarel.Inputs.CurrentInput;

            IsLocal = !string.IsNullOrEmpty(Ixdarel.LanIPAddress);
            IsConfigured = Ixdarel.IsConfigured;
            IsOpened = Ixdarel.Session.IsOpened;
            CurrentInputIsConfigured = input != null && !string.IsNullOrEmpty(input.DeviceId);
            HasLineup = input != null && !string.IsNullOrEmpty(input.LineupId);
            CountrySupportsEPG = input != null && string.Equals(input.CountryString, EPG_COUNTRY, StringComparison.OrdinalIgnoreCase);
            DeviceCategorySupportsEPG = input != null && (input.Type == InputType.Tuner ||
                Array.Exists(EPG_DEVICE_CATEGORIES, category => string.Equals(category, input.DeviceCategoryString, StringComparison.OrdinalIgnoreCase)));
            IsEPGAvailable = CurrentInputIsConfigured && HasLineup && CountrySupportsEPG && DeviceCategorySupportsEPG;
        }

        public void Dispose()
        {
            Ixdarel.DeviceOpened -= Ixdarel_SessionChanged;
            Ixdarel.DeviceClosed -= Ixdarel_SessionChanged;
            Ixdarel.VideoLockChanged -= Ixdarel_VideoLockChanged;
            Inputs.InputsLoaded -= Inputs_InputsLoaded;
            Inputs.CurrentInputSwitched -= Inputs_CurrentInputSwitched;
            Inputs.Dispose();
        }

        private static DependencyProperty Register(string name, object defaultValue)
        {
            return DependencyProperty.Register(name, defaultValue.GetType(), typeof(IxdarelXAML), new PropertyMetadata(defaultValue));
        }

        private void Ixdarel_SessionChanged(object sender, RequestCompletedEventArgs eventArgs)
        {
            IsOpened = Ixdarel.Session.IsOpened;
            // The inputs count as loaded for the session they were read over, not after it closes.
            Inputs.IsInputsLoaded &= IsOpened;
        }

        private void Ixdarel_VideoLockChanged(object sender, VideoLockChangeEventArgs eventArgs)
        {
            VideoSignalIsNotAvailable = eventArgs.VideoLockState ? SemiBoolean.__False : SemiBoolean.__True;
        }

        private void Inputs_InputsLoaded(object sender)
        {
            UpdateProperties();
        }

        private void Inputs_CurrentInputSwitched(object sender, InputXAML xinput)
        {
            UpdateProperties();
        }
    }
}
