/*
 * The setup wizard: it shows the setup-assistant web page, at the address that the config set
 * names (SetupAssistant/setupassistant) unless the settings name another server
 * (SetupWizardSettings/SetupWizardServer), in a web browser. The page reads the wizard's startup
 * context (mode, session, device finder id or address and port, device password) and reports
 * back through SetupWizardExternals, the browser's script object; the wizard raises what it
 * reports. Each mode setter loads the page anew; the pages set the rest of the context right
 * after it, before the page has loaded.
 */
using System;
using System.Windows;
using System.Windows.Forms.Integration;
using ObreVel.Core;
using ObreVel.Managers;
using ObreVel.Utilities;
using ObreVel.Views.SetupWizard;

namespace ObreVel.Pages
{
    public enum SetupWizardMode
    {
        Standard,
        Reconfiguration,
        FirstTimeConfiguration,
        Authorization
    }

    public delegate void UpdateIxdarelEventHandler(SetupWizard sender, string ixdarelId, string finderId, string name, string countryId, string username, string password);

    public class SetupWizard
    {
        private readonly SetupWizardExternals _externals;
        /// <summary>
        /// Holds the browser while there is one.
        /// </summary>
        private readonly System.Windows.Forms.Panel _area = new System.Windows.Forms.Panel();
        private SetupWizardBrowser _browser;
        private SettingsGroup _settings;
        private string _server = "";

        public SetupWizard()
        {
            _externals = new SetupWizardExternals(this);
            CanBeClosed = true;
        }

        /// <summary>
        /// The page has set up a device: its record in the account, finder id, name, country and
        /// the account and password to open it with.
        /// </summary>
        public event UpdateIxdarelEventHandler UpdateIxdarel;

        public event EventHandler AuthorizationComplete;

        /// <summary>
        /// The page is done, or the wizard was cancelled.
        /// </summary>
        public event EventHandler CloseDialogEvent;

        /// <summary>
        /// False while the page is at work that closing would break.
        /// </summary>
        public bool CanBeClosed { get; set; }

        /// <summary>
        /// An element that shows the page.
        /// </summary>
        public UIElement GetWizard
        {
            get
            {
                WindowsFormsHost host = new WindowsFormsHost();
                host.Child = _area;
                return host;
            }
        }

        public SetupWizardExternals GetStartupContext()
        {
            return _externals;
        }

        public void SetMode(SetupWizardMode mode)
        {
            _externals.Mode = mode.ToString();

            if (_browser == null)
            {
                _browser = new SetupWizardBrowser();
                _browser.Dock = System.Windows.Forms.DockStyle.Fill;
                _browser.ObjectForScripting = _externals;
                _browser.NavigateError += new EventHandler<WebBrowserNavigateErrorEventArgs>(Browser_NavigateError);
                _area.Controls.Add(_browser);
            }
            _browser.Navigate(GetAddress());
        }

        public void SetSessionId(string sessionId)
        {
            _externals.SessionId = sessionId;
        }

        public void SetFinderId(string finderId)
        {
            _externals.FinderId = finderId;
        }

        public void SetPassword(string password)
        {
            _externals.Password = password;
        }

        public void SetIPAddress(string ipAddress)
        {
            _externals.IpAddress = ipAddress;
        }

        public void SetPort(int port)
        {
            _externals.PortNumber = port;
        }

        /// <summary>
        /// Tells the page to undo its work (its script's cancelWizard, when it has one) and
        /// closes the dialog.
        /// </summary>
        public void CancelWizard()
        {
            if (_browser != null && _browser.Document != null)
                _browser.Document.InvokeScript("cancelWizard");

            CanBeClosed = true;
            OnCloseDialog();
        }

        public void DisposeWebBrowser()
        {
            if (_browser != null)
            {
                _browser.Dispose();
                _browser = null;
            }
        }

        public void AssignSettingsManager(SettingsManager settingsManager)
        {
            if (_settings != null)
                _settings.UnRegisterObject(this);

            _settings = settingsManager.RegisterObject(this);
            _settings.CreateDefault += new SettingsManagerEventHandler(SettingsCreateDefault);
            _settings.Save += new SettingsManagerEventHandler(SettingsSave);
            _settings.Load += new SettingsManagerEventHandler(SettingsLoad);
        }

        internal void OnUpdateIxdarel(string ixdarelId, string finderId, string name, string countryId, string username, string password)
        {
            if (UpdateIxdarel != null)
                UpdateIxdarel(this, ixdarelId, finderId, name, countryId, username, password);
        }

        internal void OnAuthorizationComplete()
        {
            if (AuthorizationComplete != null)
                AuthorizationComplete(this, EventArgs.Empty);
        }

        internal void OnCloseDialog()
        {
            if (CloseDialogEvent != null)
                CloseDialogEvent(this, EventArgs.Empty);
        }

        private string GetAddress()
        {
            ConfigSet config = Application.Current.TryFindResource("ConfigSet") as ConfigSet;
            if (_server == "" && config != null)
                return config.SetupAssistant;
            return _server;
        }

        /// <summary>
        /// The page cannot be had: nothing is at work, so the wizard can be closed.
        /// </summary>
        private void Browser_NavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            Utils.TraceInformation("Setup wizard: {0} not loaded ({1})", e.Url, e.StatusCode);
            CanBeClosed = true;
        }

        private void SettingsSave(object sender, Storage storage)
        {
            storage.SetNameField(FieldsName.SetupWizardSettings, FieldsName.SetupWizardServer, _server);
        }

        private void SettingsLoad(object sender, Storage storage)
        {
            _server = storage.GetNameField(FieldsName.SetupWizardSettings, FieldsName.SetupWizardServer, "");
        }

        private void SettingsCreateDefault(object sender, Storage storage)
        {
            _server = "";
        }
    }
}
