/*
 * The text of a remote-control button. The generated skin's label styles (keyed by the layout's
 * ImageList ids) set its font and colour, with triggers on IsMouseOver and on IsClicked, which
 * the RemoteButton showing it keeps equal to its own IsPressed.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObreVel.Controls
{
    public class ClickLabel : Label
    {
        public static readonly DependencyProperty IsClickedProperty =
            DependencyProperty.Register("IsClicked", typeof(bool), typeof(ClickLabel), new FrameworkPropertyMetadata(false));

        public bool IsClicked
        {
            get { return (bool)GetValue(IsClickedProperty); }
            set { SetValue(IsClickedProperty, value); }
        }
    }
}
