/*
 * Repeat button that steps a SlingScrollViewer by one item instead of running its command. At
 * initialization it takes the viewer from CommandTarget and the direction from the command's name.
 * Each click while fully opaque calls SelectPreviousItem or SelectNextItem. It installs a
 * TranslateTransform on the viewer; BreakAnimation and AnimationCompleted fold any leftover
 * horizontal translation back into the scroll offset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CalbeNia.WPF.SelleVanControls
{
    public class RepeatScrollButton : RepeatButton
    {
        #region Constants

        private const double SCROLL_STEP = 50;
        private const double SCROLL_TIME = 250;

        #endregion

        #region Private Fields

        private int _baseInterval;
        private bool _animating = false;
        private RoutedCommand _scrollCommand = null;
        private SlingScrollViewer _viewer = null;
        private double _translationX;

        #endregion
        #region Overrides

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Read after initialization, so a value set in markup is captured.
            _baseInterval = this.Interval;

            _scrollCommand = Command as RoutedCommand;
            _viewer = CommandTarget as SlingScrollViewer;

            if (_viewer != null)
            {
                // Replaces the viewer's RenderTransform, which is what the casts to
                // TranslateTransform below rely on.
                _viewer.RenderTransform = new TranslateTransform();
            }
        }

        /// <summary>
        /// Overrides without calling the base, so the Click event is not raised and the command is
        /// not executed; the viewer is driven directly.
        /// </summary>
        protected override void OnClick()
        {
            // The cast truncates, so any opacity below 1 makes clicks do nothing.
            if ( (int)this.Opacity == 1)
            {

                // Settles any running translation first, so the new selection starts from the real
                // offset.
                BreakAnimation();
                if (_scrollCommand.Name == "LineLeft")
                {
                    _viewer.SelectPreviousItem();
                }
                else if (_scrollCommand.Name == "LineRight")
                {
                    _viewer.SelectNextItem();
                }
            }
        }

        #endregion

        private DoubleAnimation MakeAnimation(double to, double duration, EventHandler endEvent)
        {
            DoubleAnimation result = new DoubleAnimation(to, TimeSpan.FromMilliseconds(duration));
            result.AccelerationRatio = 0;
            // Decelerates over the second half of the duration.
            result.DecelerationRatio = 0.5;
            if (endEvent != null)
            {
                result.Completed += endEvent;
            }
            return result;
        }

        private void BreakAnimation()
        {
            if ( _animating )
            {
                // Takes the current translation, clears the animation so X returns to its base
                // value, then moves the scroll offset by the opposite amount so the content stays
                // in place. Example: an X of −30 at offset 100 scrolls to 130.
                _translationX = ((TranslateTransform)_viewer.RenderTransform).X;
                _viewer.RenderTransform.BeginAnimation(TranslateTransform.XProperty, null);
                _viewer.ScrollToHorizontalOffset(_viewer.HorizontalOffset - _translationX);
                _animating = false;
            }
        }

        void AnimationCompleted(object sender, EventArgs e)
        {
            if (_animating)
            {
                // Same settlement at completion, using the amount held in _translationX.
                _viewer.RenderTransform.BeginAnimation(TranslateTransform.XProperty, null);
                _viewer.ScrollToHorizontalOffset(_viewer.HorizontalOffset - _translationX);
                _animating = false;
            }
        }
    }
}
