/*
 * The prompt shown when the device is being watched by another viewer: it shows that viewer's
 * address (IPAddress) and account (Account) and takes the administrator password
 * (PART_PasswordBoxPassword) that takes the device over. The screen answers OK by connecting as
 * administrator with Password to the device this page shows (Ixdarel, the device being watched when
 * it appears), and Cancel by disconnecting. While that connection runs its controls are disabled
 * (EnableControls); SetStatus shows PART_ConflictDlgStatusMsg when the takeover failed.
 */
using System;
using System.Windows;
using ObreVel.Core;

namespace ObreVel.Pages
{
    public class PageConflictManagerDialog : PageMessageBox
    {
        public static DependencyProperty IPAddressProperty = DependencyProperty.Register("IPAddress", typeof(String), typeof(PageConflictManagerDialog));
        public String IPAddress
        {
            get { return (String)GetValue(IPAddressProperty); }
            set { SetValue(IPAddressProperty, value); }
        }

        public static DependencyProperty AccountProperty = DependencyProperty.Register("Account", typeof(String), typeof(PageConflictManagerDialog));
        public String Account
        {
            get { return (String)GetValue(AccountProperty); }
            set { SetValue(AccountProperty, value); }
        }

        public static DependencyProperty IxdarelProperty = DependencyProperty.Register("Ixdarel", typeof(IxdarelXAML), typeof(PageConflictManagerDialog));
        public IxdarelXAML Ixdarel
        {
            get { return (IxdarelXAML)GetValue(IxdarelProperty); }
            set { SetValue(IxdarelProperty, value); }
        }

        public string Password
        {
            get { return GetPasswordBoxText("PART_PasswordBoxPassword"); }
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();

            SlingDirectoryXAML ixdarelDirectory = Application.Current.Resources["IxdarelDirectory"] as SlingDirectoryXAML;
            if (ixdarelDirectory != null)
            {
                Ixdarel = ixdarelDirectory.CurrentIxdarel;
            }
            SetTextToPasswordBox("PART_PasswordBoxPassword", "");
            SetStatus(false);
        }

        public void EnableControls(bool enable)
        {
            EnableElement("PART_PasswordBoxPassword", enable);
            EnableElement("PART_ButtonOk", enable);
        }

        public void SetStatus(bool failed)
        {
            UIElement status = GetTemplateChild("PART_ConflictDlgStatusMsg") as UIElement;
            if (status != null)
            {
                status.Visibility = failed ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
