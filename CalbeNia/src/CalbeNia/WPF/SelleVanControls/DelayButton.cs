/*
 * A WPF button whose click can be postponed and forwarded: OnClick either acts at once or starts a
 * Windows Forms timer for Delay milliseconds, and the tick then does the same work once. In both
 * paths the linked TargetButton's Click event is raised first, then this button's own click
 * handling runs.
 */
namespace CalbeNia.WPF.SelleVanControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public class DelayButton : Button
    {
        /// <summary>
        /// Registered under the name Delay with default 0, which means clicks are handled without
        /// waiting.
        /// </summary>
        public static DependencyProperty delayProperty
                = DependencyProperty.Register("Delay", typeof(int), typeof(DelayButton), new PropertyMetadata(0));

        public int Delay
        {
            get { return (int)GetValue(delayProperty); }
            set { SetValue(delayProperty, value); }
        }


        public static DependencyProperty TargetButtonProperty
                = DependencyProperty.Register("TargetButton", typeof(Button), typeof(DelayButton));
        public Button TargetButton
        {
            get { return (Button)GetValue(TargetButtonProperty); }
            set { SetValue(TargetButtonProperty, value); }
        }


        System.Windows.Forms.Timer delayTimer = new System.Windows.Forms.Timer();
        public DelayButton()
        {
            delayTimer.Stop();
            delayTimer.Tick += new EventHandler(delayTimer_Tick);

        }

        void delayTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once per click instead of repeating every
            // interval.
            delayTimer.Stop();
            if (this.TargetButton != null)
            {
                // Raising ClickEvent runs the target's Click handlers with the target as source;
                // it does not call the target's OnClick.
                RoutedEventArgs args = new RoutedEventArgs(ButtonBase.ClickEvent, TargetButton);
                TargetButton.RaiseEvent(args);
            }
            base.OnClick();
        }

        protected override void OnClick()
        {
            if (Delay > 0)
            {
                delayTimer.Interval = Delay;
                delayTimer.Start();
            }
            else
            {
                if (this.TargetButton != null)
                {
                    RoutedEventArgs args = new RoutedEventArgs(ButtonBase.ClickEvent, TargetButton);
                    TargetButton.RaiseEvent(args);
                }
                base.OnClick();
            }
           
        }

    }
}
