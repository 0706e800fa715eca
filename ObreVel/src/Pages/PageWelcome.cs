/*
 * The welcome page of the player screen, shown at start while welcomePageSettings.ShowWelcomePage
 * is on (PART_CheckBoxDontShowAgain turns it off). Its buttons open the player (hiding the page and
 * raising Exit), the device directory (PART_PageIxdarelDirectory, asked of the screen) or the
 * account creation page, and switch to the red or the blue skin.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using ObreVel.Core;
using ObreVel.Managers;
using ObreVel.Utilities;

namespace ObreVel.Pages
{
    public class PageWelcome : PageBase
    {
        /// <summary>
        /// Static, so one setting is shared by every welcome page and can be reached without one;
        /// it is only stored if something calls AssignSettingsManager on it.
        /// </summary>
        public static WelcomePageSettings welcomePageSettings = new WelcomePageSettings();

        /// <summary>
        /// Kept so that OnPageEnter can bring the box back in line with the setting.
        /// </summary>
        private ToggleButton _dontShowAgain;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            AddClickHandler("PART_ButtonOpenPlayer", ButtonOpenPlayer_Click);
            AddClickHandler("PART_ButtonOpenIxdarelBrowser", ButtonOpenIxdarelBrowser_Click);
            AddClickHandler("PART_ButtonOpenAccountCreation", ButtonOpenAccountCreation_Click);
            AddClickHandler("PART_ButtonRedSkin", ButtonRedSkin_Click);
            AddClickHandler("PART_ButtonBlueSkin", ButtonBlueSkin_Click);

            _dontShowAgain = GetTemplateChild("PART_CheckBoxDontShowAgain") as ToggleButton;
            if (_dontShowAgain != null)
            {
                // The box shows the inverse of ShowWelcomePage: checked means the page is not
                // shown at start.
                _dontShowAgain.IsChecked = !welcomePageSettings.ShowWelcomePage;
                // Handles Click rather than Checked or Unchecked, so setting IsChecked in code
                // here and in OnPageEnter does not write back to the setting.
                _dontShowAgain.Click += new RoutedEventHandler(DontShowAgain_Click);
            }
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();

            if (_dontShowAgain != null)
            {
                // Re-read on each entry, since the static setting may have been changed by Load or
                // by another page.
                _dontShowAgain.IsChecked = !welcomePageSettings.ShowWelcomePage;
            }
        }

        private void DontShowAgain_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than checked, including indeterminate, turns the welcome page back
            // on.
            welcomePageSettings.ShowWelcomePage = _dontShowAgain.IsChecked != true;
        }

        private void ButtonOpenPlayer_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
            OnExit();
        }

        private void ButtonOpenIxdarelBrowser_Click(object sender, RoutedEventArgs e)
        {
            OnNavigationButtonClick("PART_PageIxdarelDirectory");
        }

        private void ButtonOpenAccountCreation_Click(object sender, RoutedEventArgs e)
        {
            ConfigSet config = (ConfigSet)Application.Current.Resources["ConfigSet"];
            ObreVel.Core.SelleVan player = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];

            // A null or empty address means nothing is opened.
            string url = config.AccountHomePage;
            if (!string.IsNullOrEmpty(url))
            {
                player.OpenExternalLink(url);
            }
        }

        private void ButtonRedSkin_Click(object sender, RoutedEventArgs e)
        {
            // The skin folder is the SDK path followed by the red skin's relative path; a new
            // SkinManager is made for each click.
            new SkinManager().SetSkin(Utils.Instance.SDKPath + DefinedValues.RED_SKIN_PATH, DefinedValues.SKIN_CONFIG_FILE);
        }

        private void ButtonBlueSkin_Click(object sender, RoutedEventArgs e)
        {
            new SkinManager().SetSkin(Utils.Instance.SDKPath + DefinedValues.BLUE_SKIN_PATH, DefinedValues.SKIN_CONFIG_FILE);
        }
    }

    /// <summary>
    /// Whether the welcome page is shown at start, kept in GlobalSettings (ShowWelcomePage) through
    /// the SettingsManager that AssignSettingsManager gives; on when nothing is stored.
    /// </summary>
    public class WelcomePageSettings
    {
        /// <summary>
        /// Null until AssignSettingsManager is called; it is the group through which save, load and
        /// default events reach this object.
        /// </summary>
        private SettingsGroup _settings;

        public WelcomePageSettings()
        {
            // True is the value used when no settings manager is assigned or nothing has been
            // loaded.
            ShowWelcomePage = true;
        }

        public bool ShowWelcomePage { get; set; }

        public void AssignSettingsManager(SettingsManager settingsManager)
        {
            // Drops the registration with an earlier group before registering with the new
            // manager.
            if (_settings != null)
                _settings.UnRegisterObject(this);

            _settings = settingsManager.RegisterObject(this);
            _settings.CreateDefault += new SettingsManagerEventHandler(SettingsCreateDefault);
            _settings.Save += new SettingsManagerEventHandler(SettingsSave);
            _settings.Load += new SettingsManagerEventHandler(SettingsLoad);
        }

        private void SettingsSave(object sender, Storage storage)
        {
            // Stored as "True" or "False" by bool.ToString, which bool.TryParse reads back.
            storage.SetNameField(FieldsName.GlobalSettings, FieldsName.ShowWelcomePage, ShowWelcomePage.ToString());
        }

        private void SettingsLoad(object sender, Storage storage)
        {
            bool show;
            // A missing or unreadable value, such as the default "", keeps the page shown; only a
            // stored false turns it off. For example, "" fails to parse and gives true, while
            // "False" parses to false and gives false.
            ShowWelcomePage = !bool.TryParse(storage.GetNameField(FieldsName.GlobalSettings, FieldsName.ShowWelcomePage, ""), out show) || show;
        }

        private void SettingsCreateDefault(object sender, Storage storage)
        {
            // Default settings show the welcome page.
            ShowWelcomePage = true;
        }
    }
}
