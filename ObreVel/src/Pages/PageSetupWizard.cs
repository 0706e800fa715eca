/*
 * Hosts one process-wide setup wizard inside the page template and relays its events.
 * Authorization completion is re-raised as AuthorizationComplete, and the wizard's close request
 * either runs a deferred exit action or exits the page. The Set methods configure the shared
 * wizard's mode and credentials before use. A close attempt while CanBeClosed is false is
 * cancelled and turned into a wizard cancel, which finishes when the wizard reports closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ObreVel.Core;
using ObreVel.Utilities;
using ObreVel.Managers;

namespace ObreVel.Pages
{
    public class PageSetupWizard : PageBase
    {
        /// <summary>
        /// One wizard instance serves every PageSetupWizard, so mode and credentials set through
        /// any page apply to all.
        /// </summary>
        public static SetupWizard setupWizard = new SetupWizard();
        public static DependencyProperty AuthorizationModeProperty = DependencyProperty.Register("AuthorizationMode", typeof(bool), typeof(PageSetupWizard));
        public bool AuthorizationMode { get { return (bool)GetValue(AuthorizationModeProperty); } set { SetValue(AuthorizationModeProperty, value); } }

        private WinInetInterop winInteropProxy = new WinInetInterop();

        public PageSetupWizard()
        {
            // Delegate equality includes the target, so this removal only matches handlers of this
            // same page; the static wizard keeps references to every page constructed.
            setupWizard.AuthorizationComplete -= new EventHandler(SetupWizardAuthorizationComplete);
            setupWizard.AuthorizationComplete += new EventHandler(SetupWizardAuthorizationComplete);
            setupWizard.CloseDialogEvent -= new EventHandler(setupWizard_CloseDialogEvent);
            setupWizard.CloseDialogEvent += new EventHandler(setupWizard_CloseDialogEvent);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //set control with wizard web browser insinde
            Grid gridSetupWizardArea = GetTemplateChild("PART_GridSetupWizardArea") as Grid;
            if (gridSetupWizardArea != null)
            {
                try
                {
                    // The shared wizard control can sit in only one parent. If it already has one,
                    // Add throws and the catch leaves this grid without it.
                    gridSetupWizardArea.Children.Add(setupWizard.GetWizard);
                }
                catch { }
            }
        }

        /// <summary>
        /// Set only by OnClosing when closing had to wait for the wizard; the next close request
        /// consumes and clears it.
        /// </summary>
        private PageBase.ClosingDelegate _exitAction = null;

        void setupWizard_CloseDialogEvent(object sender, EventArgs e)
        {
            if ( _exitAction != null )
            {
                // A deferred close finishes through the stored action, called with false, instead
                // of OnExit.
                _exitAction( false );
                _exitAction = null;
            }
            else
            {
                OnExit();
            }
        }

        public void SetAuthorizationMode()
        {
            // Every mode setter resets the finder id, password, IP address and port, so values
            // from an earlier mode never carry over. Only this setter sets AuthorizationMode true.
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
            setupWizard.SetMode(SetupWizardMode.Reconfiguration);
            setupWizard.SetFinderId(finderId);
            setupWizard.SetPassword(password);
            setupWizard.SetIPAddress("");
            setupWizard.SetPort(0);
            AuthorizationMode = false;
        }

        /// <summary>
        /// Same mode as the finder-id overload, but for a direct address: the finder id is cleared,
        /// and the address, port and password are set.
        /// </summary>
        public void SetReconfigurationMode(string ipAddress, int port, string password)
        {
            setupWizard.SetMode(SetupWizardMode.Reconfiguration);
            setupWizard.SetFinderId("");
            setupWizard.SetPassword(password);
            setupWizard.SetIPAddress(ipAddress);
            setupWizard.SetPort(port);
            AuthorizationMode = false;
        }

        public void SetFirstTimeConfigurationMode(string finderId, string password)
        {
            setupWizard.SetMode(SetupWizardMode.FirstTimeConfiguration);
            setupWizard.SetFinderId(finderId);
            setupWizard.SetPassword(password);
            setupWizard.SetIPAddress("");
            setupWizard.SetPort(0);
            AuthorizationMode = false;
        }

        public void SetSessionId(string sessionId)
        {
            setupWizard.SetSessionId(sessionId);
        }

        public event RoutedEventHandler AuthorizationComplete;

        private void OnAuthorizationComplete()
        {
            if (AuthorizationComplete != null)
                AuthorizationComplete(this, null);
        }

        private void SetupWizardAuthorizationComplete(object sender, EventArgs e)
        {
            OnAuthorizationComplete();
        }

        public override void OnPageEnter()
        {
            // Set before base.OnPageEnter runs, so the page starts out closable.
            setupWizard.CanBeClosed = true;

            base.OnPageEnter();

            // Querying comes before setup, and OnPageLeave calls RestoreProxySettings on the same
            // proxy object, so entry and leave are expected in pairs.
            winInteropProxy.QueryProxySettings();
            winInteropProxy.SetupSettings();
        }

        public override void OnPageLeave()
        {
            setupWizard.DisposeWebBrowser();
            base.OnPageLeave();

            winInteropProxy.RestoreProxySettings();
        }

        public void CancelWizard()
        {
            setupWizard.CancelWizard();
        }

        public override void OnClosing(CancelEventArgs e, ClosingDelegate exitAction)
        {
            if (!setupWizard.CanBeClosed)
            {
                // The exit action is stored and the wizard is cancelled; the close completes later
                // when the wizard raises CloseDialogEvent.
                e.Cancel = true;
                this._exitAction = exitAction;
                CancelWizard();
            }
        }
        
    }
}
