/*
 * Downloads remote-control layouts for a device and turns them into skins, through one lazily
 * created shared instance. InitiateRemotesDownload first reports the versions of installed remote
 * packages. It then prepares the temp folder, URL, proxy and device parameters and starts the core
 * downloader. Progress events switch a busy animation on through the page's dispatcher. When the
 * download finds remote info, the skin generator converts on its own thread, and a 2-second
 * dispatcher timer polls it until it ends. At that point the animation stops and subscribers are
 * told to reset and then reload their remotes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using ObreVel.Utilities;
using ObreVel.Managers;

using System.Xml;
using System.IO.Packaging;
using System.Windows.Media.Animation;
using ObreVel.Controls;
using SlingSDK.Core;
using ObreVel.Pages;

namespace RemoteDownloadHelpers
{
    public class RcDownloaderHelper
    {
        #region constants

        private const string m_strDefaultUrl = "http://services.vendor.example/services/rest/v1/remotes/deviceType/<devicetype>/manufacturer/<manufacturer>/irSetupCode/<irSetupCode>";
        /// <summary>
        /// Folder under the local app path holding installed remote packages. The trailing
        /// separator lets names be appended directly.
        /// </summary>
        private const string REMOTES_FOLDER = "Remotes\\";
        #endregion

        #region delegates
        public event OnNewRemotesAvailable NewRemotesAvailableEvent;
        public event OnDownloadProgress DownloadProgressEvent;
        public event ObreVel.Pages.RemoteSelectionChanged RemoteSelectionChangedEvent;

        /// <summary>
        /// store Remote Download URL reslt
        /// </summary>
        private string m_strRemotesDownloadURL;

        //Skin generator instance
        private ObreVel.RemoteDownload.SkinGenerator m_skinGenerator;

       
        //To get status of conversion thread, used timer. 
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;


        #endregion
        
        SlingSDK.Core.RCDownloaderSDK _RCDownloader;
        ObreVel.Managers.SettingsGroup _settings;
        SlingCore core;
        private PagePlaybackControl _pagePlaybackControl;

        /// <summary>
        /// Subscribes to the core downloader once per instance. The timer is built stopped, and
        /// because a DispatcherTimer belongs to the creating thread's dispatcher, its ticks run on
        /// that thread.
        /// </summary>
        public RcDownloaderHelper()
        {
            core = (SlingCore)ObreVel.Core.SlingDirectoryXAML.SlingCore;
            _RCDownloader = core.RCDownloader;

            _RCDownloader.RemoteDownloadFinsihed += new SlingSDK.Core.RCDownloaderSDK.DownloadEventHandlerSDK(OnRemoteDownloadFinished);
            _RCDownloader.RemoteDownloadProgress += new SlingSDK.Core.RCDownloaderSDK.DownloadEventHandlerSDK(OnRemoteDownloadProgress);
            m_skinGenerator = new ObreVel.RemoteDownload.SkinGenerator();
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer(DispatcherPriority.Normal);
            dispatcherTimer.Tick += new EventHandler(CheckStatusOfConversionThread);
            dispatcherTimer.Interval = TimeSpan.FromSeconds(2);
        }
        
        /// <summary>
        /// StartRemoteAnimation finds its dispatcher through this delegate's Target. For a
        /// multicast delegate that is the last handler added, so that handler should belong to a
        /// PagePlaybackControl.
        /// </summary>
        public void RegisterForDownloadProgressEvent(OnDownloadProgress progressEvent)
        {
            DownloadProgressEvent += progressEvent;
        }
        private static RcDownloaderHelper _RcDownloader;
        public static RcDownloaderHelper RemoteDownloader
        {
            get
            {
                // Created on first access, and later calls return the same instance.
                if (_RcDownloader == null)
                {
                    _RcDownloader = new RcDownloaderHelper();
                }
                return _RcDownloader;
            }
        }


        public void InitiateRemotesDownload(
          string pszBlasterID
        , string pszDeviceType
        , string pszDeviceBrand
        , string pszIRCode, List<string> RemoteSprList)
        {


            string szVersionInfo;
            string szRemoteSprFile;

            // Looks for remotes already present in package and update their version to server. if SDK does not get this version info,
            // it blindly downloads the packages from the server.
            foreach (string filename in RemoteSprList)
            {
                // Only the bare name is kept: "x/tv1.spr" becomes "tv1.spr".
                szRemoteSprFile = Path.GetFileNameWithoutExtension(filename) + ".spr";
                // The entry is looked up under the Remotes folder. An unreadable package gives an
                // empty version, and the downloader then fetches that package regardless.
                szVersionInfo = GetVersionInfo(szRemoteSprFile);
                _RCDownloader.AddOneRemoteToRCInfo(szRemoteSprFile, szVersionInfo);
            }

            string pszTempPath = Utils.Instance.LocalAppPath;
            // Both temp paths are the same folder, so the second existence check always finds it
            // already made.
            string pszUserRemoteTemp = pszTempPath + "/Temp";
            string pszSDKTemp = pszTempPath + "/Temp";
            
           

            if (!Directory.Exists(pszUserRemoteTemp))
            {
                Directory.CreateDirectory(pszUserRemoteTemp);
            }

            if (!Directory.Exists(pszSDKTemp))
            {
                Directory.CreateDirectory(pszSDKTemp);
            }
            // Without a ConfigSet resource, the URL keeps its earlier value, which is null on the
            // first call.
            ObreVel.Core.ConfigSet configSet = Application.Current.TryFindResource("ConfigSet") as ObreVel.Core.ConfigSet;
            if (configSet != null)
            {
                m_strRemotesDownloadURL = configSet.RemotesDownloadURL;
            }
            // The last argument selects the proxy mode: 1 with the saved manual settings, 0 with
            // empty values for a direct connection.
            if (!ObreVel.SelleVanSettings.Default.IsDirectConnection)
            {
                _RCDownloader.PopulateProxyInfo(ObreVel.SelleVanSettings.Default.ProxyUsername
                                               , EncDec.Decrypt(ObreVel.SelleVanSettings.Default.ProxyPassword, "ENCRYPTION_KEY_PLACEHOLDER"), ObreVel.SelleVanSettings.Default.ProxyAddress
                                               , (int)ObreVel.SelleVanSettings.Default.ProxyPort, 1);//1 is for MANUAL Proxy Settings
            }
            else
            {
                _RCDownloader.PopulateProxyInfo("", "", "", 0, 0);
            }
            _RCDownloader.PopulateRCParamsStrings(m_strRemotesDownloadURL
                                                                , pszUserRemoteTemp + "/RemotesDownload.log");

            // The device parameters and folders are filled in after the URL and proxy, and just
            // before StartDownload.
            _RCDownloader.PopulateRCInfo(pszIRCode, pszUserRemoteTemp, pszDeviceType, pszDeviceBrand, pszSDKTemp, false);
            _RCDownloader.StartDownload(this);

        }

        /// <summary>
        /// Opens the Property.xml part inside the package and returns the text of the last
        /// attribute on the first CabVersion element, so &lt;CabVersion v="3"/&gt; gives "3". Any
        /// failure, such as a missing element, yields "".
        /// </summary>
        private string GetVersionInfo(string remoteSprName)
        {
            string sRes = "";

            string appdir = Utils.Instance.LocalAppPath + "\\";

            string remoteSprFile = appdir + REMOTES_FOLDER + remoteSprName;
            string packageName = @"Property.xml";

            Uri pkguri = new Uri(@"/" + packageName, UriKind.Relative);

            Stream inputStream = PackageUtils.GetStreamFromPackage(remoteSprFile, pkguri, true);

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, loading the XML fetches no external DTDs or entities.
            xmlDoc.XmlResolver = null;
            
            try
            {
                xmlDoc.Load(inputStream);
                XmlNode node = xmlDoc.GetElementsByTagName("CabVersion").Item(0);
                XmlAttributeCollection attributeCollection = node.Attributes;

                foreach (XmlAttribute attribute in attributeCollection)
                {
                    sRes = attribute.InnerText;
                }
            }
            catch (Exception) { }
            return sRes;
        }

        private void OnRemoteDownloadProgress(object sender, SlingSDK.Core.RCDownloaderEventArgsSDK eventArgs)
        {
            try
            {
                // Offline-start notices are ignored. Only the processing stage turns the animation
                // on, and other codes do nothing.
                if (eventArgs.AdditionalInfo == (int)SlingSDK.Core.RemoteDownloadProgOptions.RCDNWLD_PROG_START_OFFLINE_DOWNLOAD)
                {
                    return;
                }

                if (eventArgs.AdditionalInfo == (int)SlingSDK.Core.RemoteDownloadProgOptions.RCDNWLD_PROG_PROCESSING)
                {
                    Utils.TraceInformation("MiviTra RcDownloader::OnRemoteDownloadProgress --> StartRemoteAnimation(true)");
                    StartRemoteAnimation(true);
                }

            }
            catch (Exception err)
            {
            }
        }
        public void OnRemoteSelectionChanged(object source, PageRemoteArgs args)
        {
            if (RemoteSelectionChangedEvent != null)
                RemoteSelectionChangedEvent(source, args);
        }
        /// <summary>
        /// Runs the handlers synchronously at Send priority on the page's dispatcher, blocking the
        /// caller until they finish. When there are no handlers or the last one is not on a
        /// PagePlaybackControl, nothing runs.
        /// </summary>
        private void StartRemoteAnimation(bool bAnimate)
        {

            Dispatcher dispatcher = null;
            PagePlaybackControl _pagePlaybackControl = null;
            if (DownloadProgressEvent != null)
            {
                _pagePlaybackControl = DownloadProgressEvent.Target as PagePlaybackControl;
            }
            if (_pagePlaybackControl != null)
            {
                dispatcher = _pagePlaybackControl.Dispatcher;
            }
            if (dispatcher != null)
            {
                dispatcher.Invoke(DispatcherPriority.Send, new Action(delegate()
                {
                DownloadProgressEvent(bAnimate);
            }));
            }

        }

        /// <summary>
        /// This event gets invoked when remote downloader finishes downloading files
        /// After downloading, create a skin for each remote by converting sri to sdf
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnRemoteDownloadFinished(object sender, SlingSDK.Core.RCDownloaderEventArgsSDK eventArgs)
        {
            // Only a status saying remote info was found starts conversion. Any other result
            // raises no notification and leaves the timer stopped.
            if (eventArgs.Status == (int)SlingSDK.Core.DownloadStatus.RCDNWLD_STATUS_RC_INFO_FOUND)
            {
                m_skinGenerator.StartConversionThread();
                // Conversion runs on another thread, so the timer polls it instead of waiting on
                // it and blocking the dispatcher thread.
                dispatcherTimer.Start();                
            }
        }


        /// <summary>
        /// To check when conversion thread is finished, used a dispatcherTimer. 
        /// Used timer since the call is on different thread and using a mutex will block till thread is alive.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckStatusOfConversionThread(object sender, EventArgs e)
        {
            try
            {
                if (!m_skinGenerator.IsConversionThreadRunning())
                {

                    Utils.TraceInformation("MiviTra RcDownloader::CheckStatusOfConversionThread --> StartRemoteAnimation(false)");
                    StartRemoteAnimation(false);


                    // The timer stops before notifying, so each conversion notifies subscribers
                    // once.
                    dispatcherTimer.Stop();

                    NotifyEvents();
                }
            }
            catch (Exception err)
            {
                Utils.TraceInformation("MiviTra RcDownloader::CheckStatusOfConversionThread" + err.Message);
            }

        }
        
        private void NotifyEvents()
        {
            //Populate event specific arguments
            RemoteDownloadArgs rda = new RemoteDownloadArgs();
            // The same args object is reused: subscribers get ResetRemotes first, then
            // ReloadRemotes. A handler that keeps the object sees it change.
            rda.enAction = DownloadAction.ResetRemotes;
            NewRemotesAvailableEvent(this, rda);

            rda.enAction = DownloadAction.ReloadRemotes;
            NewRemotesAvailableEvent(this, rda);
        }
        
    }
}
