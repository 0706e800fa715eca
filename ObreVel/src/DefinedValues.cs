/*
 * Collects application-wide values: a debug flag, skin and data file names, folder fragments,
 * service addresses, timing numbers and EPG defaults. It also holds remote-skin file names that
 * can be set at run time, login error texts, two text colours and a small record for a
 * remote-control link. The const members are copied into callers at compile time. The static
 * fields of RemoteDwnldConstants and ColorSchema are read when used and can be reassigned.
 */
using System;

namespace ObreVel
{
    /// <summary>
    /// Useful All Around Application Defined Values
    /// </summary>
    public class DefinedValues
    {
        /// <summary>
        /// Because this is const, an if (DEBUG_MODE) test is settled at compile time and the code
        /// it guards is left out.
        /// </summary>
        public const bool DEBUG_MODE = false;

        public const string SRS_ADDRESS = "srs.example";

        #region resource filenames
        /// <summary>
        /// The skin folders start and end with a backslash, so a file name can be added after them
        /// and the whole path added to a base folder by plain string concatenation.
        /// </summary>
        public const string DEFAULT_SKIN_PATH = "\\skin\\";

        public const string RED_SKIN_PATH = "\\skin\\Red\\";

        public const string BLUE_SKIN_PATH = "\\skin\\Blue\\";

        public const string SKIN_CONFIG_FILE = "SkinConfig";

        public const string SPLASH_CONFIG_FILE = "SplashConfig";

        #endregion

        #region private AppData filenames
        /// <summary>
        /// These fragments begin with a backslash so they can be concatenated onto a base folder.
        /// Given as the second argument to Path.Combine, they count as rooted and the base is
        /// dropped. APP_NAME_PATH and TINYBIRD_PATH hold the same text, and INIT_DATA_PATH is
        /// APP_NAME_PATH followed by \InitData.
        /// </summary>
        public const string SBPROFILE_FILE = "\\SBPROFILE.XML";
        public const string APP_NAME_PATH = "\\MellaDor\\Media\\SelleVan";
        public const string INIT_DATA_PATH = "\\MellaDor\\Media\\SelleVan\\InitData";
        
        public const string GLOBAL_SETTINGS_FILE = "\\GlobalSettings.xml";
        public const string SELLEVAN_SDK_LOG = "\\ObreVel.log";
        public const string SBCORE_INI = "\\SBCore.ini";
        #endregion

        public const string TINYBIRD_PATH = "\\MellaDor\\Media\\SelleVan";
        /// <summary>
        /// The firmware and remotes fragments also begin with a backslash, for concatenation onto a
        /// folder.
        /// </summary>
        public const string FIRM_WARE_PATH = "\\FirmWare";

        public const string REMOTES_PATH = "\\Remotes";

        /// <summary>
        /// The help file names begin with a backslash, like the folder fragments.
        /// </summary>
        public const string US_HELP_FILENAME = "\\English(US).chm";
        public const string UK_HELP_FILENAME = "\\English(UK).chm";

        /// <summary>
        /// The address ends in "pgmId=", so a programme id is appended to it as it is.
        /// </summary>
        public const string _URL_TV_PROGRAM_DESCRIPTION = "http://tvlistings.zap2it.com/tvlistings/ZCProgram.do?method=getDetail&pgmId=";

        public const string REMOTES_DECRYPTION_PASSWORD = "<remotes-decryption-password>";

        /// <summary>
        /// Interval beetween discovery
        /// </summary>
        public const int DISCOVERY_INTERVAL = 3000;

        /// <summary>
        /// Discovery message send timeout
        /// </summary>
        public const int DISCOVERY_TIMEOUT = 1000;

        /// <summary>
        /// Define the time after what UI is fading if it is not actvated
        /// </summary>
        public const int UI_FADE_BEGIN_TIME = 2000;

        /// <summary>
        /// Buffer duration in seconds
        /// </summary>
        public const int PlaybackBufferDuration = 3600;
        /// <summary>
        /// The 3600 seconds of buffer come to one hour.
        /// </summary>
        public const int PlaybackRewindStep = 2;

        #region Setup Wizard
        public const string _URL_SETUPWIZARD_BASE = "http://services.example";
        /// <summary>
        /// Both paths are the same and begin with "/". Added to _URL_SETUPWIZARD_BASE, which has no
        /// trailing slash, either one gives exactly one separator.
        /// </summary>
        public const string _URL_FORGOT_PASSWORD = "/Accounting/web/account.html";
        public const string _URL_CREATE_ACCOUNT = "/Accounting/web/account.html";
        #endregion

        #region SelleVan Help        
        /// <summary>
        /// This help address is complete and does not build on _URL_SETUPWIZARD_BASE.
        /// </summary>
        public const string _URL_SELLEVAN_HELP = "http://support.example/go/ixdarel";
        #endregion
        #region EPG Provider Settings

        /// <summary>
        /// There are two logo sizes, small and large.
        /// </summary>
        public const int EPG_LOGO_SIZE_SMALL = 28;
        public const int EPG_LOGO_SIZE_LARGE = 38;

        /// <summary>
        /// These are relative subfolders ending in a backslash, and the logos folder is nested
        /// inside the default caching folder.
        /// </summary>
        public const string EPG_DEF_CACHING_SUBDIR = @"EPGCaching\";
        public const string EPG_LOGOS_CACHING_SUBDIR = @"EPGCaching\Logos\";
        /// <summary>
        /// Fields joined with this delimiter must not contain "|" themselves, or splitting them
        /// returns extra fields.
        /// </summary>
        public const char EPG_DATA_DELIMITER = '|';

        public const string EPG_DEF_REGION = "usa";
        /// <summary>
        /// EPG_DEF_AMOUNT is a string, unlike the int EPG_DEF_MAXDAYS, so a caller needing the
        /// number must parse it.
        /// </summary>
        public const string EPG_DEF_AMOUNT = "1440";
        public const string EPG_DEF_SERVER = "http://services.example/ui";
        /// <summary>
        /// Each service address writes out the full server text instead of building on
        /// EPG_DEF_SERVER, so moving the server means editing every address.
        /// </summary>
        public const string EPG_DEF_SERVICE = "http://services.example/ui/services/epgdataservice.asmx";
        public const int EPG_DEF_MAXDAYS = 7;
        public const string LOGIN_SERVICE = "http://services.example/ui/services/AccountManager.asmx";
        public const string IR_REPOSITORY_SERVICE = "http://services.example/ui/services/remotecontrolrepositoryservice.asmx";
        public const string PASSWORD_CIPHER = "<password-cipher>";
        #endregion
    }

    /// <summary>
    /// These are static fields rather than constants. They are read at run time, and any code can
    /// reassign them, which changes them for every later reader.
    /// </summary>
    public static class RemoteDwnldConstants
    {
        public static string Skin_FileName = "Skin.xaml";
        /// <summary>
        /// These are verbatim strings, so each double backslash in them stays as two backslash
        /// characters. In the regular strings of DefinedValues, a double backslash is one
        /// character.
        /// </summary>
        public static string Skin_Directory = @"Remotes\\";
        public static string Skin_ImagesDirectory = @"\\Images\\";
        public static string Skin_ImageExtension = ".png";
        /// <summary>
        /// The default skin name is a file name with no folder, so it has to be combined with a
        /// folder before use.
        /// </summary>
        public static string defaultSkinName = "BlackSteel.sps";
    }

    /// <summary>
    /// The error texts are constants, so a changed text reaches a calling assembly only after that
    /// assembly is rebuilt.
    /// </summary>
    public class ErrorMessages
    {
        public const string UNKNOWN = "Unknown error";
        public const string UNAVAILABLE = "Service unavailable";
        public const string FAILED = "Operation failed";
        public const string USER_EXISTS = "User exists";
        public const string INVALID_EMAIL = "Invalid e-mail";
        public const string INVALID_PASS = "Invalid password";
        public const string USER_NOT_FOUND = "User not found";
        public const string MOBILE_SAVING_ERROR = "Mobile saving error";
        public const string ACCOUNT_NOT_CONFIRMED = "Account not confirmed";

    }

    /// <summary>
    /// Color is a struct, so reading a field gives a copy. Reassigning TEXT_ERROR or DEFAULT
    /// changes the colour for every later read.
    /// </summary>
    public static class ColorSchema
    {
        public static System.Windows.Media.Color TEXT_ERROR = System.Windows.Media.Colors.Red;
        public static System.Windows.Media.Color DEFAULT = System.Windows.Media.Colors.White;
    }
}
namespace RCXamlSkinGen.RemoteDB
{
    /// <summary>
    /// A plain data record with three public string fields and no constructor; all three are null
    /// until assigned.
    /// </summary>
    public class RemoteLink
    {
        public string k; //part of the URI that point the link to image, with()out extension it is unique key of the remote
        public string remote; // Name of the remote for the skin
        public string keymap; // image link description
    }
}
