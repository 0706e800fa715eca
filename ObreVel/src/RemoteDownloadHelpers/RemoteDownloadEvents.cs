/*
 * What RcDownloaderHelper tells its subscribers: the progress of a remote-control download, and
 * after a download, that the remotes are to be reset and then reloaded.
 */
using System;

namespace RemoteDownloadHelpers
{
    /// <summary>
    /// Carries which DownloadAction subscribers should take when new remotes arrive.
    /// </summary>
    public class RemoteDownloadArgs : EventArgs
    {
        public RemoteDownloadArgs() : base() { }
        
        public DownloadAction enAction;
    }

    public enum DownloadAction
    {
        ResetRemotes,
        ReloadRemotes
    }

    public delegate void OnNewRemotesAvailable(object source, RemoteDownloadArgs args);

    public delegate void OnDownloadProgress(bool bAnimate);
}
