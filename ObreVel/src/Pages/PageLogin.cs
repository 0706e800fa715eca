/*
 * Login page that sends the typed e-mail and password to an account service asynchronously. It
 * locks the inputs and the OK and logout buttons until the reply arrives. The reply goes to the
 * shared account resource, whose error code picks the message shown; a zero result code clears the
 * fields, hides the page and calls OnExit. Template parts are looked up in OnApplyTemplate, and
 * every later step skips a part that is absent. Logout goes through the account resource by
 * logging in with empty credentials.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObreVel.Core;
using ObreVel.Utilities;
using ObreVel.ZenlaTor;


namespace ObreVel.Pages
{
    public class PageLogin : PageMessageBox
    {
        /// <summary>
        /// Created per page and kept for its lifetime. Its LoginCompleted event is the only route
        /// back after LoginAsync.
        /// </summary>
        private AccountManagerRest _accountManager;
        private TextBlock _errorLabel;
        private TextBox _emailTextBox;
        private PasswordBox _passwordBox;

        public PageLogin()
        {
            _accountManager = new AccountManagerRest();
            _accountManager.LoginCompleted += new ObreVel.ZenlaTor.LoginCompletedEventHandler(AccountManager_LoginCompleted);
            // TryFindResource returns null when the resource is absent, and in that case Url is
            // left unset.
            ConfigSet config = Application.Current.TryFindResource("ConfigSet") as ConfigSet;
            if (config != null)
            {
                _accountManager.Url = config.BaseUrl;
            }
            
            this.ButtonOk += new RoutedEventHandler(PageLogin_ButtonOk);
            this.ButtonCancel += new RoutedEventHandler(PageLogin_ButtonCancel);
        }

        void AccountManager_LoginCompleted(object sender, ObreVel.ZenlaTor.LoginCompletedEventArgs e)
        {
            // LoginAsync answers on a pool thread; the page's controls are its dispatcher's.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new ObreVel.ZenlaTor.LoginCompletedEventHandler(AccountManager_LoginCompleted), sender, e);
                return;
            }
            // Re-enables the inputs first, so the page is usable again whatever the outcome.
            SetInterfaceEnabled(true);
            ProcessLoginCompleted(e.Result);;
            // Success here is judged on the raw result code, separately from the code that
            // ShowLoginErrorText receives from the account resource.
            if (e.Result.ErrorCode == 0)
            {
                ResetInputTextBoxes();
                this.Visibility = Visibility.Hidden;
                this.OnExit();
            }
        }

        /// <summary>
        /// Template parts exist only after this runs. The fields are captured and cleared here, and
        /// OnPageEnter runs again so focus and prefill can reach them.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Button PART_ButtonLDForgot = this.GetTemplateChild("PART_ButtonLDForgot") as Button;
            if (PART_ButtonLDForgot != null)
            {
                PART_ButtonLDForgot.Click += new RoutedEventHandler(ButtonForgot_Click);
            }

            Button PART_ButtonLDCreate = this.GetTemplateChild("PART_ButtonLDCreate") as Button;
            if (PART_ButtonLDCreate != null)
            {
                PART_ButtonLDCreate.Click += new RoutedEventHandler(ButtonCreate_Click);
            }

            Button PART_ButtonLDLogout = this.GetTemplateChild("PART_ButtonLDLogout") as Button;
            if (PART_ButtonLDLogout != null)
            {
                PART_ButtonLDLogout.Click += new RoutedEventHandler(ButtonLogout_Click);
            }

            _emailTextBox = this.GetTemplateChild("PART_TextboxLDEmail") as System.Windows.Controls.TextBox;
            if (_emailTextBox != null)
            {
                _emailTextBox.Text = "";
            }

            _passwordBox = this.GetTemplateChild("PART_PasswordboxLDPassword") as System.Windows.Controls.PasswordBox;
            if (_passwordBox != null)
            {
                _passwordBox.Password = "";
            }

            _errorLabel = this.GetTemplateChild("PART_TextblockLDError") as System.Windows.Controls.TextBlock;
            if (_errorLabel != null)
            {
                _errorLabel.Text = "";
            }

            OnPageEnter();
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();

            if (_emailTextBox != null)
            {
                // Keyboard focus only takes on a visible element, so a hidden box gets a one-shot
                // handler that focuses it once it is shown.
                if (_emailTextBox.IsVisible)
                    Keyboard.Focus(_emailTextBox);
                else
                    _emailTextBox.IsVisibleChanged += new DependencyPropertyChangedEventHandler(EmailTextBox_IsVisibleChanged);
            }
            
            PrivoLor privoLor = Application.Current.FindResource("PrivoLor") as PrivoLor;
            // A logged-in account's stored credentials are copied back into the fields, so
            // reopening the page shows the current login.
            if (privoLor != null && privoLor.UserIsLoggedIn && _passwordBox != null && _emailTextBox != null)
            {
                _passwordBox.Password = privoLor.AccountPassword;
                _emailTextBox.Text = privoLor.AccountUserName;
            }
        }

        void PageLogin_ButtonOk(object sender, RoutedEventArgs e)
        {
            // If either template part is absent, nothing is sent and the interface stays enabled.
            if (_emailTextBox != null && _passwordBox != null )
            {
                SetInterfaceEnabled(false);
                // The OK button stays disabled until LoginCompleted re-enables it, so no second
                // request can be started from it meanwhile.
                _accountManager.LoginAsync(_emailTextBox.Text, _passwordBox.Password, true);
            }
        }

        void PageLogin_ButtonCancel(object sender, RoutedEventArgs e)
        {
            // Cancel clears the fields and hides the page without calling OnExit, unlike a
            // successful login.
            ResetInputTextBoxes();
            this.Visibility = Visibility.Hidden;
        }

        // Attach to button event in XAML to launch privolor creation
        private void ButtonCreate_Click(object sender, RoutedEventArgs e)
        {
            ConfigSet config = (ConfigSet)Application.Current.Resources["ConfigSet"];
            ObreVel.Core.SelleVan player = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];

            // An empty or null URL setting opens nothing.
            string url = config.AccountHomePage;
            if ( ! string.IsNullOrEmpty( url ) )
            {
                player.OpenExternalLink(url);
            }
        }

        // Attach to button event in XAML to open the forgotten password page
        private void ButtonForgot_Click(object sender, RoutedEventArgs e)
        {
            ConfigSet config = (ConfigSet)Application.Current.Resources["ConfigSet"];
            ObreVel.Core.SelleVan player = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];

            string url = config.ForgotPassword;
            if (!string.IsNullOrEmpty(url) )
            {
                player.OpenExternalLink(url);
            }
        }

        // Attach to button event in XAML to log out of the privolor
        private void ButtonLogout_Click(object sender, RoutedEventArgs e)
        {
            PrivoLor privoLor = Application.Current.FindResource("PrivoLor") as PrivoLor;
            // Logout is done by logging in with empty credentials. LoginComplete is subscribed
            // first so the page is re-enabled when that call finishes.
            if ( privoLor != null && privoLor.UserIsLoggedIn)
            {
                SetInterfaceEnabled(false);
                privoLor.LoginComplete += new EventHandler(account_LogoutComplete);
                privoLor.Login("", "");
                Keyboard.Focus(_emailTextBox);
            }
        }

        /// <summary>
        /// One-shot handler: it re-enables the page, then detaches itself from LoginComplete.
        /// </summary>
        void account_LoginComplete(Object sender, EventArgs e)
        {
            SetInterfaceEnabled(true);
            PrivoLor privoLor = Application.Current.FindResource("PrivoLor") as PrivoLor;
            if (privoLor != null)
                privoLor.LoginComplete -= new EventHandler(account_LoginComplete);
        }

        /// <summary>
        /// One-shot handler for the logout started in ButtonLogout_Click. It re-enables the page
        /// and detaches itself so a later login does not run it again.
        /// </summary>
        void account_LogoutComplete(Object sender, EventArgs e)
        {
            SetInterfaceEnabled(true);
            PrivoLor privoLor = Application.Current.FindResource("PrivoLor") as PrivoLor;
            if (privoLor != null)
                privoLor.LoginComplete -= new EventHandler(account_LogoutComplete);

            // If we were successful the processing of the login in PrivoLor set ... updated the ixdareles and privolors
            // so we need to clear our login fields
            //
            if (!privoLor.UserIsLoggedIn)
            {
                // Fields are cleared only when the account reports it is no longer logged in;
                // otherwise they keep what was shown.
                ResetInputTextBoxes();
            }
        }
        
        private void ProcessLoginCompleted(LogInResult e)
        {
            // Stays 0 when the account resource is absent, and ShowLoginErrorText treats 0 as
            // success, hiding the page.
            int errorCode = 0;
            PrivoLor privoLor = Application.Current.FindResource("PrivoLor") as PrivoLor;;
            if (privoLor != null)
            {
                // We need these values to so we can login the selected privolor
                //
                privoLor.AccountPassword = _passwordBox.Password;
                privoLor.AccountUserName = _emailTextBox.Text;
                // The account's returned code, not e.ErrorCode, decides the message shown, and the
                // two can differ.
                errorCode = privoLor.ProcessLoginResult(e);
            }
            ShowLoginErrorText(errorCode);
        }

        /// <summary>
        /// The OK and logout buttons are fetched through GetTemplateChild on each call, since only
        /// the text fields are cached.
        /// </summary>
        private void SetInterfaceEnabled(bool isEnabled)
        {
            if (_emailTextBox != null && _passwordBox != null)
            {
                _emailTextBox.IsEnabled = isEnabled;
                _passwordBox.IsEnabled = isEnabled;
            }

            Button btn = this.GetTemplateChild("PART_ButtonOk") as System.Windows.Controls.Button;
            if (btn != null)
            {
                btn.IsEnabled = isEnabled;
            }

            btn = this.GetTemplateChild("PART_ButtonLDLogout") as System.Windows.Controls.Button;
            if (btn != null)
            {
                btn.IsEnabled = isEnabled;            
            }
        }

        private void ResetInputTextBoxes()
        {
            if (_emailTextBox != null && _passwordBox != null)
            {
                _emailTextBox.Text = "";
                _passwordBox.Password = "";
                // Hides the error label too, so a stale message does not show when the page
                // returns.
                if (_errorLabel != null)
                {
                    _errorLabel.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Starts from "Unknown error", so any code outside the listed cases, and
        /// MobileSavingError, which sets no text, still shows that text. Example: InvalidPassword
        /// shows "Invalid password", while Ok hides both the label and the page.
        /// </summary>
        private void ShowLoginErrorText(int code)
        {
            if (_errorLabel != null)
            {
                _errorLabel.Visibility = Visibility.Visible;
                _errorLabel.Text = "Unknown error";
               
                switch ((ServiceErrorCode)code)
                {
                    case ServiceErrorCode.Ok:
                        this.Visibility = Visibility.Hidden;
                        _errorLabel.Visibility = Visibility.Hidden;
                        _errorLabel.Text = "";
                        break;
                    case ServiceErrorCode.ServiceUnavailable:
                        _errorLabel.Text = "Service unavailable";
                        break;
                    case ServiceErrorCode.Failed:
                        _errorLabel.Text = "Operation failed";
                        break;
                    case ServiceErrorCode.UserExist:
                        _errorLabel.Text = "User exists";
                        break;
                    case ServiceErrorCode.InvalidEmail:
                        _errorLabel.Text = "Invalid e-mail";
                        break;
                    case ServiceErrorCode.InvalidPassword:
                        _errorLabel.Text = "Invalid password";
                        break;
                    case ServiceErrorCode.UserNotFound:
                        _errorLabel.Text = "User not found";
                        break;
                    case ServiceErrorCode.AccountNotConfirmed:
                        _errorLabel.Text = "Account not confirmed";
                        break;
                    case ServiceErrorCode.MobileSavingError:
                        break;
                }
            }
        }

        /// <summary>
        /// One-shot handler: it focuses the box if the box became visible, then detaches itself so
        /// later visibility changes don't move focus.
        /// </summary>
        private void EmailTextBox_IsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox email = (TextBox)sender;

            if (email.IsVisible)
                Keyboard.Focus(email);

            email.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(EmailTextBox_IsVisibleChanged);
        }
    }
}
