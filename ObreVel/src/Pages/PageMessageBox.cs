/*
 * Message-box page that forwards clicks on its optional OK, Cancel and Skip template buttons as
 * its own events. It also disables the main window's options button while it is shown: OnPageEnter
 * and OnPageLeave toggle that button before calling the base implementation.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObreVel.Pages
{
    public class PageMessageBox : PageBase
    {
        public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(PageMessageBox));

        public event RoutedEventHandler ButtonOk;
        public event RoutedEventHandler ButtonCancel;
        public event RoutedEventHandler ButtonSkip;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each PART_ button is optional; with a template that lacks one, that event is never
            // raised.
            Button okButton = GetTemplateChild("PART_ButtonOk") as Button;
            if (okButton != null)
            {
                okButton.Click += new RoutedEventHandler(buttonOk_Click);
            }

            Button cancelButton = GetTemplateChild("PART_ButtonCancel") as Button;
            if (cancelButton != null)
            {
                cancelButton.Click += new RoutedEventHandler(buttonCancel_Click);
            }

            Button skipButton = GetTemplateChild("PART_ButtonSkip") as Button;
            if (skipButton != null)
            {
                skipButton.Click += new RoutedEventHandler(buttonSkip_Click);
            }
        }

        public override void OnPageEnter()
        {          
            // The options button is changed only when the main window is a SelleVanWindow;
            // otherwise only the base call runs.
            Windows.SelleVanWindow mainWindow = Application.Current.MainWindow as Windows.SelleVanWindow;

            if (mainWindow != null)
            {
                mainWindow.DisableOptionsButton(true);
            }

            base.OnPageEnter();
        }

        public override void OnPageLeave()
        {                                  
            Windows.SelleVanWindow mainWindow = Application.Current.MainWindow as Windows.SelleVanWindow;

            if (mainWindow != null)
            {
                // Re-enables what OnPageEnter disabled, so enter and leave must come in pairs.
                mainWindow.DisableOptionsButton(false);
            }

            base.OnPageLeave();
        }


        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Forward click event
            if (ButtonCancel != null)
            {
                // Raised with this page as sender and fresh RoutedEventArgs, so subscribers see
                // neither the button nor the original event data; nothing happens when there are
                // no subscribers.
                ButtonCancel(this, new RoutedEventArgs());
            }
        }

        void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonOk != null)
            {
                ButtonOk(this, new RoutedEventArgs());
            }
        }

        void buttonSkip_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonSkip != null)
            {
                ButtonSkip(this, new RoutedEventArgs());
            }
        }
    }
}
