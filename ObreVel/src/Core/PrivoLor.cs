/*
 * The member's account (App resource "PrivoLor"): the login through the account service, the
 * session ticket and member id that the service calls carry, and the member's device records
 * with the device credentials stored in them. The member who was logged in at the last exit logs
 * in again when the settings are loaded (section PrivoLor, the password encrypted as the other
 * stored passwords are). A device record changed while no member is logged in, or refused by the
 * service, is kept here and sent by SaveIxdareles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using ObreVel.Managers;
using ObreVel.Utilities;
using ObreVel.ZenlaTor;
using SlingSDK.Core;

namespace ObreVel.Core
{
    public class PrivoLor : DependencyObject
    {
        private const string PASSWORD_KEY = "ENCRYPTION_KEY_PLACEHOLDER";

        private readonly ObservableCollection<IxdarelInfo> _ixdareles = new ObservableCollection<IxdarelInfo>();

        /// <summary>
        /// Records of _ixdareles that the service does not have as they are now.
        /// </summary>
        private readonly List<IxdarelInfo> _unsaved = new List<IxdarelInfo>();

        private SettingsGroup _settings;

        /// <summary>
        /// Raised when Login has finished, logged in or not.
        /// </summary>
        public event EventHandler LoginComplete;

        public string SessionId { get; set; }

        public string UserId { get; set; }

        public bool UserIsLoggedIn { get; private set; }

        public string AccountUserName { get; set; }

        public string AccountPassword { get; set; }

        /// <summary>
        /// The member's device records (with their stored credentials), and the records saved
        /// while no member is logged in.
        /// </summary>
        public ObservableCollection<IxdarelInfo> Ixdareles
        {
            get { return _ixdareles; }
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

        /// <summary>
        /// Logs the member in through the account service; an empty user logs out.
        /// </summary>
        public void Login(string user, string password)
        {
            AccountUserName = user;
            AccountPassword = password;

            if (string.IsNullOrEmpty(user))
            {
                // as a login that finds no member
                ProcessLoginResult(new LogInResult(ResultCode.UserNotFound, null));
            }
            else
            {
                ProcessLoginResult(Accounts().Login(user, password, true));
            }

            if (LoginComplete != null)
                LoginComplete(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes the session of a login's result and, when logged in, fetches the member's device
        /// records. Returns the code of the login, or of the fetch after a login.
        /// </summary>
        public int ProcessLoginResult(LogInResult result)
        {
            int errorCode = result.ErrorCode;
            UserIsLoggedIn = (errorCode == ResultCode.Ok);
            SessionId = UserIsLoggedIn ? result.Data.Ticket : null;
            UserId = UserIsLoggedIn ? result.Data.Identity : null;

            _ixdareles.Clear();
            if (UserIsLoggedIn)
            {
                GetIxdarelesResult ixdareles = Accounts().GetUserIxdareles(UserId, SessionId);
                foreach (IxdarelInfo info in ixdareles.Data)
                {
                    _ixdareles.Add(info);
                }
                errorCode = ixdareles.ErrorCode;
            }

            // Records not yet saved replace the member's records of their devices.
            foreach (IxdarelInfo unsaved in _unsaved)
            {
                IxdarelInfo known = GetIxdarelInfo(unsaved.FinderId);
                unsaved.Id = (known != null) ? known.Id : null;
                _ixdareles.Remove(known);
                _ixdareles.Add(unsaved);
            }

            return errorCode;
        }

        /// <summary>
        /// The member's record of the device, by finder id; null when the account has none.
        /// </summary>
        public IxdarelInfo GetIxdarelInfo(IxdarelXAML ixdarel)
        {
            return GetIxdarelInfo(ixdarel.FinderID);
        }

        /// <summary>
        /// Writes the device's name, address and session credentials into its record, and the
        /// record to the service when a member is logged in.
        /// </summary>
        public void UpdateIxdarelInfo(IxdarelXAML ixdarel)
        {
            IxdarelInfo info = GetIxdarelInfo(ixdarel);
            if (info == null)
            {
                info = new IxdarelInfo();
                _ixdareles.Add(info);
            }

            Ixdarel device = ixdarel.Ixdarel;
            IxdarelSession session = device.Session;
            info.FinderId = ixdarel.FinderID;
            info.Name = device.Alias;
            info.Username = IxdarelSession.ConvertUserAccountTypeToName(session.UserAccountType);
            info.Password = session.UserPassword;
            info.UseAddress = session.UseDirectConnection;
            info.IPAddress = session.DirectIpAddress;
            info.Port = session.DirectPort;
            info.LastIPAddress = device.LanIPAddress;
            info.LastPort = device.LanPort;
            info.ProductId = DataHelpers.ParseInt(device.ProductIdString);

            if (!_unsaved.Contains(info))
                _unsaved.Add(info);
            if (UserIsLoggedIn)
                SaveIxdarelInfo(info);
        }

        /// <summary>
        /// Drops the device's record, and deletes it on the service when a member is logged in.
        /// </summary>
        public void RemoveIxdarelInfo(IxdarelXAML ixdarel)
        {
            IxdarelInfo info = GetIxdarelInfo(ixdarel);
            if (info == null)
                return;

            _ixdareles.Remove(info);
            _unsaved.Remove(info);
            if (UserIsLoggedIn && !string.IsNullOrEmpty(info.Id))
                Accounts().DeleteIxdarel(UserId, SessionId, info.Id);
        }

        /// <summary>
        /// Sends the records that the service does not have yet; called on exit.
        /// </summary>
        public void SaveIxdareles()
        {
            if (UserIsLoggedIn)
            {
                foreach (IxdarelInfo info in _unsaved.ToArray())
                {
                    SaveIxdarelInfo(info);
                }
            }
        }

        private IxdarelInfo GetIxdarelInfo(string finderId)
        {
            foreach (IxdarelInfo info in _ixdareles)
            {
                if (info.FinderId == finderId)
                    return info;
            }
            return null;
        }

        /// <summary>
        /// Creates the record on the service, or updates it when it has the service's id; a new
        /// record gets its id from the member's list.
        /// </summary>
        private void SaveIxdarelInfo(IxdarelInfo info)
        {
            AccountManagerRest accounts = Accounts();
            bool isNew = string.IsNullOrEmpty(info.Id);
            int errorCode = isNew ? accounts.CreateIxdarel(UserId, SessionId, info) : accounts.UpdateIxdarel(UserId, SessionId, info);
            if (errorCode == ResultCode.Ok)
            {
                _unsaved.Remove(info);
                if (isNew)
                {
                    foreach (IxdarelInfo listed in accounts.GetUserIxdareles(UserId, SessionId).Data)
                    {
                        if (listed.FinderId == info.FinderId)
                            info.Id = listed.Id;
                    }
                }
            }
        }

        /// <summary>
        /// The account service at the address of the ConfigSet resource.
        /// </summary>
        private static AccountManagerRest Accounts()
        {
            AccountManagerRest accounts = new AccountManagerRest();
            ConfigSet config = Application.Current.TryFindResource("ConfigSet") as ConfigSet;
            if (config != null)
            {
                accounts.Url = config.BaseUrl;
            }
            return accounts;
        }

        private void SettingsSave(object sender, Storage storage)
        {
            // Only a logged-in member is logged in again at the next start.
            storage.SetNameField(FieldsName.PrivoLorSettings, FieldsName.PrivoLorUser, UserIsLoggedIn ? AccountUserName : "");
            storage.SetNameField(FieldsName.PrivoLorSettings, FieldsName.PrivoLorPassword, UserIsLoggedIn ? EncDec.Encrypt(AccountPassword, PASSWORD_KEY) : "");
        }

        private void SettingsLoad(object sender, Storage storage)
        {
            string user = storage.GetNameField(FieldsName.PrivoLorSettings, FieldsName.PrivoLorUser, "");
            string password = EncDec.Decrypt(storage.GetNameField(FieldsName.PrivoLorSettings, FieldsName.PrivoLorPassword, ""), PASSWORD_KEY);
            Login(user, password);
        }

        private void SettingsCreateDefault(object sender, Storage storage)
        {
            AccountUserName = "";
            AccountPassword = "";
        }
    }
}
