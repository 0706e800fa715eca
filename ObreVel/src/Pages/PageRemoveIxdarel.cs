/*
 * The prompt that removes the device picked in the directory (part PART_PageMessageBoxDelete): OK
 * stops watching it if it is being watched and takes it out of the directory's list and the
 * member's account (IxdarelProperties.Remove); OK and Cancel leave through Exit.
 */
using System.Windows;
using ObreVel.Core;

namespace ObreVel.Pages
{
    public class PageRemoveIxdarel : PageMessageBox
    {
        public PageRemoveIxdarel()
        {
            ButtonOk += new RoutedEventHandler(PageRemoveIxdarel_ButtonOk);
            ButtonCancel += new RoutedEventHandler(PageRemoveIxdarel_ButtonCancel);
        }

        private void PageRemoveIxdarel_ButtonOk(object sender, RoutedEventArgs e)
        {
            SlingDirectoryXAML ixdarelDirectory = (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];
            IxdarelXAML ixdarel = ixdarelDirectory.SelectIxdarel;
            if (ixdarel != null)
            {
                if (ixdarel == ixdarelDirectory.CurrentIxdarel)
                {
                    ((ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"]).RaiseDisconnect();
                }
                IxdarelProperties.Remove(ixdarelDirectory, ixdarel, (PrivoLor)Application.Current.Resources["PrivoLor"]);
            }
            OnExit();
        }

        private void PageRemoveIxdarel_ButtonCancel(object sender, RoutedEventArgs e)
        {
            OnExit();
        }
    }
}
