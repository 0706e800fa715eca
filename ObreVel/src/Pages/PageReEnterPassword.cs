/*
 * Password prompt built on PageMessageBox that resets itself on each entry. IsBlocked goes false
 * and SavePassword true, the password box is cleared and focused, and LoginAsAdmin follows the
 * account type of the bound Ixdarel's session. The OK button is enabled only while the box holds
 * text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObreVel.Core;

namespace ObreVel.Pages
{
    public class PageReEnterPassword : PageMessageBox
    {
        private PasswordBox _passwordBox;

        public static DependencyProperty IxdarelProperty = DependencyProperty.Register("Ixdarel", typeof(IxdarelXAML), typeof(PageReEnterPassword));
        public IxdarelXAML Ixdarel
        {
            get { return (IxdarelXAML)GetValue(IxdarelProperty); }
            set { SetValue(IxdarelProperty, value); }
        }

        public static DependencyProperty IsBlockedProperty = DependencyProperty.Register("IsBlocked", typeof(bool), typeof(PageReEnterPassword));
        public bool IsBlocked
        {
            get { return (bool)GetValue(IsBlockedProperty); }
            set { SetValue(IsBlockedProperty, value); }
        }

        public static DependencyProperty LoginAsAdminProperty = DependencyProperty.Register("LoginAsAdmin", typeof(bool), typeof(PageReEnterPassword));
        public bool LoginAsAdmin
        {
            get { return (bool)GetValue(LoginAsAdminProperty); }
            set { SetValue(LoginAsAdminProperty, value); }
        }

        public static DependencyProperty SavePasswordProperty = DependencyProperty.Register("SavePassword", typeof(bool), typeof(PageReEnterPassword));
        public bool SavePassword
        {
            get { return (bool)GetValue(SavePasswordProperty); }
            set { SetValue(SavePasswordProperty, value); }
        }

        /// <summary>
        /// Goes through the PART_PasswordBoxPassword template element by name, so it depends on the
        /// template having been applied.
        /// </summary>
        public string Password
        {
            get { return GetPasswordBoxText("PART_PasswordBoxPassword"); }
            set { SetTextToPasswordBox("PART_PasswordBoxPassword", value); }
        }

        public PageReEnterPassword()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The reset also runs here, because GetTemplateChild returns the password box only
            // once the template exists.
            OnPageEnter();
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();
            IsBlocked = false;
            SavePassword = true;
            _passwordBox = GetTemplateChild("PART_PasswordBoxPassword") as PasswordBox;
            if (_passwordBox != null)
            {
                _passwordBox.Password = "";
                // A hidden element cannot take keyboard focus, so focusing waits for the first
                // visibility change.
                if (_passwordBox.IsVisible)
                {
                    Keyboard.Focus(_passwordBox);
                }
                else
                {
                    _passwordBox.IsVisibleChanged += new DependencyPropertyChangedEventHandler(PasswordBox_IsVisibleChanged);
                }

                // Each call adds another subscription. The handler only recomputes the OK button
                // state, so repeats run it again without changing the outcome.
                _passwordBox.PasswordChanged += new RoutedEventHandler(PasswordBox_PasswordChanged);
            }
            if (Ixdarel != null)
            {
                SlingSDK.Core.IxdarelSession session = Ixdarel.Ixdarel.Session;
                // Only an Admin account type on the session sets LoginAsAdmin true.
                LoginAsAdmin = session.UserAccountType == SlingSDK.Core.UserAccountType.Admin;
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            Button okButton = GetTemplateChild("PART_ButtonOk") as Button;
            // Example: an empty password disables OK, and one typed character enables it.
            okButton.IsEnabled = Password.Length > 0;
        }

        void PasswordBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = (PasswordBox)sender;
            if (passwordBox.IsVisible)
            {
                Keyboard.Focus(passwordBox);
            }
            // The handler removes itself after the first change, so focus is taken at most once
            // per wait.
            passwordBox.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(PasswordBox_IsVisibleChanged);
        }
    }
}
