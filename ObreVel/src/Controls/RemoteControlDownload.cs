/*
 * The download side of the on-screen remote: the page registers its handler for new remotes with
 * RcDownloaderHelper here, and the remote follows the choice made in the list of installed
 * remotes, which RcDownloaderHelper relays as RemoteSelectionChanged.
 */
using ObreVel.Pages;
using RemoteDownloadHelpers;

namespace ObreVel.Controls
{
    public partial class RemoteControl
    {
        public void RegisterForDownloadEvent(OnNewRemotesAvailable handler)
        {
            RcDownloaderHelper helper = RcDownloaderHelper.RemoteDownloader;
            helper.NewRemotesAvailableEvent += handler;
            helper.RemoteSelectionChangedEvent -= new RemoteSelectionChanged(OnRemoteSelected);
            helper.RemoteSelectionChangedEvent += new RemoteSelectionChanged(OnRemoteSelected);
        }

        public void UnRegisterForDownloadEvent(OnNewRemotesAvailable handler)
        {
            RcDownloaderHelper.RemoteDownloader.NewRemotesAvailableEvent -= handler;
        }

        private void OnRemoteSelected(object source, PageRemoteArgs args)
        {
            if (args.RemoteSprName != null)
            {
                LoadRemote(args.RemoteSprName);
            }
        }
    }
}
