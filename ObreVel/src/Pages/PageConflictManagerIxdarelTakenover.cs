/*
 * Message page that exposes an address and an account name as bindable text. On entry it resets
 * the video viewport host of the current box's player and moves keyboard focus to its OK button.
 * Entry stops early if the box directory resource, its current box or that box's player entry is
 * absent, and in that case focus is not set either.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ObreVel.Core;


namespace ObreVel.Pages
{
    public class PageConflictManagerIxdarelTakenover : PageMessageBox
    {
        public static DependencyProperty IPAddressProperty = DependencyProperty.Register("IPAddress", typeof(String), typeof(PageConflictManagerIxdarelTakenover));
        public String IPAddress
        {
            get
            {
                return (String)GetValue(IPAddressProperty);
            }
            set
            {
                SetValue(IPAddressProperty, value);
            }
        }

        public static DependencyProperty AccountProperty = DependencyProperty.Register("Account", typeof(String), typeof(PageConflictManagerIxdarelTakenover));
        public String Account
        {
            get
            {
                return (String)GetValue(AccountProperty);
            }
            set
            {
                SetValue(AccountProperty, value);
            }
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();

            // The resource dictionary indexer returns null for an absent key, which the check
            // below handles.
            SlingDirectoryXAML IxdarelDirectory = (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];
            if (IxdarelDirectory == null)
                return;

            IxdarelXAML Ixdarel = IxdarelDirectory.CurrentIxdarel;
            if (Ixdarel == null)
                return;

            PlayerStruct playerStruct = PagePlayVideo.PlayersManager.GetPlayerStruct(Ixdarel);
            if (playerStruct == null)
                return;
            playerStruct.ResetViewportHost();

            Button PART_ButtonOk = (Button)this.GetTemplateChild("PART_ButtonOk");
            // The OK button may not be visible yet when the page is entered, and Keyboard.Focus
            // does not take on a hidden element. In that case focus is deferred until the button
            // becomes visible.
            if (PART_ButtonOk != null)
            {
                if (PART_ButtonOk.IsVisible)
                    Keyboard.Focus(PART_ButtonOk);
                else
                    PART_ButtonOk.IsVisibleChanged += new DependencyPropertyChangedEventHandler(okBtnIsVisibleChanged);
            }
        }

        /// <summary>
        /// One-shot handler: it focuses the button if the button became visible, then unsubscribes
        /// so later visibility changes don't move focus. Removing a newly built delegate works
        /// because delegates compare by target and method.
        /// </summary>
        private void okBtnIsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            Button PART_ButtonOk = (Button)sender;

            if (PART_ButtonOk.IsVisible)
                Keyboard.Focus(PART_ButtonOk);

            PART_ButtonOk.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(okBtnIsVisibleChanged);
        }
    }
}
