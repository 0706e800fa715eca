/*
 * The on-screen remote control of the current input. Setting DeviceId shows the remote installed
 * for that device, <LocalAppPath>\Remotes\<DeviceId>.spr (what SkinGenerator installs): the
 * package becomes the current one (CurrPackage, Globals.CurrentRemoteSprPath) that
 * RemoteBitmapExtractor reads the button images from, and its Skin.xaml, a ResourceDictionary
 * whose RemoteControl style sets the size and the template of RemoteButtons, styles the control.
 * Without an installed remote the control is empty and its native size is 0. A click on a button
 * raises RemoteEvent with the button's IR code and id; keyboard shortcuts and the channel display
 * go through the same buttons.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using ObreVel.Core;
using ObreVel.Global;
using ObreVel.Utilities;

namespace ObreVel.Controls
{
    public delegate void RemoteEventHandler(object sender, RemoteEventArgs e);

    /// <summary>
    /// A UserControl, since the generated skin's template targets UserControl.
    /// </summary>
    public partial class RemoteControl : UserControl
    {
        /// <summary>
        /// The button whose text shows the current channel number.
        /// </summary>
        private const string ID_CTRL_CHANNEL_NUMBER = "id.remote.channel.number";

        private string _deviceId = "";
        private readonly List<RemoteButton> _buttons = new List<RemoteButton>();
        private readonly RemotesListObserver _remotes = new RemotesListObserver();

        public RemoteControl()
        {
            InitiateDownloadRequest = true;
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(RemoteButton_Click));
        }

        public event RemoteEventHandler RemoteEvent;

        /// <summary>
        /// The SDK's remote database folder and the password of its files, given by the page.
        /// </summary>
        public string RemotesFolder { get; set; }

        public string DecryptionPassword { get; set; }

        /// <summary>
        /// While true, the page asks for a download of the remote whenever it sets up the remote.
        /// </summary>
        public bool InitiateDownloadRequest { get; set; }

        /// <summary>
        /// The size the skin gives the remote; 0 when no remote is shown.
        /// </summary>
        public double NativeWidth { get; private set; }

        public double NativeHeight { get; private set; }

        /// <summary>
        /// The file names of the installed remotes, to choose from.
        /// </summary>
        public RemotesListObserver Remotes
        {
            get { return _remotes; }
        }

        public string DeviceId
        {
            get { return _deviceId; }
            set
            {
                _deviceId = value;
                _remotes.Clear();
                string folder = Utils.Instance.LocalAppPath + "\\Remotes";
                if (Directory.Exists(folder))
                {
                    foreach (string package in Directory.GetFiles(folder, "*.spr"))
                    {
                        _remotes.Add(Path.GetFileName(package));
                    }
                }
                LoadRemote(value + ".spr");
            }
        }

        /// <summary>
        /// Shows the installed remote package of that file name, or nothing when it is missing.
        /// </summary>
        private void LoadRemote(string remoteSprName)
        {
            _buttons.Clear();
            NativeWidth = 0;
            NativeHeight = 0;
            Style = null;
            Resources = new ResourceDictionary();

            string package = Utils.Instance.LocalAppPath + "\\Remotes\\" + remoteSprName;
            if (!File.Exists(package))
            {
                return;
            }
            Globals.CurrentRemoteSprPath = remoteSprName;
            Uri skinUri = new Uri("/" + Path.GetFileNameWithoutExtension(remoteSprName) + "/" + RemoteDwnldConstants.Skin_FileName, UriKind.Relative);
            Stream skin = PackageUtils.GetStreamFromPackage(package, skinUri, true);
            if (skin == null)
            {
                return;
            }
            ResourceDictionary dictionary = (ResourceDictionary)XamlReader.Load(skin);
            Style style = (Style)dictionary[typeof(RemoteControl)];
            foreach (SetterBase setterBase in style.Setters)
            {
                Setter setter = setterBase as Setter;
                if (setter != null && setter.Property == WidthProperty)
                {
                    NativeWidth = Convert.ToDouble(setter.Value, CultureInfo.InvariantCulture);
                }
                if (setter != null && setter.Property == HeightProperty)
                {
                    NativeHeight = Convert.ToDouble(setter.Value, CultureInfo.InvariantCulture);
                }
            }
            Resources = dictionary;
            Style = style;
            // The images are read from the current package while the template is built.
            ApplyTemplate();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _buttons.Clear();
            if (VisualTreeHelper.GetChildrenCount(this) > 0)
            {
                CollectButtons(VisualTreeHelper.GetChild(this, 0));
            }
        }

        private void CollectButtons(DependencyObject element)
        {
            RemoteButton button = element as RemoteButton;
            if (button != null)
            {
                _buttons.Add(button);
                return;
            }
            foreach (object child in LogicalTreeHelper.GetChildren(element))
            {
                if (child is DependencyObject)
                {
                    CollectButtons((DependencyObject)child);
                }
            }
        }

        private RemoteButton FindButton(string buttonId)
        {
            return _buttons.Find(delegate(RemoteButton button) { return button.Id == buttonId; });
        }

        /// <summary>
        /// Finds the button with that keyboard shortcut ("Ctrl+P", "Up", "5") and gives its id.
        /// </summary>
        public bool LookForShortCut(string shortcut, ref string buttonId)
        {
            RemoteButton found = _buttons.Find(delegate(RemoteButton button) { return string.Equals(button.ShortCut, shortcut, StringComparison.OrdinalIgnoreCase); });
            if (found == null)
            {
                return false;
            }
            buttonId = found.Id;
            return true;
        }

        /// <summary>
        /// The IR code the button sends, its RemoteCommand; 0 when there is no such button.
        /// </summary>
        public int GetIRCodeForButtonId(string buttonId)
        {
            RemoteButton button = FindButton(buttonId);
            return button == null ? 0 : DataHelpers.ParseInt(button.RemoteCommand);
        }

        public void SetChannelNumber(string channelNumber)
        {
            RemoteButton display = FindButton(ID_CTRL_CHANNEL_NUMBER);
            if (display != null)
            {
                display.Text = channelNumber;
            }
        }

        /// <summary>
        /// Shows 7 for (7, -1) and 7.2 for (7, 2).
        /// </summary>
        public void SetChannelNumber(int channelNumber, int channelNumberMinor)
        {
            SetChannelNumber(channelNumberMinor < 0 ? channelNumber.ToString(CultureInfo.InvariantCulture)
                : channelNumber.ToString(CultureInfo.InvariantCulture) + "." + channelNumberMinor.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A brush that paints what the remote shows, for the 3D view of it.
        /// </summary>
        public Brush GetRemoteImageBrush()
        {
            return new VisualBrush(this);
        }

        private void RemoteButton_Click(object sender, RoutedEventArgs e)
        {
            RemoteButton button = e.OriginalSource as RemoteButton;
            if (button != null && RemoteEvent != null)
            {
                RemoteEvent(this, new RemoteEventArgs(GetIRCodeForButtonId(button.Id), button.Id));
            }
        }
    }
}
