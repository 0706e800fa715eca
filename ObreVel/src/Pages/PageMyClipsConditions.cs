/*
 * A message-box page whose close, cancel and log-in buttons all hide it by collapsing Visibility.
 * The log-in button also raises ButtonLogin so the host can react.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObreVel.Pages
{
    public class PageMyClipsConditions : PageMessageBox
    {
        public PageMyClipsConditions() : base()
        {
            // ButtonCancel is the base class's event. The same handler is also wired to
            // PART_ButtonCancel below, so either path collapses the page.
            ButtonCancel += new RoutedEventHandler(buttonCancel_Click);
        }

        // ApplyTemplate method
        public override void OnApplyTemplate()
        {
            // Get and hook up events
            base.OnApplyTemplate();
            // Template parts are optional: a part that is missing or is not a Button is skipped
            // rather than failing.
            Button buttonClose = GetTemplateChild("PART_ButtonClose") as Button;
            if (buttonClose != null)
            {
                buttonClose.Click += new RoutedEventHandler(buttonClose_Click);
            }

            Button buttonCancel = GetTemplateChild("PART_ButtonCancel") as Button;
            if (buttonCancel != null)
            {
                buttonCancel.Click += new RoutedEventHandler(buttonCancel_Click);
            }

            Button buttonLogin = GetTemplateChild("PART_ButtonLogIn") as Button;
            if (buttonLogin != null)
            {
                buttonLogin.Click += new RoutedEventHandler(buttonLogin_Click);
            }

            // Runs after the parts are wired; the override here does nothing.
            OnPageEnter();
        }

        public override void OnPageEnter()
        {
        }

        public event RoutedEventHandler ButtonLogin;
        protected virtual void OnButtonLogin()
        {
            // Raised with null event args.
            if (ButtonLogin != null)
                ButtonLogin(this, null);
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }

        private void buttonLogin_Click(object sender, RoutedEventArgs e)
        {
            // Hides the page before raising ButtonLogin, so handlers see it already collapsed.
            Visibility = Visibility.Collapsed;
            OnButtonLogin();
        }
    }
}
