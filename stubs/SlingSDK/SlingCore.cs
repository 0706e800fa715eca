// Stand-in for the vendor device SDK: the core. Its LAN discovery reports the devices that the
// ini file given to it lists (see the README); network, firmware and remote-control downloads are
// done plainly, with no device involved.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SlingSDK.Requests;
using SlingSDK.Requests.Utility;

namespace SlingSDK.Core
{
    public class SlingCore : IDisposable
    {
        public delegate void SlingSDKEventHandler(object sender, BaseEventArgs eventArgs);

        public enum NetworkConnectionType
        {
            Direct,
            Proxy
        }

        public class ServicesProxySettings : ProxySettings
        {
        }

        /// <summary>
        /// Passes on the events of the devices found: their sessions opening and closing.
        /// </summary>
        public event SlingSDKEventHandler SlingSDKEvent;

        const string DefaultKey = "SlingSDK";

        bool _screenSaverDisabled;

        readonly string _iniPath;

        public SlingCore(string sbilIniFilePath)
        {
            _iniPath = sbilIniFilePath;
            Ixdareles = new IxdarelCollection(Discover);
            NetworkSettings = new NetworkSettings();
            RCDownloader = new RCDownloaderSDK();
            serviceProxySettings = new ServicesProxySettings();
            foreach (KeyValuePair<string, Dictionary<string, string>> section in ReadIni())
            {
                if (string.Equals(section.Key, "Core", StringComparison.OrdinalIgnoreCase))
                {
                    SrsAddress = IniFile.Get(section.Value, "SrsAddress", null);
                    SrsPort = int.Parse(IniFile.Get(section.Value, "SrsPort", "0"), CultureInfo.InvariantCulture);
                }
            }
            Discover();
        }

        public IxdarelCollection Ixdareles { get; private set; }
        public NetworkSettings NetworkSettings { get; private set; }
        public RCDownloaderSDK RCDownloader { get; private set; }
        public ServicesProxySettings serviceProxySettings { get; private set; }
        public string SrsAddress { get; set; }
        public int SrsPort { get; set; }
        public string RelayServerUrl { get; set; }

        /// <summary>
        /// Encodes a text (a password) for storage: UTF-8, mixed with the key, in Base64.
        /// </summary>
        public static string EncodeString(string key, string value)
        {
            if (value == null)
            {
                return null;
            }
            byte[] data = Encoding.UTF8.GetBytes(value);
            Mix(data, key);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Reverses EncodeString; null when the text is not one it made.
        /// </summary>
        public static string DecodeString(string key, string value)
        {
            byte[] data;
            try
            {
                data = Convert.FromBase64String(value);
            }
            catch (Exception)
            {
                return null;
            }
            Mix(data, key);
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Reads a firmware file; null when there is none.
        /// </summary>
        public Firmware LoadFirmware(string filename)
        {
            Version version;
            if (!File.Exists(filename))
            {
                return null;
            }
            Version.TryParse(Path.GetFileNameWithoutExtension(filename), out version);
            return new Firmware(filename, version);
        }

        /// <summary>
        /// Keeps the screen saver off while video plays; false when it already was.
        /// </summary>
        public bool DisableScreenSaver()
        {
            bool changed = !_screenSaverDisabled;
            _screenSaverDisabled = true;
            return changed;
        }

        public bool RestoreScreenSaver()
        {
            bool changed = _screenSaverDisabled;
            _screenSaverDisabled = false;
            return changed;
        }

        public void Dispose()
        {
            Ixdareles.LANAutoRefreshEnabled = false;
            RestoreScreenSaver();
            foreach (Ixdarel device in Ixdareles)
            {
                device.DeviceOpened -= OnDeviceEvent;
                device.DeviceClosed -= OnDeviceEvent;
                if (device.Session.IsOpened)
                {
                    device.Session.Close();
                }
            }
        }

        List<KeyValuePair<string, Dictionary<string, string>>> ReadIni()
        {
            return _iniPath != null && File.Exists(_iniPath) ? IniFile.Read(_iniPath) : new List<KeyValuePair<string, Dictionary<string, string>>>();
        }

        /// <summary>
        /// One round of LAN discovery: the devices the ini file lists now. A device found before
        /// (same finder id) is kept with its session, a new one is added, one no longer listed is
        /// dropped.
        /// </summary>
        void Discover()
        {
            List<Ixdarel> found = new List<Ixdarel>();
            foreach (KeyValuePair<string, Dictionary<string, string>> section in ReadIni())
            {
                if (string.Equals(section.Key, "Core", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string finderId = IniFile.Get(section.Value, "FinderId", "");
                Ixdarel device = Ixdareles.Find(delegate(Ixdarel known) { return known.FinderId == finderId; });
                if (device == null)
                {
                    device = new Ixdarel(section.Value);
                    device.DeviceOpened += OnDeviceEvent;
                    device.DeviceClosed += OnDeviceEvent;
                }
                found.Add(device);
            }
            foreach (Ixdarel lost in Ixdareles.FindAll(delegate(Ixdarel known) { return !found.Contains(known); }))
            {
                lost.DeviceOpened -= OnDeviceEvent;
                lost.DeviceClosed -= OnDeviceEvent;
            }
            Ixdareles.Clear();
            Ixdareles.AddRange(found);
        }

        void OnDeviceEvent(object sender, RequestCompletedEventArgs eventArgs)
        {
            SlingSDKEventHandler handler = SlingSDKEvent;
            if (handler != null)
            {
                handler(sender, eventArgs);
            }
        }

        static void Mix(byte[] data, string key)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(key) ? DefaultKey : key);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= keyBytes[i % keyBytes.Length];
            }
        }
    }

    /// <summary>
    /// The devices found. The stand-in's discovery reads the ini file again; LANDiscoveryTimeout
    /// is only kept.
    /// </summary>
    public class IxdarelCollection : List<Ixdarel>
    {
        /// <summary>
        /// Raised after each round of discovery, when the collection holds the devices found.
        /// </summary>
        public event EventHandler<RequestCompletedEventArgs> DiscoveryFinished;

        readonly Action _discover;
        readonly DeviceThread _thread = new DeviceThread();
        Timer _timer;

        internal IxdarelCollection(Action discover)
        {
            _discover = discover;
        }

        /// <summary>
        /// Enabling runs a round at once, then one every LANAutoRefreshInterval milliseconds
        /// (none more when it is 0).
        /// </summary>
        public bool LANAutoRefreshEnabled
        {
            get { return _timer != null; }
            set
            {
                if (value == LANAutoRefreshEnabled)
                {
                    return;
                }
                if (value)
                {
                    _timer = new Timer(delegate { _thread.Post(Refresh); }, null, 0, LANAutoRefreshInterval > 0 ? LANAutoRefreshInterval : Timeout.Infinite);
                }
                else
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        public int LANAutoRefreshInterval { get; set; }
        public int LANDiscoveryTimeout { get; set; }

        void Refresh()
        {
            _discover();
            EventHandler<RequestCompletedEventArgs> handler = DiscoveryFinished;
            if (handler != null)
            {
                handler(this, new RequestCompletedEventArgs(RequestCompletionStatus.Complete, null));
            }
        }
    }

    public class ProxySettings
    {
        public string ServerURL { get; set; }
        public uint Port { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
    }

    public class NetworkSettings
    {
        public event EventHandler<RequestCompletedEventArgs> TestProxyCompleted;

        readonly DeviceThread _thread = new DeviceThread();
        volatile bool _cancelled;

        public NetworkSettings()
        {
            ProxySettings = new ProxySettings();
        }

        public SlingCore.NetworkConnectionType ConnectionType { get; set; }

        public ProxySettings ProxySettings { get; private set; }

        /// <summary>
        /// Checks that the proxy server accepts a TCP connection (always Success for a direct
        /// connection); Cancelled when CancelProxyTest came first.
        /// </summary>
        public void TestProxy()
        {
            bool direct = ConnectionType == SlingCore.NetworkConnectionType.Direct;
            string host = ProxySettings.ServerURL ?? "";
            int port = (int)ProxySettings.Port;
            int scheme = host.IndexOf("://", StringComparison.Ordinal);
            host = (scheme >= 0 ? host.Substring(scheme + 3) : host).TrimEnd('/');
            _cancelled = false;
            _thread.Post(delegate
            {
                RequestCompletionStatus status = RequestCompletionStatus.Success;
                if (!direct)
                {
                    try
                    {
                        using (TcpClient client = new TcpClient())
                        {
                            client.Connect(host, port);
                        }
                    }
                    catch (Exception)
                    {
                        status = RequestCompletionStatus.Failed;
                    }
                }
                EventHandler<RequestCompletedEventArgs> handler = TestProxyCompleted;
                if (handler != null)
                {
                    handler(this, new RequestCompletedEventArgs(_cancelled ? RequestCompletionStatus.Cancelled : status, null));
                }
            });
        }

        public void CancelProxyTest()
        {
            _cancelled = true;
        }
    }

    /// <summary>
    /// A firmware version and the file that holds it.
    /// </summary>
    public class Firmware
    {
        internal Firmware(string fileName, Version version)
        {
            FileName = fileName;
            Version = version;
        }

        public string FileName { get; private set; }

        public Version Version { get; private set; }
    }

    public class Version : IComparable<Version>
    {
        public Version(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        public int Major { get; private set; }

        public int Minor { get; private set; }

        public static bool TryParse(string text, out Version version)
        {
            string[] parts = (text ?? "").Split('.');
            int major;
            int minor = 0;
            version = null;
            if (parts.Length > 2 || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out major)
                || (parts.Length == 2 && !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out minor)))
            {
                return false;
            }
            version = new Version(major, minor);
            return true;
        }

        public static Version Parse(string text)
        {
            Version version;
            if (!TryParse(text, out version))
            {
                throw new FormatException("Not a version: " + text);
            }
            return version;
        }

        public int CompareTo(Version other)
        {
            return other == null ? 1 : (Major != other.Major ? Major.CompareTo(other.Major) : Minor.CompareTo(other.Minor));
        }

        public string Format()
        {
            return Major.ToString(CultureInfo.InvariantCulture) + "." + Minor.ToString(CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return Format();
        }
    }

    public enum DownloadStatus
    {
        RCDNWLD_STATUS_RC_INFO_FOUND,
        RCDNWLD_STATUS_RC_INFO_NOT_FOUND,
        RCDNWLD_STATUS_FAILED
    }

    public enum RemoteDownloadProgOptions
    {
        RCDNWLD_PROG_START_OFFLINE_DOWNLOAD,
        RCDNWLD_PROG_PROCESSING
    }

    public class RCDownloaderEventArgsSDK : EventArgs
    {
        public RCDownloaderEventArgsSDK(int status, int additionalInfo)
        {
            Status = status;
            AdditionalInfo = additionalInfo;
        }

        public int Status { get; private set; }

        public int AdditionalInfo { get; private set; }
    }

    /// <summary>
    /// Downloads the remote-control package for a device: a GET of the download URL (through the
    /// proxy given), saved as "IR code".spr in the SDK temp folder, with a line in the log file.
    /// </summary>
    public class RCDownloaderSDK
    {
        public delegate void DownloadEventHandlerSDK(object sender, RCDownloaderEventArgsSDK eventArgs);

        public event DownloadEventHandlerSDK RemoteDownloadFinsihed;
        public event DownloadEventHandlerSDK RemoteDownloadProgress;

        readonly DeviceThread _thread = new DeviceThread();
        readonly Dictionary<string, string> _installed = new Dictionary<string, string>();
        IWebProxy _proxy;
        string _url;
        string _logFile;
        string _irCode;
        string _sdkTemp;
        bool _offline;

        public void AddOneRemoteToRCInfo(string remoteSprFile, string versionInfo)
        {
            _installed[remoteSprFile] = versionInfo;
        }

        /// <summary>
        /// mode 1 uses the proxy given; 0 connects directly.
        /// </summary>
        public void PopulateProxyInfo(string userName, string password, string address, int port, int mode)
        {
            _proxy = null;
            if (mode == 1)
            {
                WebProxy proxy = new WebProxy(address, port);
                proxy.Credentials = new NetworkCredential(userName, password);
                _proxy = proxy;
            }
        }

        public void PopulateRCParamsStrings(string downloadUrl, string logFile)
        {
            _url = downloadUrl;
            _logFile = logFile;
        }

        public void PopulateRCInfo(string irCode, string userRemoteTemp, string deviceType, string deviceBrand, string sdkTemp, bool offline)
        {
            _irCode = irCode;
            _sdkTemp = sdkTemp;
            _offline = offline;
        }

        public void StartDownload(object context)
        {
            _thread.Post(delegate
            {
                if (_offline)
                {
                    Raise(RemoteDownloadProgress, 0, (int)RemoteDownloadProgOptions.RCDNWLD_PROG_START_OFFLINE_DOWNLOAD);
                }
                Raise(RemoteDownloadProgress, 0, (int)RemoteDownloadProgOptions.RCDNWLD_PROG_PROCESSING);
                DownloadStatus status;
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Proxy = _proxy;
                        byte[] package = client.DownloadData(_url);
                        status = package.Length > 0 ? DownloadStatus.RCDNWLD_STATUS_RC_INFO_FOUND : DownloadStatus.RCDNWLD_STATUS_RC_INFO_NOT_FOUND;
                        if (package.Length > 0)
                        {
                            File.WriteAllBytes(Path.Combine(_sdkTemp, _irCode + ".spr"), package);
                        }
                    }
                }
                catch (Exception)
                {
                    status = DownloadStatus.RCDNWLD_STATUS_FAILED;
                }
                if (_logFile != null)
                {
                    File.AppendAllText(_logFile, string.Format(CultureInfo.InvariantCulture, "{0:u} {1} ir={2} installed={3}: {4}{5}",
                        DateTime.UtcNow, _url, _irCode, string.Join(",", _installed.Keys), status, Environment.NewLine));
                }
                Raise(RemoteDownloadFinsihed, (int)status, 0);
            });
        }

        void Raise(DownloadEventHandlerSDK handler, int status, int additionalInfo)
        {
            if (handler != null)
            {
                handler(this, new RCDownloaderEventArgsSDK(status, additionalInfo));
            }
        }
    }

    /// <summary>
    /// Reads an ini file: [section] lines, key=value lines, ';' or '#' comments.
    /// </summary>
    internal static class IniFile
    {
        internal static List<KeyValuePair<string, Dictionary<string, string>>> Read(string path)
        {
            List<KeyValuePair<string, Dictionary<string, string>>> sections = new List<KeyValuePair<string, Dictionary<string, string>>>();
            Dictionary<string, string> current = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                // A comment runs from a ';' or '#' at the start or after a blank to the end of the line.
                string line = Regex.Replace(rawLine, @"(^|\s)[;#].*$", "").Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    sections.Add(new KeyValuePair<string, Dictionary<string, string>>(line.Substring(1, line.Length - 2).Trim(), current));
                }
                else if (current != null && equals > 0 && !line.StartsWith(";") && !line.StartsWith("#"))
                {
                    current[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            return sections;
        }

        internal static string Get(Dictionary<string, string> section, string key, string defaultValue)
        {
            string value;
            return section.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
