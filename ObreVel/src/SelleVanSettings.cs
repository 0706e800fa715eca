/*
 * The user's settings of the program, kept per user by the .NET settings store (user.config):
 * the splash intro, the player's and the services' connection and proxy, the proxy passwords as
 * EncDec wrote them, playback values and the Clip & Sling and DirectShow switches.
 */
using System.Configuration;
using ObreVel.Core;
using SlingSDK.Core;

namespace ObreVel
{
    /// <summary>
    /// Each property reads and writes its value through the base class indexer, keyed by a string
    /// that must match the property's name exactly; a key that names no property throws
    /// SettingsPropertyNotFoundException. Until a value is stored, the DefaultSettingValue text is
    /// converted to the property's type. User-scoped values reach user.config only when Save is
    /// called.
    /// </summary>
    public sealed class SelleVanSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// This is the single shared instance. Synchronized makes each indexer get and set on it
        /// take a lock.
        /// </summary>
        private static readonly SelleVanSettings _default = (SelleVanSettings)Synchronized(new SelleVanSettings());

        public static SelleVanSettings Default
        {
            get { return _default; }
        }

        /// <summary>
        /// A True default means the splash intro shows until something stores False.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowIntro
        {
            get { return (bool)this["ShowIntro"]; }
            set { this["ShowIntro"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool IsDirectConnection
        {
            get { return (bool)this["IsDirectConnection"]; }
            set { this["IsDirectConnection"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyAddress
        {
            get { return (string)this["ProxyAddress"]; }
            set { this["ProxyAddress"] = value; }
        }

        /// <summary>
        /// The text "8080" is converted to uint when the default is used, so a default that is not
        /// a non-negative number would fail at that point.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("8080")]
        public uint ProxyPort
        {
            get { return (uint)this["ProxyPort"]; }
            set { this["ProxyPort"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyUsername
        {
            get { return (string)this["ProxyUsername"]; }
            set { this["ProxyUsername"] = value; }
        }

        /// <summary>
        /// The value is kept exactly as the caller sets it; nothing in this class encodes or
        /// decodes it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyPassword
        {
            get { return (string)this["ProxyPassword"]; }
            set { this["ProxyPassword"] = value; }
        }

        /// <summary>
        /// The player's settings and the services' settings are kept as separate values; changing
        /// one group leaves the other as it was.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool IsServicesDirectConnection
        {
            get { return (bool)this["IsServicesDirectConnection"]; }
            set { this["IsServicesDirectConnection"] = value; }
        }

        /// <summary>
        /// By default the services connect directly, with both proxy switches off.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsServicesSameProxy
        {
            get { return (bool)this["IsServicesSameProxy"]; }
            set { this["IsServicesSameProxy"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsServicesProxyConnection
        {
            get { return (bool)this["IsServicesProxyConnection"]; }
            set { this["IsServicesProxyConnection"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ServicesProxyAddress
        {
            get { return (string)this["ServicesProxyAddress"]; }
            set { this["ServicesProxyAddress"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("8080")]
        public uint ServicesProxyPort
        {
            get { return (uint)this["ServicesProxyPort"]; }
            set { this["ServicesProxyPort"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ServicesProxyUsername
        {
            get { return (string)this["ServicesProxyUsername"]; }
            set { this["ServicesProxyUsername"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ServicesProxyPassword
        {
            get { return (string)this["ServicesProxyPassword"]; }
            set { this["ServicesProxyPassword"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool IsClipAndSlingEnabled
        {
            get { return (bool)this["IsClipAndSlingEnabled"]; }
            set { this["IsClipAndSlingEnabled"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseDirectShowRendering
        {
            get { return (bool)this["UseDirectShowRendering"]; }
            set { this["UseDirectShowRendering"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string DirectShowRenderingFilePath
        {
            get { return (string)this["DirectShowRenderingFilePath"]; }
            set { this["DirectShowRenderingFilePath"] = value; }
        }

        /// <summary>
        /// The volume defaults to 50, and nothing here limits the range of a stored value.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("50")]
        public int SoundVolume
        {
            get { return (int)this["SoundVolume"]; }
            set { this["SoundVolume"] = value; }
        }

        /// <summary>
        /// The default text must be the name of a StreamAudioType member, so renaming Main breaks
        /// the default.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Main")]
        public StreamAudioType AudioType
        {
            get { return (StreamAudioType)this["AudioType"]; }
            set { this["AudioType"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Mute
        {
            get { return (bool)this["Mute"]; }
            set { this["Mute"] = value; }
        }

        /// <summary>
        /// There is no DefaultSettingValue here, so a new user's stored value is null.
        /// SettingsSerializeAs.Xml writes the object with XmlSerializer, which needs its public
        /// members and its parameterless constructor.
        /// </summary>
        [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public PlayerEncodeSettingsXAML EncodingSettings
        {
            get
            {
                // a new user starts with the default encoding
                if (this["EncodingSettings"] == null)
                    this["EncodingSettings"] = new PlayerEncodeSettingsXAML();
                // The getter stores the new object in the indexer before returning it, so later
                // reads give that same instance. Changes made to it are written when Save runs.
                return (PlayerEncodeSettingsXAML)this["EncodingSettings"];
            }
            set { this["EncodingSettings"] = value; }
        }

        /// <summary>
        /// The default text None must name a VideoZoom member.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("None")]
        public VideoZoom ZoomMode
        {
            get { return (VideoZoom)this["ZoomMode"]; }
            set { this["ZoomMode"] = value; }
        }
    }
}
