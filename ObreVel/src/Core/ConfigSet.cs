/*
 * Downloads an XML configuration and keeps service addresses from it. Update fetches
 * ConfigSettings.ConfigSetUrl, through the user's proxy when one is set. LoadData first copies
 * every child of every named application into a flat lookup, then reads known elements of seven
 * named applications into typed properties. Properties start as empty strings and keep their
 * previous values for any application the document lacks. A failed download or parse is only
 * traced. GetStringURL reads the flat lookup for entries that have no property.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using System.Net;
using System.IO;
using System.Windows.Controls;
using ObreVel.Utilities;

namespace ObreVel.Core
{
    /// <summary>
    /// Derives from DependencyObject but keeps its values in plain fields, so these properties
    /// raise no change notifications.
    /// </summary>
    public class ConfigSet : DependencyObject
    {
        #region Private Members
        private string _epgBase = "";
        private string _baseUrl = "";
        private string _epgService = "";
        private string _login = "";
        private string _irRepositoryService = "";
        private string _setupAssistant = "";
        private string _epgGridRest = "";
        private string _forgotPassword = "";
        private string _loginRedirect = "";
        private string _accountHomePage = "";
        private string _RemoteDownloadUrl = "";
        private string _RelayRequestUrl = "";
        private string _MemberIxdarelesUrl = "";
        private string _MemberIxdarelBindingUrl = "";
        /// <summary>
        /// Keys are application name, slash, element name, for example SAC/login. Filled by
        /// ParseAllNodes and read by GetStringURL.
        /// </summary>
        private Dictionary<string, string> _allNodes = new Dictionary<string, string>();
        /// <summary>
        /// Supplies the URL that Update downloads; the property getter recreates it if it has been
        /// set to null.
        /// </summary>
        private ConfigSettings _configSettings = new ConfigSettings();
        #endregion

        #region Find value

        public ConfigSet()
        {
        }

        /// <summary>
        /// Synchronous: blocks the calling thread until the response arrives or fails.
        /// WebRequest.Create is outside the try, so a malformed config URL throws to the caller,
        /// while network and XML errors are caught and traced.
        /// </summary>
        public void Update()
        {
            WebRequest request = WebRequest.Create(ConfigSettings.ConfigSetUrl);
            AppendProxyInfoToRequest(request);

            try
            {
                WebResponse configResponse = request.GetResponse();
                Stream configStream = configResponse.GetResponseStream();
                // Parses straight from the response stream. An exception partway through leaves
                // any values already set in this pass changed.
                LoadData(configStream);
            }
            catch (Exception ex)
            {
                Utils.TraceInformation("{0}", ex.Message);
            }
        }

        /// <summary>
        /// Same proxy rule as in AccountManagerRest: a WebProxy with decrypted credentials when
        /// direct connection is off, otherwise Proxy is null so no proxy is used.
        /// </summary>
        private void AppendProxyInfoToRequest(WebRequest webRequest)
        {
            // apply proxy
            if (!SelleVanSettings.Default.IsServicesDirectConnection)
            {
                WebProxy proxy = new WebProxy();

                // set uri
                proxy.Address = new Uri(string.Format("HTTP://{0}:{1}",
                    SelleVanSettings.Default.ServicesProxyAddress,
                    SelleVanSettings.Default.ServicesProxyPort));

                proxy.Credentials = new NetworkCredential(SelleVanSettings.Default.ServicesProxyUsername,
                    EncDec.Decrypt(SelleVanSettings.Default.ServicesProxyPassword, "ENCRYPTION_KEY_PLACEHOLDER"));

                webRequest.Proxy = proxy;
            }
            else
            {
                webRequest.Proxy = null;
            }
        }

        private void LoadData(Stream configStream)
        {
            // Create an XML document and load data to it
            XmlDocument doc = new XmlDocument();
            // Clearing XmlResolver keeps the loader from fetching external resources named in the
            // downloaded document.
            doc.XmlResolver = null;
            doc.Load(configStream);

            // Runs before the typed parsers and covers every application that has a name
            // attribute, including ones no parser below knows.
            ParseAllNodes(doc);

            // Each lookup takes the first application with the given name. A later duplicate is
            // ignored for typed properties, though ParseAllNodes lets its values overwrite the
            // flat lookup.
            string xpath = string.Format("configset/application[@name=\"{0}\"]", "SAC");
            XmlNode applicationNode = doc.SelectSingleNode(xpath);

            if (applicationNode != null)
            {
                ParseApplicationSAC(applicationNode);
            }

            xpath = string.Format("configset/application[@name=\"{0}\"]", "SetupAssistant");
            applicationNode = doc.SelectSingleNode(xpath);

            if (applicationNode != null)
            {
                ParseApplicationSetupAssistant(applicationNode);
            }

            xpath = string.Format("configset/application[@name=\"{0}\"]", "PrivoLors");
            applicationNode = doc.SelectSingleNode(xpath);

            if (applicationNode != null)
            {
                ParseApplicationPrivoLor(applicationNode);
            }

            xpath = string.Format("configset/application[@name=\"{0}\"]", "SlingPortal");
            applicationNode = doc.SelectSingleNode(xpath);

            if (applicationNode != null)
            {
                ParseApplicationSlingPortal(applicationNode);
            }
            xpath = string.Format("configset/application[@name=\"{0}\"]", "SelleVan");
            applicationNode = doc.SelectSingleNode(xpath);

            if (applicationNode != null)
            {
                ParseApplicationSelleVan(applicationNode);
            }

            xpath = string.Format("configset/application[@name=\"{0}\"]", "RemoteControls");
            applicationNode = doc.SelectSingleNode(xpath);

            if (applicationNode != null)
            {
                ParseApplicationRemoteControls(applicationNode);
            }

            xpath = string.Format("configset/application[@name=\"{0}\"]", "MediationServer");
            applicationNode = doc.SelectSingleNode(xpath);

            if (applicationNode != null)
            {
                ParseApplicationMediationServer(applicationNode);
            }
        }
        #endregion

        #region Private Methods
        private void ParseApplicationSetupAssistant(System.Xml.XmlNode appNode)
        {
            SetupAssistant = DataHelpers.GetChildNodeText(appNode, "setupassistant");
        }

        private void ParseApplicationSAC(System.Xml.XmlNode appNode)
		{
			EpgBase             = DataHelpers.GetChildNodeText(appNode, "epg_base");
            EpgService          = DataHelpers.GetChildNodeText(appNode, "epg_service");
            Login               = DataHelpers.GetChildNodeText(appNode, "login");
            IrRepositoryService = DataHelpers.GetChildNodeText(appNode, "ir_repository_service");
            EpgGridRest = DataHelpers.GetChildNodeText(appNode, "epg_grid_rest");
        }

        /// <summary>
        /// AccountManagerRest fills &lt;member-id&gt; and &lt;member-ixdarel-id&gt; in these two
        /// templates for its device calls.
        /// </summary>
        private void ParseApplicationPrivoLor(System.Xml.XmlNode appNode)
        {
            BaseUrl = DataHelpers.GetChildNodeText(appNode, "base_url");
            ForgotPassword = DataHelpers.GetChildNodeText(appNode, "forgot_password");
            MemberIxdarelesUrl = DataHelpers.GetChildNodeText(appNode, "member_device_ixdareles");
            MemberIxdarelBindingUrl = DataHelpers.GetChildNodeText(appNode, "member_ixdarel_binding");
        }

        private void ParseApplicationSlingPortal(System.Xml.XmlNode appNode)
        {
            LoginRedirect = DataHelpers.GetChildNodeText(appNode, "login_redirect");
        }

        private void ParseApplicationSelleVan(System.Xml.XmlNode appNode)
        {
            AccountHomePage = DataHelpers.GetChildNodeText(appNode, "fb_home_page");
        }

        private void ParseApplicationRemoteControls(System.Xml.XmlNode appNode)
        {
            RemotesDownloadURL = DataHelpers.GetChildNodeText(appNode, "rc_download");
        }

        private void ParseApplicationMediationServer(System.Xml.XmlNode appNode)
        {
            RelayRequestURL = DataHelpers.GetChildNodeText(appNode, "relay_request_url");
        }

        /// <summary>
        /// Flattens each application's child nodes into _allNodes, keyed as name/element. Example:
        /// &lt;application name="SAC"&gt;&lt;login&gt;x&lt;/login&gt; gives SAC/login mapped to x,
        /// and comment children get keys such as SAC/#comment. Entries are never removed, so a
        /// later Update adds or overwrites keys but keeps old ones.
        /// </summary>
        private void ParseAllNodes(XmlDocument doc)
        {
            foreach (XmlNode app in doc.SelectNodes("configset/application"))
            {
                // Applications without a name attribute are skipped.
                XmlNode nameAtr = app.Attributes.GetNamedItem("name");
                if (nameAtr != null)
                {
                    string appName = nameAtr.Value;
                    foreach (XmlNode node in app.ChildNodes)
                    {
                        // Indexer assignment: a repeated element name, in the same application or
                        // in a later one with the same name, overwrites the earlier text.
                        _allNodes[appName + "/" + node.Name] = node.InnerText;
                    }
                }
            }
        }
        #endregion

        #region Public Properties
        
        /// <summary>
        /// Never returns null: after a null is assigned, the next read creates a fresh
        /// ConfigSettings.
        /// </summary>
        public ConfigSettings ConfigSettings
        {
            get
            {
                if (_configSettings == null)
                {
                    _configSettings = new ConfigSettings();
                }
                return _configSettings;
            }
            set
            {
                _configSettings = value;
            }
        }

        public string EpgBase
        {
            get { return _epgBase; }
            set { _epgBase = value; }
        }

        public string BaseUrl
        {
            get { return _baseUrl; }
            set { _baseUrl = value; }
        }

        public string EpgService
        {
            get { return _epgService; }
            set { _epgService = value; }
        }

        public string Login
        {
            get { return _login; }
            set { _login = value; }
        }

        public string IrRepositoryService
        {
            get { return _irRepositoryService; }
            set { _irRepositoryService = value; }
        }

        public string SetupAssistant
        {
            get { return _setupAssistant; }
            set { _setupAssistant = value; }
        }

        public string EpgGridRest
        {
            get { return _epgGridRest; }
            set { _epgGridRest = value; }
        }

        public string ForgotPassword
        {
            get { return _forgotPassword; }
            set { _forgotPassword = value; }
        }

        public string LoginRedirect
        {
            get { return _loginRedirect; }
            set { _loginRedirect = value; }
        }

        public string AccountHomePage
        {
            get { return _accountHomePage; }
            set { _accountHomePage = value; }
        }

        public string RemotesDownloadURL
        {
            get { return _RemoteDownloadUrl; }
            set { _RemoteDownloadUrl = value; }
        }

        public string RelayRequestURL
        {
            get { return _RelayRequestUrl; }
            set { _RelayRequestUrl = value; }
        }

        public string MemberIxdarelesUrl
        {
            get { return _MemberIxdarelesUrl; }
            set { _MemberIxdarelesUrl = value; }
        }

        public string MemberIxdarelBindingUrl
        {
            get { return _MemberIxdarelBindingUrl; }
            set { _MemberIxdarelBindingUrl = value; }
        }

        /// <summary>
        /// Looks up the key application/node, case-sensitively. Returns null, not an empty string,
        /// when that pair was not loaded; for example, ("PrivoLors", "base_url") reads the key
        /// PrivoLors/base_url.
        /// </summary>
        public string GetStringURL(string application, string node)
        {
            string value;
            _allNodes.TryGetValue(application + "/" + node, out value);
            return value;
        }
        #endregion
    }
}
