/*
 * The prompt shown instead of the program guide when it cannot be shown. Its properties say what is
 * missing, read when it appears: a logged-in account (IsLoggedIn), a device being watched
 * (HasIxdarel), an input set up with a TV listings lineup (IsInputConfigured) and a country and
 * equipment the guide covers (IsEPGSupported). Its buttons hide it and raise ButtonLogin
 * (PART_ButtonLogIn), ButtonIxdarelBrowser (PART_ButtonIxdarelBrowser) and ButtonSetupAssistant
 * (PART_ButtonSetupAssistant) for the screen to open that page; Close and Cancel only hide it.
 */
using System.Windows;
using ObreVel.Core;

namespace ObreVel.Pages
{
    public class PageEPGConditions : PageMessageBox
    {
        /// <summary>
        /// These are registered without metadata, so each stays false until OnPageEnter computes
        /// it. The template can then show only what is missing.
        /// </summary>
        public static DependencyProperty IsLoggedInProperty = DependencyProperty.Register("IsLoggedIn", typeof(bool), typeof(PageEPGConditions));
        public static DependencyProperty HasIxdarelProperty = DependencyProperty.Register("HasIxdarel", typeof(bool), typeof(PageEPGConditions));
        public static DependencyProperty IsInputConfiguredProperty = DependencyProperty.Register("IsInputConfigured", typeof(bool), typeof(PageEPGConditions));
        public static DependencyProperty IsEPGSupportedProperty = DependencyProperty.Register("IsEPGSupported", typeof(bool), typeof(PageEPGConditions));

        public event RoutedEventHandler ButtonLogin;
        public event RoutedEventHandler ButtonIxdarelBrowser;
        public event RoutedEventHandler ButtonSetupAssistant;

        public PageEPGConditions()
        {
            // Cancel, inherited from PageMessageBox, shares Close's handler. It collapses the page
            // and raises none of the three events below.
            ButtonCancel += new RoutedEventHandler(ButtonClose_Click);
        }

        public bool IsLoggedIn
        {
            get { return (bool)GetValue(IsLoggedInProperty); }
            set { SetValue(IsLoggedInProperty, value); }
        }

        public bool HasIxdarel
        {
            get { return (bool)GetValue(HasIxdarelProperty); }
            set { SetValue(HasIxdarelProperty, value); }
        }

        public bool IsInputConfigured
        {
            get { return (bool)GetValue(IsInputConfiguredProperty); }
            set { SetValue(IsInputConfiguredProperty, value); }
        }

        public bool IsEPGSupported
        {
            get { return (bool)GetValue(IsEPGSupportedProperty); }
            set { SetValue(IsEPGSupportedProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            AddClickHandler("PART_ButtonClose", ButtonClose_Click);
            AddClickHandler("PART_ButtonLogIn", ButtonLogin_Click);
            AddClickHandler("PART_ButtonIxdarelBrowser", ButtonIxdarelBrowser_Click);
            AddClickHandler("PART_ButtonSetupAssistant", ButtonSetupAssistant_Click);
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();

            // TryFindResource gives null for a missing resource instead of throwing. A missing
            // account or directory then yields false flags.
            PrivoLor account = Application.Current.TryFindResource("PrivoLor") as PrivoLor;
            SlingDirectoryXAML ixdarelDirectory = Application.Current.TryFindResource("IxdarelDirectory") as SlingDirectoryXAML;
            IxdarelXAML ixdarel = ixdarelDirectory != null ? ixdarelDirectory.CurrentIxdarel : null;

            // Each flag is computed on its own. With no current device, HasIxdarel,
            // IsInputConfigured and IsEPGSupported are all false whatever the account state.
            IsLoggedIn = account != null && account.UserIsLoggedIn;
            HasIxdarel = ixdarel != null;
            // This needs both a configured current input and a lineup. Short-circuit && keeps a
            // null device's members from being read.
            IsInputConfigured = ixdarel != null && ixdarel.CurrentInputIsConfigured && ixdarel.HasLineup;
            // Both the country and the device category must support the guide.
            IsEPGSupported = ixdarel != null && ixdarel.CountrySupportsEPG && ixdarel.DeviceCategorySupportsEPG;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // Collapsed, unlike Hidden, takes no layout space.
            Visibility = Visibility.Collapsed;
        }

        private void ButtonLogin_Click(object sender, RoutedEventArgs e)
        {
            // The page is hidden before the event is raised, so the page the screen opens in
            // response does not sit behind this prompt. The event is raised only when it has
            // subscribers.
            Visibility = Visibility.Collapsed;
            if (ButtonLogin != null)
                ButtonLogin(this, e);
        }

        private void ButtonIxdarelBrowser_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            // The same order applies here: hide first, then raise the event if it has subscribers.
            if (ButtonIxdarelBrowser != null)
                ButtonIxdarelBrowser(this, e);
        }

        private void ButtonSetupAssistant_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            // The same order applies here: hide first, then raise the event if it has subscribers.
            if (ButtonSetupAssistant != null)
                ButtonSetupAssistant(this, e);
        }
    }
}
