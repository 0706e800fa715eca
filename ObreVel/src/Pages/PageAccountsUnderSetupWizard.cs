/*
 * Hosts one setup wizard inside the page's template and relays its events; every instance of this
 * page shares that wizard. OnApplyTemplate places the wizard's element into the template grid and
 * subscribes to its completion and close events. The mode methods configure the wizard before it
 * is shown. When the host tries to close the page while the wizard cannot be closed, OnClosing
 * cancels the close, keeps the exit callback and cancels the wizard. The wizard's close event then
 * runs that callback once.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ObreVel.PublicEvents;
using ObreVel.Core;
using System.Windows.Interop;
using ObreVel.Utilities;

namespace ObreVel.Pages
{
    public class PageAccountsUnderSetupWizard : PageBase
    {
        #region Public properties

        /// <summary>
        /// Mirrors the wizard's mode for template bindings. It is true only after
        /// SetAuthorizationMode and false after the standard or reconfiguration setters.
        /// </summary>
        public bool AuthorizationMode
        {
            get { return (bool)GetValue(AuthorizationModeProperty); }
            set { SetValue(AuthorizationModeProperty, value); }
        }

        #endregion Public properties

        #region Public methods

        public PageAccountsUnderSetupWizard()
        {

        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Grid SetupWizardArea;
            if ((SetupWizardArea = (GetTemplateChild("PART_GridSetupWizardArea") as Grid)) != null)
            {
                try
                {
                    // GetWizard is the shared static wizard's element. Any exception from adding
                    // it is ignored, and the event subscriptions below still run.
                    SetupWizardArea.Children.Add(setupWizard.GetWizard);
                }
                catch (Exception)
                { }
            }

            // These handlers are added each time the template is applied, and through them the
            // static wizard keeps this page reachable.
            setupWizard.AuthorizationComplete += new EventHandler(SetupWizardAuthorizationComplete);
            setupWizard.CloseDialogEvent += new EventHandler(setupWizard_CloseDialogEvent);
        }

        void setupWizard_CloseDialogEvent(object sender, EventArgs e)
        {
            // A close that OnClosing deferred is completed here with false. The callback is
            // cleared so it cannot run twice. When no close is pending, the page exits normally.
            if (_exitAction != null)
            {
                _exitAction(false);
                _exitAction = null;
            }
            else
            {
                this.OnExit();
            }
        }

        public void SetAuthorizationMode()
        {
            // Every mode setter writes all four connection fields, so values left from an earlier
            // mode are not carried over.
            setupWizard.SetMode(SetupWizardMode.Authorization);
            setupWizard.SetFinderId("");
            setupWizard.SetPassword("");
            setupWizard.SetIPAddress("");
            setupWizard.SetPort(0);
            AuthorizationMode = true;
        }

        public void SetStandardMode()
        {
            setupWizard.SetMode(SetupWizardMode.Standard);
            setupWizard.SetFinderId("");
            setupWizard.SetPassword("");
            setupWizard.SetIPAddress("");
            setupWizard.SetPort(0);
            AuthorizationMode = false;
        }

        public void SetReconfigurationMode(string finderId, string password)
        {
            // Reconfigures by finder id. The address and port overload below is the alternative,
            // and each one clears the other's fields.
            setupWizard.SetMode(SetupWizardMode.Reconfiguration);
            setupWizard.SetFinderId(finderId);
            setupWizard.SetPassword(password);
            setupWizard.SetIPAddress("");
            setupWizard.SetPort(0);
            AuthorizationMode = false;
        }

        public void SetReconfigurationMode(string ipAddress, int port, string password)
        {
            setupWizard.SetMode(SetupWizardMode.Reconfiguration);
            setupWizard.SetFinderId("");
            setupWizard.SetPassword(password);
            setupWizard.SetIPAddress(ipAddress);
            setupWizard.SetPort(port);
            AuthorizationMode = false;
        }

        public void SetSessionId(string sessionId)
        {
            setupWizard.SetSessionId(sessionId);
        }

        public event RoutedEventHandler AuthorizationComplete;

        /// <summary>
        /// Raised with null event data when the wizard reports completion through
        /// SetupWizardAuthorizationComplete.
        /// </summary>
        private void OnAuthorizationComplete()
        {
            if (AuthorizationComplete != null)
                AuthorizationComplete(this, null);
        }

        private void SetupWizardAuthorizationComplete(object sender, EventArgs e)
        {
            this.OnAuthorizationComplete();
        }

        public void CancelWizard()
        {
            setupWizard.CancelWizard();
        }

        public override void OnPageEnter()
        {
            // Reset on every entry so the page starts out closable; OnClosing reads this flag.
            setupWizard.CanBeClosed = true;
            base.OnPageEnter();
        }

        public override void OnPageLeave()
        {
            // Leaving the page releases the wizard's web browser, but the wizard object stays
            // alive because it is static.
            setupWizard.DisposeWebBrowser();
            base.OnPageLeave();
        }

        /// <summary>
        /// Exit callback held while a close waits for the wizard to cancel; it is null when no
        /// close is pending.
        /// </summary>
        private PageBase.ClosingDelegate _exitAction = null;

        public override void OnClosing(CancelEventArgs e, PageBase.ClosingDelegate exitAction)
        {
            // When the wizard allows closing, nothing changes here and the host's close goes
            // ahead.
            if (!setupWizard.CanBeClosed)
            {
                e.Cancel = true;
                _exitAction = exitAction;
                CancelWizard();
            }
        }
        #endregion Public methods

        #region Constructors

        #endregion Constructors
        #region Private properties
        #endregion Private properties
        #region Public dependency properties
        public static DependencyProperty AuthorizationModeProperty =
            DependencyProperty.Register("AuthorizationMode", typeof(bool), typeof(PageAccountsUnderSetupWizard));
        #endregion Public dependency properties
        #region Public static properties        
        /// <summary>
        /// Static, so all page instances and template applications share one wizard and its state.
        /// </summary>
        public static SetupWizard setupWizard = new SetupWizard();
        #endregion Public static properties
    }
}
