/*
 * Holds the URL of the configuration service and takes part in settings persistence. After
 * AssignSettingsManager registers it, the manager's load, save and default passes read and write
 * the URL under the GlobalSettings section. The property falls back to the built-in default
 * whenever nothing has been set.
 */
using System.Windows;

namespace ObreVel.Core
{
    public class ConfigSettings
    {
        public const string _DEFAULT_CONFIGSET_URL = "http://services.vendor.example/configurationservices/rest/v1/configuration/product/200.00.US.99";

        #region Public and private fields

        private ObreVel.Managers.SettingsGroup _settings;

        #endregion Public and private fields
        #region Public methods
        
        public void AssignSettingsManager(ObreVel.Managers.SettingsManager settingsManager)
        {
            // Unregistering first releases the old group's handlers, so the three handlers below
            // are attached once, to a new group.
            if (_settings != null)
                _settings.UnRegisterObject(this);

            _settings = settingsManager.RegisterObject(this);
            _settings.CreateDefault += new ObreVel.Managers.SettingsManagerEventHandler(SettingsCreateDefault);
            _settings.Save += new ObreVel.Managers.SettingsManagerEventHandler(SettingsSave);
            _settings.Load += new ObreVel.Managers.SettingsManagerEventHandler(SettingsLoad);
        }
        
        #endregion Public methods
        #region Public properties

        string _configSetUrl;
        public string ConfigSetUrl
        {
            get 
            {
                // Null means the URL was never set, so the default is stored and returned on the
                // first read.
                if (_configSetUrl == null)
                    _configSetUrl = _DEFAULT_CONFIGSET_URL;

                return _configSetUrl; 
            }
            set { _configSetUrl = value; }
        }

        private void SettingsSave(object sender, ObreVel.Managers.Storage storage)
        {
            // Writes under the same section and key that SettingsLoad reads, so the two must stay
            // in step.
            storage.SetNameField("GlobalSettings", "ConfigSetUrl", this.ConfigSetUrl);
        }

        private void SettingsLoad(object sender, ObreVel.Managers.Storage storage)
        {
            this.ConfigSetUrl = storage.GetNameField("GlobalSettings", "ConfigSetUrl", _DEFAULT_CONFIGSET_URL);
        }

        private void SettingsCreateDefault(object sender, ObreVel.Managers.Storage storage)
        {
            this.ConfigSetUrl = _DEFAULT_CONFIGSET_URL;
        }

        #endregion Public properties
    }
}
