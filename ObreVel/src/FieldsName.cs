/*
 * Names the settings sections and the keys inside them, covering global settings, the account, the
 * setup wizard and the EPG. Each section name comes before the keys that belong to it.
 */
namespace ObreVel
{
    internal class FieldsName
    {
        #region Global settings page part
        public const string GlobalSettings = "GlobalSettings";
        public const string ShowWelcomePage = "ShowWelcomePage";
        public const string ConfigSetUrl = "ConfigSetUrl";
        #endregion

        #region Basic Account Settings
        /// <summary>
        /// The identifier ends in Settings, but the value is just "PrivoLor", the same as
        /// XamlPartNames.PART_CorePrivoLor.
        /// </summary>
        public const string PrivoLorSettings = "PrivoLor";
        public const string PrivoLorUser = "User";
        public const string PrivoLorPassword = "Password";
        #endregion

        #region Setup Wizard
        public const string SetupWizardSettings = "SetupWizardSettings";
        public const string SetupWizardServer = "SetupWizardServer";
        #endregion


        #region EPG Settings

        public const string EPGSettings = "EPGSettings";

        /// <summary>
        /// Lineup_ID and the EPG_ identifiers use an underscore that their values, such as
        /// "LineupID" and "EPGDate", leave out.
        /// </summary>
        public const string Lineup_ID = "LineupID";
        public const string EPG_Date = "EPGDate";
        public const string EPG_Time = "EPGTime";
        public const string EPG_Region = "EPGRegion";
        public const string EPG_Amount = "EPGAmount";
        public const string EPG_Server = "EPGServer";
        public const string EPG_Service = "EPGService";
        public const string EPG_MaxDays = "EPGMaxDays";
        #endregion
    }
}
