// Stand-in for the vendor device SDK: the Clip & Sling web service, the Evolution types, COM
// registration, logging (SMLog) and the native trace (NativeLayer.Trace).
using System;
using System.Drawing;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Microsoft.Win32;
using SlingSDK.Core;
using SlingSDK.Evolution;
using SlingSDK.Requests.Utility;

namespace SlingSDK.WebServices
{
    /// <summary>
    /// Cuts a clip out of a player's time-shift buffer and uploads it. The stand-in checks the clip
    /// against the player and reports its steps; there is no video to cut and nothing is sent.
    /// </summary>
    public class ClipAndSlingService
    {
        public enum Status
        {
            IDLE,
            CLIPPING,
            TRANSCODING,
            UPLOADING,
            WIO
        }

        public class OperationInProgressEventArgs : EventArgs
        {
            internal OperationInProgressEventArgs(Status currentStatus, int completionPercentage)
            {
                CurrentStatus = currentStatus;
                CompletionPercentage = completionPercentage;
            }

            public Status CurrentStatus { get; private set; }

            public int CompletionPercentage { get; private set; }
        }

        public delegate void OperationCompletedEventHandler(ClipAndSlingService sender, OperationCompletedEventArgs args);
        public delegate void OperationInProgressEventHandler(ClipAndSlingService sender, OperationInProgressEventArgs args);

        public event OperationCompletedEventHandler OperationCompleted;
        public event OperationInProgressEventHandler OperationInProgress;

        readonly DeviceThread _thread = new DeviceThread();

        /// <summary>
        /// serviceUri is where clips would be uploaded; the stand-in sends nothing there.
        /// </summary>
        public ClipAndSlingService(Uri serviceUri)
        {
            TempPath = Path.GetTempPath();
        }

        public string TempPath { get; set; }

        /// <summary>
        /// Succeeds for a playing player and a range inside its buffer; fails otherwise.
        /// </summary>
        public void Execute(Player player, TimeSpan start, TimeSpan end, string title, Image thumbnail)
        {
            bool valid = player != null && player.State == PlayerState.Playing && start < end
                && start >= player.MinPlaybackPosition && end <= player.MaxPlaybackPosition;
            _thread.Post(delegate
            {
                if (valid)
                {
                    foreach (Status step in new Status[] { Status.CLIPPING, Status.TRANSCODING, Status.UPLOADING })
                    {
                        for (int percentage = 0; percentage <= 100; percentage += 50)
                        {
                            OperationInProgressEventHandler progress = OperationInProgress;
                            if (progress != null)
                            {
                                progress(this, new OperationInProgressEventArgs(step, percentage));
                            }
                        }
                    }
                }
                OperationCompletedEventHandler handler = OperationCompleted;
                if (handler != null)
                {
                    handler(this, new OperationCompletedEventArgs(valid
                        ? OperationCompletedEventArgs.CompletionStatus.COMPLETION_STATUS_SUCCEEDED
                        : OperationCompletedEventArgs.CompletionStatus.COMPLETION_STATUS_FAILED));
                }
            });
        }
    }
}

namespace SlingSDK.Evolution
{
    public class OperationCompletedEventArgs : EventArgs
    {
        public enum CompletionStatus
        {
            COMPLETION_STATUS_SUCCEEDED,
            COMPLETION_STATUS_FAILED,
            COMPLETION_STATUS_CANCELED
        }

        public OperationCompletedEventArgs(CompletionStatus status)
        {
            Status = status;
        }

        public CompletionStatus Status { get; private set; }
    }

    /// <summary>
    /// The id a device is found by; it reads as its text.
    /// </summary>
    public class FinderId
    {
        readonly string _value;

        public FinderId(string value)
        {
            _value = value ?? "";
        }

        public static implicit operator string(FinderId finderId)
        {
            return finderId == null ? null : finderId._value;
        }

        public override string ToString()
        {
            return _value;
        }
    }
}

namespace SlingSDK.COM
{
    /// <summary>
    /// Registers an ActiveX control: key is the class key regasm gives
    /// ("HKEY_CLASSES_ROOT\CLSID\{...}").
    /// </summary>
    public static class ComUtils
    {
        const string Categories = @"Implemented Categories\";
        const string SafeForScripting = "{7DD95801-9882-11CF-9FA9-00AA006C42C4}";
        const string SafeForInitializing = "{7DD95802-9882-11CF-9FA9-00AA006C42C4}";

        public static void RegisterControl(string key)
        {
            using (RegistryKey classKey = OpenClassKey(key))
            {
                classKey.CreateSubKey("Control").Close();
            }
        }

        public static void UnregisterControl(string key)
        {
            using (RegistryKey classKey = OpenClassKey(key))
            {
                classKey.DeleteSubKeyTree("Control", false);
            }
        }

        public static void RegisterSafety(string key)
        {
            using (RegistryKey classKey = OpenClassKey(key))
            {
                classKey.CreateSubKey(Categories + SafeForScripting).Close();
                classKey.CreateSubKey(Categories + SafeForInitializing).Close();
            }
        }

        public static void UnregisterSafety(string key)
        {
            using (RegistryKey classKey = OpenClassKey(key))
            {
                classKey.DeleteSubKeyTree(Categories + SafeForScripting, false);
                classKey.DeleteSubKeyTree(Categories + SafeForInitializing, false);
            }
        }

        static RegistryKey OpenClassKey(string key)
        {
            return Registry.ClassesRoot.CreateSubKey(key.Substring(key.IndexOf('\\') + 1));
        }
    }
}

namespace SlingSDK
{
    /// <summary>
    /// The SDK's log4net loggers; InitLogger writes them to SlingSDK.log in the folder given.
    /// </summary>
    public static class SMLog
    {
        static string _logFolder;

        public static ILog InitLogger(Type type, string folder)
        {
            if (!string.IsNullOrEmpty(folder) && folder != _logFolder)
            {
                _logFolder = folder;
                FileAppender appender = new FileAppender();
                appender.File = Path.Combine(folder, "SlingSDK.log");
                appender.Layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
                appender.ActivateOptions();
                BasicConfigurator.Configure(appender);
            }
            return GetLogger(type);
        }

        public static ILog GetLogger(Type type)
        {
            return LogManager.GetLogger(type);
        }
    }
}

namespace NativeLayer
{
    /// <summary>
    /// The native layer's trace, written to System.Diagnostics.Trace.
    /// </summary>
    public static class Trace
    {
        public static void WriteInformation(int level, string format, params object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            System.Diagnostics.Trace.WriteLine(message, "Information " + level);
        }
    }
}
