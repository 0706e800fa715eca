/*
 * Keeps a settings page's two sets of proxy connection values, streaming and services, validates
 * them, stores them in the default settings object and runs a connection test with a 5000 ms
 * timeout. Dependency properties hold the values, and their change callbacks keep them consistent:
 * one set can mirror the other, and choosing a direct mode clears the proxy fields. Each change
 * raises PropertyChanged for "Error", and the Error getter re-validates, sets IsApplyEnabled and
 * hides the applied notice. A test snapshots the stored settings, applies the page values, waits
 * for the completion event or the timer, and then writes the snapshot back so the test leaves
 * nothing saved.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Web;
using System.Net;
using System.Windows.Input;

using ObreVel.Utilities;


namespace ObreVel.Pages
{
    /// <summary>
    /// Validation goes only through the Error property from IDataErrorInfo, and
    /// INotifyPropertyChanged is used only to announce that Error has changed.
    /// </summary>
    public class PageConnection  : PageBase, IDataErrorInfo, INotifyPropertyChanged
    {       

        #region DependencyProperties

        /// <summary>
        /// The callbacks on the four streaming proxy values copy each new value to its services
        /// counterpart while IsServicesSameProxy is true, then ask for re-validation.
        /// </summary>
        public static DependencyProperty ProxyAddressProperty = DependencyProperty.Register(
                                                                                        "ProxyAddress",
                                                                                        typeof(string),
                                                                                        typeof(PageConnection),
                                                                                        new PropertyMetadata(new PropertyChangedCallback(OnProxyAddressChanged))
                                                                                    );


        public static DependencyProperty ProxyUsernameProperty = DependencyProperty.Register(
                                                                                        "ProxyUsername",
                                                                                        typeof(string),
                                                                                        typeof(PageConnection),
                                                                                         new PropertyMetadata(new PropertyChangedCallback(OnProxyUsernameChanged))
                                                                                    );


        public static DependencyProperty ProxyPasswordProperty = DependencyProperty.Register(
                                                                                        "ProxyPassword",
                                                                                        typeof(string),
                                                                                        typeof(PageConnection),
                                                                                        new PropertyMetadata(new PropertyChangedCallback(OnProxyPasswordChanged))
                                                                                        );


        /// <summary>
        /// A uint port can't hold an empty value, so the Error check reads the port text box's text
        /// instead of this property.
        /// </summary>
        public static DependencyProperty ProxyPortProperty = DependencyProperty.Register(
                                                                                    "ProxyPort",
                                                                                    typeof(uint),
                                                                                    typeof(PageConnection),
                                                                                    new PropertyMetadata(new PropertyChangedCallback(OnProxyPortChanged))
                                                                                 );


        /// <summary>
        /// The four services proxy values only trigger re-validation when they change; they have no
        /// copy-back to the streaming values.
        /// </summary>
        public static DependencyProperty ServicesProxyAddressProperty = DependencyProperty.Register(
                                                                                                "ServicesProxyAddress",
                                                                                                typeof(string),
                                                                                                typeof(PageConnection),
                                                                                                new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged))
                                                                                            );


        public static DependencyProperty ServicesProxyUsernameProperty = DependencyProperty.Register(
                                                                                                "ServicesProxyUsername",
                                                                                                typeof(string),
                                                                                                typeof(PageConnection),
                                                                                                new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged))
                                                                                            );


        public static DependencyProperty ServicesProxyPasswordProperty = DependencyProperty.Register(
                                                                                                "ServicesProxyPassword",
                                                                                                typeof(string),
                                                                                                typeof(PageConnection),
                                                                                                new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged))
                                                                                            );


        public static DependencyProperty ServicesProxyPortProperty = DependencyProperty.Register(
                                                                                            "ServicesProxyPort",
                                                                                            typeof(uint),
                                                                                            typeof(PageConnection),
                                                                                            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged))
                                                                                         );

        /// <summary>
        /// The callback keeps IsProxyConnection as its inverse and clears the streaming proxy
        /// fields when this becomes true.
        /// </summary>
        public static DependencyProperty IsDirectConnectionProperty = DependencyProperty.Register(
                                                                                "IsDirectConnection",
                                                                                typeof(bool),
                                                                                typeof(PageConnection),
                                                                                new PropertyMetadata(new PropertyChangedCallback(DirectConnectionChanged))
                                                                              );


        /// <summary>
        /// Has no callback. DirectConnectionChanged and SetValuesFromDefaultSettings keep it as the
        /// inverse of IsDirectConnection.
        /// </summary>
        public static DependencyProperty IsProxyConnectionProperty = DependencyProperty.Register(
                                                                                "IsProxyConnection",
                                                                                typeof(bool),
                                                                                typeof(PageConnection)
                                                                              );


        /// <summary>
        /// Together with IsServicesProxyConnection and IsServicesSameProxy this picks the services
        /// mode. The callbacks of this property and IsServicesSameProxy clear the other two flags
        /// when they turn true.
        /// </summary>
        public static DependencyProperty IsServicesDirectConnectionProperty = DependencyProperty.Register(
                                                                                "IsServicesDirectConnection",
                                                                                typeof(bool),
                                                                                typeof(PageConnection),
                                                                                new PropertyMetadata(new PropertyChangedCallback(IsServicesDirectConnectionChanged))
                                                                              );


        /// <summary>
        /// Has no callback, so setting it to true does not clear the other two services flags. It
        /// is only cleared by the other two flags' callbacks.
        /// </summary>
        public static DependencyProperty IsServicesProxyConnectionProperty = DependencyProperty.Register(
                                                                                "IsServicesProxyConnection",
                                                                                typeof(bool),
                                                                                typeof(PageConnection)
                                                                              );


        /// <summary>
        /// When this turns true the callback copies all four streaming values into the services
        /// values.
        /// </summary>
        public static DependencyProperty IsServicesSameProxyProperty = DependencyProperty.Register(
                                                                                "IsServicesSameProxy",
                                                                                typeof(bool),
                                                                                typeof(PageConnection),
                                                                                new PropertyMetadata(new PropertyChangedCallback(IsServicesSameProxyChanged))
                                                                              );


        /// <summary>
        /// Starts false. GetError sets it on every validation: true when the fields pass or
        /// validation is off, false on the first error.
        /// </summary>
        public static DependencyProperty IsApplyEnabledProperty = DependencyProperty.Register(
                                                                                "IsApplyEnabled",
                                                                                typeof(bool),
                                                                                typeof(PageConnection),
                                                                                new PropertyMetadata(false)
                                                                              );


        /// <summary>
        /// Cleared while a proxy test runs. The test handlers and RestoreOldSettings set it back to
        /// true.
        /// </summary>
        public static DependencyProperty IsDefaultEnabledProperty = DependencyProperty.Register(
                                                                                "IsDefaultEnabled",
                                                                                typeof(bool),
                                                                                typeof(PageConnection),
                                                                                new PropertyMetadata(true)
                                                                              );

        #endregion

        #region PublicProperties

        public string ProxyAddress
        {
            get { return (string)GetValue(ProxyAddressProperty); }
            set { SetValue(ProxyAddressProperty, value); }
        }

        /// <summary>
        /// WPF runs this callback only when the stored value actually changes, so mirroring an
        /// equal value into ServicesProxyAddress causes no further work.
        /// </summary>
        private static void OnProxyAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
             PageConnection pageConnection = (PageConnection)d;
             if (pageConnection.IsServicesSameProxy == true)
             {
                 pageConnection.ServicesProxyAddress = pageConnection.ProxyAddress;
             }
             pageConnection.RaiseErrorPropertyChanged();
        }


        private static void OnProxyPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PageConnection pageConnection = (PageConnection)d;
            if (pageConnection.IsServicesSameProxy == true)
            {
                pageConnection.ServicesProxyPassword = pageConnection.ProxyPassword;
            }
            pageConnection.RaiseErrorPropertyChanged();
        }


        private static void OnProxyPortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PageConnection pageConnection = (PageConnection)d;
            if (pageConnection.IsServicesSameProxy == true)
            {
                pageConnection.ServicesProxyPort = pageConnection.ProxyPort;
            }
            pageConnection.RaiseErrorPropertyChanged();
        }


        private static void OnProxyUsernameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PageConnection pageConnection = (PageConnection)d;
            if (pageConnection.IsServicesSameProxy == true)
            {
                pageConnection.ServicesProxyUsername = pageConnection.ProxyUsername;
            }
            pageConnection.RaiseErrorPropertyChanged();
        }

        public string ProxyUsername
        {
            get { return (string)GetValue(ProxyUsernameProperty); }
            set { SetValue(ProxyUsernameProperty, value); }
        }

        /// <summary>
        /// While false, GetError skips all checks and reports no error.
        /// SetValuesFromDefaultSettings turns it off while loading stored values.
        /// </summary>
        public bool ValidationEnabled { get; set; }

        public string ProxyPassword
        {
            get { return (string)GetValue(ProxyPasswordProperty); }
            set { SetValue(ProxyPasswordProperty, value); }
        }

        public uint ProxyPort
        {
            get { return (uint)GetValue(ProxyPortProperty); }
            set { SetValue(ProxyPortProperty, value); }
        }

        public string ServicesProxyAddress
        {
            get { return (string)GetValue(ServicesProxyAddressProperty); }
            set { SetValue(ServicesProxyAddressProperty, value); }
        }


        public string ServicesProxyUsername
        {
            get { return (string)GetValue(ServicesProxyUsernameProperty); }
            set { SetValue(ServicesProxyUsernameProperty, value); }
        }

        public string ServicesProxyPassword
        {
            get { return (string)GetValue(ServicesProxyPasswordProperty); }
            set { SetValue(ServicesProxyPasswordProperty, value); }
        }

        public uint ServicesProxyPort
        {
            get { return (uint)GetValue(ServicesProxyPortProperty); }
            set { SetValue(ServicesProxyPortProperty, value); }
        }
        
        public bool IsDirectConnection
        {
            get { return (bool)GetValue(IsDirectConnectionProperty); }
            set { SetValue(IsDirectConnectionProperty, value); }
        }

        public bool IsProxyConnection
        {
            get { return (bool)GetValue(IsProxyConnectionProperty); }
            set { SetValue(IsProxyConnectionProperty, value); }
        }

        public bool IsServicesDirectConnection
        {
            get { return (bool)GetValue(IsServicesDirectConnectionProperty); }
            set { SetValue(IsServicesDirectConnectionProperty, value); }
        }

        public bool IsServicesProxyConnection
        {
            get { return (bool)GetValue(IsServicesProxyConnectionProperty); }
            set { SetValue(IsServicesProxyConnectionProperty, value); }
        }

        public bool IsServicesSameProxy
        {
            get { return (bool)GetValue(IsServicesSameProxyProperty); }
            set { SetValue(IsServicesSameProxyProperty, value); }
        }

        public bool IsApplyEnabled
        {
            get { return (bool)GetValue(IsApplyEnabledProperty); }
            set { SetValue(IsApplyEnabledProperty, value); }
        }

        public bool IsDefaultEnabled
        {
            get { return (bool)GetValue(IsDefaultEnabledProperty); }
            set { SetValue(IsDefaultEnabledProperty, value); }
        }
      
        #endregion
        
        #region TemplateMethods

        /// <summary>
        /// Wires handlers to template parts by name, loads stored values through OnPageEnter and
        /// creates the test timer. The timer must exist before any proxy test or OnPageLeave uses
        /// it.
        /// </summary>
        public override void OnApplyTemplate()
        {
			base.OnApplyTemplate();

            // AddClickHandler is inherited. These three buttons restore defaults, start or cancel
            // a test, and apply the settings.
            AddClickHandler("PART_ButtonOrigSettings", ButtonOriginalSettings_Click);
            AddClickHandler("PART_ButtonTest", ButtonTestProxy_Click);
            AddClickHandler("PART_ConnectionApply", ButtonApply_Click);

            AddTextChangedHandler("PART_TextBoxPortStreaming", TextBox_TextChanged);

            // Both port boxes filter typed characters and re-validate on every text change,
            // because the Error check reads the raw text.
            TextBox txtPortStreaming = GetTemplateChild("PART_TextBoxPortStreaming") as TextBox;
            if (txtPortStreaming != null)
            {
                txtPortStreaming.PreviewTextInput += Port_PreviewTextInput;
                txtPortStreaming.TextChanged += Port_TextChanged;
            }

            TextBox txtPortServices = GetTemplateChild("PART_TextBoxPortServices") as TextBox;
            if (txtPortServices != null)
            {
                txtPortServices.PreviewTextInput += Port_PreviewTextInput;
                txtPortServices.TextChanged += Port_TextChanged;
            }

            // PasswordBox.Password is not a dependency property, so it can't be bound. The two
            // handlers copy typed passwords into the dependency properties by hand.
            servicesPasswdBox = this.GetTemplateChild("PART_TextBoxPasswordServices") as PasswordBox;
            proxyPasswdBox = this.GetTemplateChild("PART_TextBoxPasswordStreaming") as PasswordBox;
            servicesPasswdBox.PasswordChanged += new RoutedEventHandler(servicesPasswdChanged);
            proxyPasswdBox.PasswordChanged += new RoutedEventHandler(proxyPasswdChanged);

        
            _streamingServerAddTextBox = this.GetTemplateChild("PART_TextBoxServerAddStreaming") as TextBox;// get a handle for the PART_TextBoxServerAddStreaming
            _servicesServerAddTextBox = this.GetTemplateChild("PART_TextBoxServerAddServices") as TextBox; //get a handle for the PART_TextBoxServerAddServices
           

            // Moves focus into the streaming address box when it becomes visible and proxy mode is
            // on.
            _streamingServerAddTextBox.IsVisibleChanged += new DependencyPropertyChangedEventHandler(_streamingServerAddTextBox_IsVisibleChanged);
           
            // Runs before IsApplyEnabled is cleared. Loading values can trigger Error reads, and
            // those reads may turn Apply on.
            OnPageEnter();

            IsApplyEnabled = false;
            
            CreateProxyTestTimer();
        }

        /// <summary>
        /// Creates the timer stopped. TestProxy starts it, and its first tick cancels a test that
        /// is still running.
        /// </summary>
        private void CreateProxyTestTimer()
        {
            _TestProxyTimeoutTimer = new DispatcherTimer(DispatcherPriority.Normal);
            _TestProxyTimeoutTimer.Interval = TimeSpan.FromMilliseconds(5000);
            _TestProxyTimeoutTimer.Tick += new EventHandler(CurrentProxyTimer_Elapsed);
        }


        private void _streamingServerAddTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsProxyConnection == true)
            {
                SetFocusedElement("PART_TextBoxServerAddStreaming");
            }
            
        }

        /// <summary>
        /// Copies the typed streaming password into ProxyPassword. While the services set mirrors
        /// the streaming set, it also writes the password into the services box, which fires
        /// servicesPasswdChanged and updates ServicesProxyPassword.
        /// </summary>
        private void proxyPasswdChanged(object sender, RoutedEventArgs e)
        {
            ProxyPassword = proxyPasswdBox.Password;

            if (servicesPasswdBox != null && IsServicesSameProxy == true)
            {
                servicesPasswdBox.Password = proxyPasswdBox.Password;
            }
        }


        /// <summary>
        /// Passes any port text edit on to validation, including edits that leave no valid uint to
        /// bind.
        /// </summary>
        private void Port_TextChanged(object sender, TextChangedEventArgs e)
        {
            RaiseErrorPropertyChanged();
        }

        private void servicesPasswdChanged(object sender, RoutedEventArgs e)
        {
            ServicesProxyPassword = servicesPasswdBox.Password;
        }

        /// <summary>
        /// Returns a message key, or null when the box holds a port from 1 to 65535. Examples: ""
        /// gives error, "0" gives error, "70000" gives error, and "8080" passes.
        /// </summary>
        private string ValidatePortNumber(string textBoxName)
        {
            string strErrMsg = null;
            TextBox txtBoxPort = this.GetTemplateChild(textBoxName) as TextBox;
            uint port = 0;

            // When parsing fails, port stays 0, so non-numeric or overlong text falls into the
            // range check below.
            uint.TryParse(txtBoxPort.Text, out port);

            if (txtBoxPort != null)
            {
                if (txtBoxPort.Text.Length == 0 || (port < 1 || port > 65535))
                {
                    // The key is chosen by box name so the services box gets its own message.
                    // GetError turns the key into text with GetMessage.
                    if ("PART_TextBoxPortServices" == textBoxName)
                        strErrMsg = "PageConnection/EnterValidServicesPort";
                    else
                        strErrMsg = "PageIxdarelInformation/Invalid_Port";
                }
            }
            return strErrMsg;
        }

        /// <summary>
        /// Checks the trimmed address with Uri.CheckHostName and returns a message key only when
        /// the host type is Unknown, such as for an empty or all-space address. Every recognised
        /// host type returns null.
        /// </summary>
        private string ValidateServerName(string serverName)
        {
            string strErrMsg = null;
            
            string shortName = serverName;
            shortName = shortName.Trim();

            switch (Uri.CheckHostName(shortName))
            {
                case UriHostNameType.Unknown:
                    {
                        // The message is picked by comparing the value with ProxyAddress. A
                        // services address equal to ProxyAddress, as happens when the sets are
                        // mirrored, gets the streaming message.
                        if (ProxyAddress == serverName)
                        {
                            strErrMsg = "PageConnection/EnterProxy";
                        }
                        else
                        {
                            strErrMsg = "PageConnection/EnterServicesProxy";
                        }

                        break;
                    }
                case UriHostNameType.Basic:
                case UriHostNameType.Dns:
                case UriHostNameType.IPv4:
                case UriHostNameType.IPv6:
                default:
                    {
                        break;
                    }
            }
            return strErrMsg;
        }


        /// <summary>
        /// Rejects any typed text that is not an integer, and a "0" typed into an empty box, so a
        /// port can't start with zero. For example "a" is blocked, "0" into "" is blocked, and "0"
        /// into "8" is allowed.
        /// </summary>
        private void Port_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int digit;
            TextBox txt = (TextBox)sender;
          
            if (!int.TryParse(e.Text, out digit) || (txt.Text.Length == 0 && e.Text == "0"))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns the found box, or null when the template has no part with that name, and
        /// subscribes only when the box exists.
        /// </summary>
        protected TextBox AddTextChangedHandler(string txtboxName, TextChangedEventHandler handler)
        {
            TextBox txtbox = this.GetTemplateChild(txtboxName) as TextBox;
            if (txtbox != null)
            {
                txtbox.TextChanged += handler;
            }
            return txtbox;
        }
        
        /// <summary>
        /// Only reacts to the streaming port box. Emptying it while the sets are mirrored also
        /// empties the services port box, because empty text gives no uint for the ProxyPort
        /// callback to copy.
        /// </summary>
        private  void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txtbox = (TextBox)sender;

            if (txtbox.Name == "PART_TextBoxPortStreaming")
            {
                if(txtbox.Text == "" && IsServicesSameProxy == true) {
                    TextBox servicesPortTextBox = this.GetTemplateChild("PART_TextBoxPortServices") as TextBox;
                    servicesPortTextBox.Text = "";
                }
            }
        }

        /// <summary>
        /// Order matters. IsProxyConnection is updated first, and clearing the streaming fields
        /// goes through their callbacks, which also clear the mirrored services fields.
        /// </summary>
        private static void DirectConnectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PageConnection pageConnection = (PageConnection)d;
            
            pageConnection.IsProxyConnection = !pageConnection.IsDirectConnection;
           
            if (pageConnection.IsDirectConnection == true)
            {
                // Resets to the same values ButtonOriginalSettings_Click uses: port 80 and empty
                // address, username and password.
                pageConnection.ProxyPort = 80;
                pageConnection.ProxyAddress = ("");
                pageConnection.ProxyUsername = ("");
                pageConnection.ProxyPassword = ("");
                if (pageConnection.proxyPasswdBox != null)
                {
                    pageConnection.proxyPasswdBox.Password = "";
                }
                // Switching services to direct fires IsServicesDirectConnectionChanged, which
                // clears the services fields and sets IsServicesSameProxy to false, so the
                // services values stop following the streaming values.
                if (pageConnection.IsServicesSameProxy == true) 
                {
                    pageConnection.IsServicesDirectConnection = true;
                }
            }

            pageConnection.RaiseErrorPropertyChanged();
        }

        /// <summary>
        /// Only the change to true does any copying. Turning mirroring off leaves the services
        /// values as they were and only re-validates.
        /// </summary>
        private static void IsServicesSameProxyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PageConnection pageConnection = (PageConnection)d;
            if (pageConnection.IsServicesSameProxy == true)
            {
                pageConnection.ServicesProxyPort = pageConnection.ProxyPort;
                pageConnection.ServicesProxyAddress = pageConnection.ProxyAddress;
                pageConnection.ServicesProxyUsername = pageConnection.ProxyUsername;
                pageConnection.ServicesProxyPassword = pageConnection.ProxyPassword;
                if (pageConnection.servicesPasswdBox != null)
                {
                    pageConnection.servicesPasswdBox.Password = pageConnection.ProxyPassword;
                }
                // Clearing both other services flags means GetError skips the separate services
                // checks, because the mirrored values come from the checked streaming set.
                pageConnection.IsServicesDirectConnection = false;
                pageConnection.IsServicesProxyConnection = false;
            }
            pageConnection.RaiseErrorPropertyChanged();
        }

        /// <summary>
        /// Turning direct on for services resets its values to port 80 and empty strings and clears
        /// the other two services flags. Turning it off does nothing except re-validate.
        /// </summary>
        private static void IsServicesDirectConnectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PageConnection pageConnection = (PageConnection)d;
            if (pageConnection.IsServicesDirectConnection == true)
            {
                pageConnection.ServicesProxyPort = 80;
                pageConnection.ServicesProxyAddress = ("");
                pageConnection.ServicesProxyUsername = ("");
                pageConnection.ServicesProxyPassword = ("");
                if (pageConnection.servicesPasswdBox != null)
                {
                    pageConnection.servicesPasswdBox.Password = "";
                }
                pageConnection.IsServicesSameProxy = false;
                pageConnection.IsServicesProxyConnection = false;
            }
            pageConnection.RaiseErrorPropertyChanged();
        }


        /// <summary>
        /// Saves and applies the page values, then shows the applied notice. The next GetError call
        /// hides the notice again.
        /// </summary>
        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            ApplySettings();
            ShowApplyWarnMsg(true);
        }


        #endregion
        
        #region PageBaseOverrides

        /// <summary>
        /// Subscribes focus handlers for the two address boxes, then reloads every field from
        /// stored settings. OnPageLeave unsubscribes the same handlers, so each enter must be
        /// paired with a leave.
        /// </summary>
        public override void OnPageEnter()
        {
            if (_streamingServerAddTextBox != null)
            {
                _streamingServerAddTextBox.IsEnabledChanged += new DependencyPropertyChangedEventHandler(_streamingServerAddTextBox_IsEnabledChanged);
            }
            if (_servicesServerAddTextBox != null)
            {
                _servicesServerAddTextBox.IsEnabledChanged += new DependencyPropertyChangedEventHandler(_servicesServerAddTextBox_IsEnabledChanged);
            }
           
            base.OnPageEnter();
            // Unsaved edits are replaced each time the page is entered.
            SetValuesFromDefaultSettings();

            SetStatus(Messages.GetMessage("PageConnection/ClickTest"));
        }

        /// <summary>
        /// Puts keyboard focus into the services address box as soon as it becomes enabled, so the
        /// user can type straight away.
        /// </summary>
        private void _servicesServerAddTextBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox tBox = (TextBox)sender;
            if (tBox.IsEnabled == true)
            {
                Keyboard.Focus(tBox);
            }
        }

        private void _streamingServerAddTextBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox tBox = (TextBox)sender;
            if (tBox.IsEnabled == true)
            {
                Keyboard.Focus(tBox);
            }
        }


        /// <summary>
        /// Loads stored values into the page. Each assignment can fire change callbacks and Error
        /// re-reads, which is why validation is off until the end.
        /// </summary>
        private void SetValuesFromDefaultSettings()
        {
            ValidationEnabled = false;

            SelleVanSettings playersettings = SelleVanSettings.Default;

            ProxyAddress        = playersettings.ProxyAddress;
            ProxyUsername       = playersettings.ProxyUsername;
            // Stored passwords go through EncDec.Decrypt before display, and ApplySettings writes
            // them back through EncDec.Encrypt.
            ProxyPassword       = EncDec.Decrypt(playersettings.ProxyPassword, "ENCRYPTION_KEY_PLACEHOLDER");
            if(proxyPasswdBox != null)    {
                proxyPasswdBox.Password = ProxyPassword;
            }
            ProxyPort           = playersettings.ProxyPort;
            ServicesProxyPort   = playersettings.ServicesProxyPort;
            ServicesProxyAddress = playersettings.ServicesProxyAddress;
            ServicesProxyUsername = playersettings.ServicesProxyUsername;
            ServicesProxyPassword = EncDec.Decrypt(playersettings.ServicesProxyPassword, "ENCRYPTION_KEY_PLACEHOLDER");
            if (servicesPasswdBox != null)
            {
                servicesPasswdBox.Password = ServicesProxyPassword;
            }
            // The connection flags are set after the values. Their callbacks can clear or copy
            // fields, so the stored flags decide the final state, for example a stored direct
            // connection clears the proxy fields that were just loaded.
            IsDirectConnection = playersettings.IsDirectConnection;
            IsProxyConnection = !IsDirectConnection;
            IsServicesSameProxy = playersettings.IsServicesSameProxy;
            IsServicesProxyConnection = playersettings.IsServicesProxyConnection;
            IsServicesDirectConnection = playersettings.IsServicesDirectConnection;
            // Reset last because Error reads caused by the assignments above may have set it to
            // true.
            IsApplyEnabled = false;
            ValidationEnabled = true;
            IsDefaultEnabled = true;
        }

        /// <summary>
        /// Fills the page with default values, direct for both sets and port 80, but saves nothing.
        /// Apply is enabled so the user can store them.
        /// </summary>
        private void ButtonOriginalSettings_Click(object sender, RoutedEventArgs e)
        {
            ProxyAddress        = "";
            ProxyUsername       = "";
            ProxyPassword       = "";
            ProxyPort           = 80;
            ServicesProxyPort   = 80;
            ServicesProxyAddress = "";
            ServicesProxyUsername = "";
            ServicesProxyPassword = "";
            // The direct-mode callbacks also run here and clear the same fields again.
            // IsServicesSameProxy ends false either way.
            IsDirectConnection  = true;
            IsServicesDirectConnection = true;
            IsServicesSameProxy = false;
            IsServicesProxyConnection = false;
            IsApplyEnabled      = true;
            // Clear streaming and services proxy passwords
            servicesPasswdBox.Password = "";
            proxyPasswdBox.Password = "";
      }

        #region Proxy testing methods

        /// <summary>
        /// The same button starts a test or, while one runs, cancels it. Its label is set by
        /// SetStatus from proxyTestInProgress.
        /// </summary>
        private void ButtonTestProxy_Click(object sender, RoutedEventArgs e)
        {
            if (proxyTestInProgress == false)
            {
                // Saved here and put back by RestoreOldSettings, because ApplySettings below turns
                // Apply off.
                originalIsApplyEnabled = IsApplyEnabled;
                IsDefaultEnabled = false;

                // Reading Error runs a full validation. A failing page shows the message and
                // starts no test.
                if (Error != null && Error.Length > 0)
                {
                    SetStatus(Error);
                    IsDefaultEnabled = true;
                    return;
                }

                // Save the current settings
                SelleVanSettings prevSettings = SelleVanSettings.Default;

                // The stored passwords are snapshotted in their stored, encrypted form and are
                // written back unchanged.
                originalProxyAddress = prevSettings.ProxyAddress;
                originalProxyUsername = prevSettings.ProxyUsername;
                originalProxyPassword = prevSettings.ProxyPassword;
                originalProxyPort = prevSettings.ProxyPort;
                originalIsDirectConnection = prevSettings.IsDirectConnection;

                originalServicesProxyPort = prevSettings.ServicesProxyPort;
                originalServicesProxyAddress = prevSettings.ServicesProxyAddress;
                originalServicesProxyUsername = prevSettings.ServicesProxyUsername;
                originalServicesProxyPassword = prevSettings.ServicesProxyPassword;
                originalIsServicesSameProxy = prevSettings.IsServicesSameProxy;
                originalIsServicesProxyConnection = prevSettings.IsServicesProxyConnection;
                originalIsServicesDirectConnection = prevSettings.IsServicesDirectConnection;

                // Apply the page's current settings to the player
                ApplySettings();
                
                // Set before SetStatus so the button label switches to the cancel text.
                proxyTestInProgress = true;

                string status = Messages.GetMessage("PageConnection/Connecting");
               
                SetStatus(status);
                TestProxy();
            }
            else
            {
                // Cancelling should lead the core to raise TestProxyCompleted with a cancelled
                // status, which TestProxyCompletedHandler reports and then restores the snapshot.
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.CancelProxyTest();
                proxyTestInProgress = false;
            }

            
        }

        /// <summary>
        /// Restarts the timeout, starts the test on the core network settings, then subscribes for
        /// its completion.
        /// </summary>
        private void TestProxy()
        {
            // Cleared so a timeout flag left from an earlier test can't turn this result into a
            // failure.
            testRequestTimeOut = false;
            // Calling Stop before Start resets the full 5000 ms interval even if the timer was
            // still running.
            _TestProxyTimeoutTimer.Stop();
            _TestProxyTimeoutTimer.Start();

            Core.SlingDirectoryXAML.SlingCore.NetworkSettings.TestProxy();
            Core.SlingDirectoryXAML.SlingCore.NetworkSettings.TestProxyCompleted += TestProxyCompletedHandler;
        }

        /// <summary>
        /// Runs once per test, since it stops itself. When the test is still running, it marks the
        /// timeout and cancels, and the completion handler then reports a failure.
        /// </summary>
        private void CurrentProxyTimer_Elapsed(object sender, EventArgs e)
        {
            _TestProxyTimeoutTimer.Stop();
            if (proxyTestInProgress == true)
            {
                testRequestTimeOut = true;
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.CancelProxyTest();
            }

        }

        /// <summary>
        /// Unsubscribes first so each test's handler runs at most once. Success is checked first. A
        /// timeout-driven cancel reports failure rather than cancellation, a user cancel reports
        /// cancelled, and any other status reports failure. The stored settings are then always
        /// restored.
        /// </summary>
        public void TestProxyCompletedHandler(object sender, SlingSDK.Requests.RequestCompletedEventArgs eventArgs)
        {
            Core.SlingDirectoryXAML.SlingCore.NetworkSettings.TestProxyCompleted -= TestProxyCompletedHandler;

            if (eventArgs.Status == SlingSDK.Requests.RequestCompletionStatus.Success)
            {
                ShowTestErrorSuccessInUI(Utilities.Messages.GetMessage("PageConnection/TestPassed"));
            }
            else if (testRequestTimeOut == true)
            {
                testRequestTimeOut = false;
                ShowTestErrorSuccessInUI(Utilities.Messages.GetMessage("PageConnection/TestFailed"));
            }
            else if (eventArgs.Status == SlingSDK.Requests.RequestCompletionStatus.Cancelled)
            {
                ShowTestErrorSuccessInUI(Utilities.Messages.GetMessage("PageConnection/Cancelled"));
            }
            else
            {
                ShowTestErrorSuccessInUI(Utilities.Messages.GetMessage("PageConnection/TestFailed"));
            }

            RestoreOldSettings();
        }

        #endregion TestProxyMethods
        /// <summary>
        /// Matches SetStatus so it can be queued on the dispatcher.
        /// </summary>
        public delegate void SetStatusTextDelegate(string message);
        /// <summary>
        /// Clears the in-progress flag before queuing SetStatus at Background priority on the
        /// page's dispatcher, so the status and the button label are updated on that thread and the
        /// label shows the test text again.
        /// </summary>
        private void ShowTestErrorSuccessInUI(string error)
        {
            proxyTestInProgress = false;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new SetStatusTextDelegate(SetStatus), error);
        }

        /// <summary>
        /// Removes the focus handlers added in OnPageEnter and stops the timer. A test that is
        /// still running is cancelled and unsubscribed here, so its completion is never handled,
        /// and the snapshot is restored directly.
        /// </summary>
        public override void OnPageLeave()
        {
            base.OnPageLeave();
            if (_streamingServerAddTextBox != null)
            {
                _streamingServerAddTextBox.IsEnabledChanged -= new DependencyPropertyChangedEventHandler(_streamingServerAddTextBox_IsEnabledChanged);
            }
            if (_servicesServerAddTextBox != null)
            {
                _servicesServerAddTextBox.IsEnabledChanged -= new DependencyPropertyChangedEventHandler(_servicesServerAddTextBox_IsEnabledChanged);
            }
            if (_TestProxyTimeoutTimer.IsEnabled == true)
            {
                _TestProxyTimeoutTimer.Stop();
            }
            if (proxyTestInProgress == true) 
            {
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.CancelProxyTest();
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.TestProxyCompleted -= TestProxyCompletedHandler;
                proxyTestInProgress = false;
                RestoreOldSettings();
            }
        }


        /// <summary>
        /// Looks up the status text and test button on each call. Either part may be missing, and
        /// each is then skipped.
        /// </summary>
        private void SetStatus(string text)
        {
            TextBlock statusText = this.GetTemplateChild("PART_TextBlockTestProxy") as TextBlock;
            if (statusText != null)
            {
                statusText.Text = text;
            }
            Button ButtonTest = this.GetTemplateChild("PART_ButtonTest") as Button;

            if(ButtonTest != null)
            {
                if (proxyTestInProgress == true)
                {
                    ButtonTest.Content = Messages.GetMessage("PageConnection/CancelTest");
                }
                else
                {
                    ButtonTest.Content = Messages.GetMessage("PageConnection/Test");
                }
            }
        }


        /// <summary>
        /// Writes the snapshot from ButtonTestProxy_Click back to the default settings, then pushes
        /// the streaming proxy values to the core network settings. Only the streaming set goes to
        /// the core: port, address, user and decrypted password, or port 80 and empty strings when
        /// direct.
        /// </summary>
        private void RestoreOldSettings()
        {
            // Restore old values
            SelleVanSettings prevSettings = SelleVanSettings.Default;

            prevSettings.ProxyAddress = originalProxyAddress;
            prevSettings.ProxyUsername = originalProxyUsername;
            prevSettings.ProxyPassword = originalProxyPassword;
            prevSettings.ProxyPort = originalProxyPort;
            prevSettings.IsDirectConnection = originalIsDirectConnection;

            prevSettings.ServicesProxyPort = originalServicesProxyPort;
            prevSettings.ServicesProxyAddress = originalServicesProxyAddress;
            prevSettings.ServicesProxyUsername = originalServicesProxyUsername;
            prevSettings.ServicesProxyPassword = originalServicesProxyPassword;
            prevSettings.IsServicesSameProxy = originalIsServicesSameProxy;
            prevSettings.IsServicesProxyConnection = originalIsServicesProxyConnection;
            prevSettings.IsServicesDirectConnection = originalIsServicesDirectConnection;

            if (originalIsDirectConnection)
            {
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ConnectionType = SlingSDK.Core.SlingCore.NetworkConnectionType.Direct;
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.Port = 80;
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.ServerURL = "";
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.UserID = "";
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.Password = "";
            }
            else
            {
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ConnectionType = SlingSDK.Core.SlingCore.NetworkConnectionType.Proxy;
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.Port = prevSettings.ProxyPort;
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.ServerURL = prevSettings.ProxyAddress;
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.UserID = prevSettings.ProxyUsername;
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.Password = EncDec.Decrypt(prevSettings.ProxyPassword, "ENCRYPTION_KEY_PLACEHOLDER");
            }

            // Restores Apply to its state before the test and re-enables the defaults button,
            // which the test had disabled.
            IsApplyEnabled      = originalIsApplyEnabled;
            IsDefaultEnabled    = true;
        }

        /// <summary>
        /// Stores every page value in the default settings, encrypting both passwords, and
        /// configures the core connection from the streaming values only. The services values are
        /// only stored.
        /// </summary>
        private void ApplySettings()
        {
            SelleVanSettings settings = SelleVanSettings.Default;

            settings.ProxyAddress = ProxyAddress;
            settings.ProxyUsername = ProxyUsername;
            // The stored form is encrypted, so below the core gets EncDec.Decrypt of the stored
            // value and not ProxyPassword itself.
            settings.ProxyPassword = EncDec.Encrypt(ProxyPassword, "ENCRYPTION_KEY_PLACEHOLDER");
            settings.ProxyPort = ProxyPort;
            settings.IsDirectConnection = IsDirectConnection;

            settings.ServicesProxyPort = ServicesProxyPort;
            settings.ServicesProxyAddress = ServicesProxyAddress;
            settings.ServicesProxyUsername = ServicesProxyUsername;
            settings.ServicesProxyPassword = EncDec.Encrypt(ServicesProxyPassword, "ENCRYPTION_KEY_PLACEHOLDER");
            settings.IsServicesSameProxy = IsServicesSameProxy;
            settings.IsServicesProxyConnection = IsServicesProxyConnection;
            settings.IsServicesDirectConnection = IsServicesDirectConnection;

            if (IsDirectConnection)
            {
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ConnectionType = SlingSDK.Core.SlingCore.NetworkConnectionType.Direct;
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.Port = 80;
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.ServerURL = "";
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.UserID = "";
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.Password = "";

            }
            else
            {
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ConnectionType = SlingSDK.Core.SlingCore.NetworkConnectionType.Proxy;
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.Port = settings.ProxyPort;
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.ServerURL = settings.ProxyAddress;
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.UserID = settings.ProxyUsername;
                Core.SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.Password = EncDec.Decrypt(settings.ProxyPassword, "ENCRYPTION_KEY_PLACEHOLDER");
            }

            // Once stored, there is nothing left to apply until a change re-validates and sets
            // this to true again.
            IsApplyEnabled = false;

        }
        #endregion PageBaseOverrides
        
        #region IDataErrorInfo
        
        /// <summary>
        /// Each read runs GetError, which changes the page: it hides the applied notice and sets
        /// IsApplyEnabled.
        /// </summary>
        public string Error
        {
            get { return GetError(); }
        }

        /// <summary>
        /// Always returns null, so no single field is ever flagged and all validation is reported
        /// through Error.
        /// </summary>
        public string this[string name]
        {
            get { return null; }
        }

        /// <summary>
        /// Shows or collapses the applied notice, and does nothing when the template has no such
        /// part.
        /// </summary>
        private void ShowApplyWarnMsg(bool bShow)
        {
            System.Windows.Controls.TextBlock txtBlckApplyWarn = this.GetTemplateChild("PART_AppliedWarnMessage") as TextBlock;
            if (txtBlckApplyWarn != null)
            {
                if (bShow == true)
                {
                    txtBlckApplyWarn.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtBlckApplyWarn.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        
        /// <summary>
        /// Checks the streaming proxy and then the services proxy, each only in proxy mode,
        /// checking the address before the port. It returns the first message found, or an empty
        /// string. Mirrored or direct services settings are never checked separately.
        /// </summary>
        private string GetError()
        {
            string strErrMsg = null;
            // Any re-validation, after any edit, hides the notice shown by ButtonApply_Click.
            ShowApplyWarnMsg(false);

            if (ValidationEnabled == true)
            {

                if (IsProxyConnection == true)
                {
                    strErrMsg = ValidateServerName(ProxyAddress);

                    if (strErrMsg != null)
                    {
                        IsApplyEnabled = false;
                        return GetMessage(strErrMsg);
                    }

                    strErrMsg = ValidatePortNumber("PART_TextBoxPortStreaming");
                    if (strErrMsg != null)
                    {
                        IsApplyEnabled = false;
                        return GetMessage(strErrMsg);
                    }
                }

                if (IsServicesProxyConnection == true)
                {
                    strErrMsg = ValidateServerName(ServicesProxyAddress);

                    if (strErrMsg != null)
                    {
                        IsApplyEnabled = false;
                        return GetMessage(strErrMsg);
                    }

                    strErrMsg = ValidatePortNumber("PART_TextBoxPortServices");
                    if (strErrMsg != null)
                    {
                        IsApplyEnabled = false;
                        return GetMessage(strErrMsg);
                    }
                }
            } // if

            // Reached both when all checks pass and when validation is off, so loading values can
            // enable Apply until SetValuesFromDefaultSettings resets it.
            IsApplyEnabled = true;
            return "";
        }
        #endregion IDataErrorInfo

        #region INotifyPropertyChanged
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shared change callback for the services values. It only asks for re-validation.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PageConnection pageConnection = (PageConnection)d;
            pageConnection.RaiseErrorPropertyChanged();
        }
        /// <summary>
        /// Raises only "Error". Bindings then re-read Error, which runs GetError again.
        /// </summary>
        private void RaiseErrorPropertyChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Error"));
            }
        }
        #endregion INotifyPropertyChanged
       
        /// <summary>
        /// These snapshot fields are filled by ButtonTestProxy_Click and read only by
        /// RestoreOldSettings.
        /// </summary>
        private uint originalProxyPort = 1;
        private uint originalServicesProxyPort = 1;
        /// <summary>
        /// Taken from the template in OnApplyTemplate. Until then these are null, which the change
        /// callbacks check for.
        /// </summary>
        private PasswordBox servicesPasswdBox;
        private PasswordBox proxyPasswdBox;
        private TextBox _streamingServerAddTextBox;
        private TextBox _servicesServerAddTextBox;
        //test proxy members
        private bool proxyTestInProgress;
        /// <summary>
        /// Created in CreateProxyTestTimer. Started and stopped by TestProxy, its own tick and
        /// OnPageLeave.
        /// </summary>
        private DispatcherTimer _TestProxyTimeoutTimer;
        private string originalProxyAddress;
        private string originalProxyUsername;
        private string originalProxyPassword;
        private bool originalIsDirectConnection;
        private string originalServicesProxyAddress;
        private string originalServicesProxyUsername;
        private string originalServicesProxyPassword;
        private bool originalIsServicesSameProxy;
        private bool originalIsServicesProxyConnection;
        private bool originalIsServicesDirectConnection;
        private bool originalIsApplyEnabled;
        /// <summary>
        /// Set only by a timer tick during a running test, so the completion handler can tell a
        /// timeout-driven cancel from a user cancel.
        /// </summary>
        private bool testRequestTimeOut;
    }
}
