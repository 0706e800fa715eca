/*
 * The prompt shown while a device is being connected, or when connecting failed: Status is the
 * text shown (set by the screen from the "PageConnecting/..." messages), and its Cancel button
 * (PART_ButtonCancel, raised as ButtonCancel) gives up the connection.
 */
using System.Windows;

namespace ObreVel.Pages
{
    public class PageConnecting : PageMessageBox
    {
        public static DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(string), typeof(PageConnecting));

        public string Status
        {
            get { return (string)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }
    }
}
