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
        public void RegisterForDownloadEvent(OnNewRemotesAvaialable handler)
        {
            RcDownloaderHelper helper = RcDownloaderHelper.RemoteDownloader;
            helper.NewRemotesAvailableEvnet += handler;
            helper.RemoteSelectionChangedEvent -= new RemoteSelectionChanged(OnRemoteSelected);
            helper.RemoteSelectionChangedEvent += new RemoteSelectionChanged(OnRemoteSelected);
        }

        public void UnRegisterForDownloadEvent(OnNewRemotesAvaialable handler)
        {
            RcDownloaderHelper.RemoteDownloader.NewRemotesAvailableEvnet -= handler;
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
