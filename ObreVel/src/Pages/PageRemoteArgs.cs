/*
 * The remote picked in the list of installed remotes (PART_ListRemoteControls), as
 * RcDownloaderHelper relays it through RemoteSelectionChanged.
 */
using System;

namespace ObreVel.Pages
{
    public class PageRemoteArgs : EventArgs
    {
        public PageRemoteArgs(string remoteSprName)
        {
            RemoteSprName = remoteSprName;
        }

        /// <summary>
        /// The package file name of the remote in the Remotes folder, such as "tv1.spr".
        /// </summary>
        public string RemoteSprName { get; private set; }
    }

    public delegate void RemoteSelectionChanged(object source, PageRemoteArgs args);
}
