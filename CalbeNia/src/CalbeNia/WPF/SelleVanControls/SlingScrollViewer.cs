/*
 * Extends the WPF ScrollViewer with next/previous notification events and an animated horizontal
 * scroll. SelectNextItem and SelectPreviousItem raise their events to subscribers, and ChangeScroll
 * finds the template's horizontal scroll bar and animates it with a DoubleAnimation from
 * MakeAnimation.
 */
namespace CalbeNia.WPF.SelleVanControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Runtime.CompilerServices;

    public class SlingScrollViewer : ScrollViewer
    {
        protected override void OnScrollChanged(ScrollChangedEventArgs e)
        {
            base.OnScrollChanged(e);
        }
        /// <summary>
        /// Synchronized accessors make subscribing and unsubscribing lock on the instance, so
        /// concurrent += and -= calls do not interleave.
        /// </summary>
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler NextItem = null;

        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler PreviousItem = null;
    
        public  void SelectNextItem()
        {
            if (NextItem != null)
            {
                NextItem(this, new EventArgs());
            }
        }
    
        public  void SelectPreviousItem()
        {
            if (PreviousItem != null)
            {
                PreviousItem(this, new EventArgs());
            }
        }


        public void ChangeScroll(double itemX)
        {
            // The part exists only once the control template is applied; before that, or with a
            // template lacking it, the lookup yields null and nothing scrolls.
            System.Windows.Controls.Primitives.ScrollBar scrollBar = GetTemplateChild("PART_HorizontalScrollBar") as System.Windows.Controls.Primitives.ScrollBar;
            if (scrollBar != null)
            {
                scrollBar.SmallChange = 0.01;

                scrollBar.BeginAnimation(System.Windows.Controls.Primitives.ScrollBar.ValueProperty, MakeAnimation(itemX, 1500, null));
            }
        }

        private System.Windows.Media.Animation.DoubleAnimation MakeAnimation(double to, double duration, System.EventHandler endEvent)
        {
            System.Windows.Media.Animation.DoubleAnimation newAnim = new System.Windows.Media.Animation.DoubleAnimation(to,
                                                                                                                         System.TimeSpan.FromMilliseconds(duration));
            // With the 1500 ms run, the first 20% (300 ms) speeds up and the last 70% (1050 ms)
            // slows down, leaving 150 ms at constant speed toward the target Value.
            newAnim.AccelerationRatio = 0.2;
            newAnim.DecelerationRatio = 0.7;
            if (endEvent != null)
                newAnim.Completed += endEvent;
            return newAnim;
        }
      


    }

}
