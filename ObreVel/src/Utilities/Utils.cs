/*
 * Application-wide helpers: tracing, the program and data folders, pumping pending dispatcher
 * work, and stepping through an enum's values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;

namespace ObreVel.Utilities
{
    public class Utils
    {
        private static readonly Utils _instance = new Utils();

        public static Utils Instance
        {
            get { return _instance; }
        }

        private string _sdkPath;

        /// <summary>
        /// The folder of the program and its SDK files (remotes, skins); set at start-up.
        /// </summary>
        public string SDKPath
        {
            get { return _sdkPath; }
            set { _sdkPath = value; }
        }

        /// <summary>
        /// The user's data folder of the program under the local application data.
        /// </summary>
        public string LocalAppPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + DefinedValues.APP_NAME_PATH; }
        }

        public string GetLocationPath()
        {
            return LocalAppPath;
        }

        public static void TraceInformation(string format, params object[] args)
        {
            Trace.TraceInformation(format, args);
        }

        public static void TraceException(Exception e)
        {
            Trace.TraceError(e.ToString());
        }

        /// <summary>
        /// Runs the work queued on the current dispatcher before returning.
        /// </summary>
        public static void ProcessEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(delegate(object f) { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }

        public static void DoEvents()
        {
            ProcessEvents();
        }

        /// <summary>
        /// The value declared after the given one, and the first after the last.
        /// </summary>
        public static T GetNextEnumValue<T>(T value)
        {
            T[] values = (T[])Enum.GetValues(typeof(T));
            int index = Array.IndexOf(values, value);
            return values[(index + 1) % values.Length];
        }
    }

    public static class DateTimeUtils
    {
        /// <summary>
        /// A time part in two digits, so 7 gives "07".
        /// </summary>
        public static string FormatTime(int value)
        {
            return value.ToString("00");
        }
    }

    /// <summary>
    /// A stored password is kept encrypted under a key and written as Base64.
    /// </summary>
    public static class EncDec
    {
        public static string Encrypt(string plainText, string key)
        {
            MemoryStream plain = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(plainText == null ? string.Empty : plainText));
            MemoryStream cipher = new MemoryStream();
            if (!CryptoMemoryStream.EncryptStream(plain, cipher, key))
                return string.Empty;
            return Convert.ToBase64String(cipher.ToArray());
        }

        /// <summary>
        /// Gives the empty string when the text is not one that Encrypt wrote under this key.
        /// </summary>
        public static string Decrypt(string cipherText, string key)
        {
            if (string.IsNullOrEmpty(cipherText))
                return string.Empty;
            try
            {
                MemoryStream cipher = new MemoryStream(Convert.FromBase64String(cipherText));
                MemoryStream plain = new MemoryStream();
                if (!CryptoMemoryStream.DecryptStream(cipher, plain, key))
                    return string.Empty;
                return System.Text.Encoding.UTF8.GetString(plain.ToArray());
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }
    }

    public static class PackageUtils
    {
        public static void CopyStream(Stream target, Stream source)
        {
            CryptoMemoryStream.CopyStream(source, target);
        }

        /// <summary>
        /// Reads a part of the package file, loading that package first when it is not the
        /// current one or when reload is asked for.
        /// </summary>
        public static Stream GetStreamFromPackage(string packageName, Uri partUri, bool reload)
        {
            if (reload || CurrPackage.m_strPackageName != packageName)
                CurrPackage.LoadPackage(packageName);
            return CurrPackage.GetStreamFromPackage(partUri);
        }
    }

    public static class ScreenSaverUtils
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint flags);

        /// <summary>
        /// Keeps the display on, so the screen saver does not start while video plays.
        /// </summary>
        public static void DisableScreenSave()
        {
            SetThreadExecutionState(ES_CONTINUOUS | ES_DISPLAY_REQUIRED);
        }

        public static void RestoreScreenSave()
        {
            SetThreadExecutionState(ES_CONTINUOUS);
        }
    }
}
