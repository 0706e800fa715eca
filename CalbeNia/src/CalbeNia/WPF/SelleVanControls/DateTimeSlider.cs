/*
 * Turns a Slider whose Value is a tick count into a scrolling time line. DataPreparation lays out
 * one DateTimeSliderValue per ValueFrequency slot across a window FrameLengthInTicks wide, centred
 * on Value, and also works out the shadow and zoomer widths. It runs again on every size,
 * template, value or TimeIntervalMinutes change. Dragging moves Value against the pointer, snapped
 * to TickFrequency when snapping is on. The new target goes to the template's value-change
 * storyboard when that has a DoubleAnimation, and otherwise is set on AnimatedValue;
 * AnimatedValue's callback copies it into Value, which starts the next layout pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace CalbeNia.WPF.SelleVanControls
{
    public class DateTimeSlider : Slider
    {
        #region CLR Properites

        /// <summary>
        /// Kept across layout passes: DataPreparation overwrites items in place and appends new
        /// ones but never removes any, so items past the current slot count keep their old values.
        /// </summary>
        public static DependencyProperty DateTimeSliderValuesProperty = DependencyProperty.Register("DateTimeSliderValues", typeof(DateTimeSliderValues), typeof(DateTimeSlider));
        public DateTimeSliderValues DateTimeSliderValues
        {
            get
            {
                return (DateTimeSliderValues)GetValue(DateTimeSliderValuesProperty);
            }
            set
            {
                SetValue(DateTimeSliderValuesProperty, value);
            }
        }

        /// <summary>
        /// Width of the visible window in ticks, with Value as its centre; it has no change
        /// callback, so a new length takes effect at the next DataPreparation trigger.
        /// </summary>
        public static DependencyProperty FrameLengthInTicksProperty = DependencyProperty.Register("FrameLengthInTicks", typeof(long), typeof(DateTimeSlider));
        public long FrameLengthInTicks
        {
            get
            {
                return (long)GetValue(FrameLengthInTicksProperty);
            }
            set
            {
                SetValue(FrameLengthInTicksProperty, value );
            }
        }

        /// <summary>
        /// Tick spacing of the labelled slots; zero or negative stops DataPreparation after
        /// ZoomerWidth, leaving slots and shadows as they were.
        /// </summary>
        public static DependencyProperty ValueFrequencyProperty = DependencyProperty.Register("ValueFrequency", typeof(long), typeof(DateTimeSlider));
        public long ValueFrequency
        {
            get
            {
                return (long)GetValue(ValueFrequencyProperty);
            }
            set
            {
                SetValue(ValueFrequencyProperty, value);
            }
        }

        /// <summary>
        /// Pixel width of the part of the window that lies before Minimum; 0 while the window's
        /// left edge is past Minimum.
        /// </summary>
        public static DependencyProperty LeftShadowProperty = DependencyProperty.Register("LeftShadow", typeof(double), typeof(DateTimeSlider));
        public double LeftShadow
        {
            get
            {
                return (double)GetValue(LeftShadowProperty);
            }
            set
            {
                SetValue(LeftShadowProperty, value);
            }
        }

        public static DependencyProperty RightShadowProperty = DependencyProperty.Register("RightShadow", typeof(double), typeof(DateTimeSlider));
        public double RightShadow
        {
            get
            {
                return (double)GetValue(RightShadowProperty);
            }
            set
            {
                SetValue(RightShadowProperty, value);
            }
        }

        /// <summary>
        /// Its callback copies every change into Value, so whatever drives this property drives the
        /// slider.
        /// </summary>
        public static DependencyProperty AnimatedValueProperty = DependencyProperty.Register("AnimatedValue", typeof(double), typeof(DateTimeSlider),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(AnimatedValueChangedCallback)));
        public double AnimatedValue
        {
            get
            {
                return (double)GetValue(AnimatedValueProperty);
            }
            set
            {
                SetValue(AnimatedValueProperty, value );
            }
        }

        /// <summary>
        /// Pixel width that TimeIntervalMinutes spans at the current scale.
        /// </summary>
        public static DependencyProperty ZoomerWidthProperty = DependencyProperty.Register("ZoomerWidth", typeof(double), typeof(DateTimeSlider));
        public double ZoomerWidth
        {
            get
            {
                return (double)GetValue(ZoomerWidthProperty);
            }
            set
            {
                SetValue(ZoomerWidthProperty, value);
            }
        }

        public static DependencyProperty TimeIntervalMinutesProperty = DependencyProperty.Register("TimeIntervalMinutes", typeof(int), typeof(DateTimeSlider),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(TimeIntervalMinutesChangedCallback)));

        public int TimeIntervalMinutes
        {
            get
            {
                return (int)GetValue(TimeIntervalMinutesProperty);
            }
            set
            {
                SetValue(TimeIntervalMinutesProperty, value );
            }
        }

        /// <summary>
        /// Recomputes the layout so ZoomerWidth follows the new interval at once.
        /// </summary>
        private static void TimeIntervalMinutesChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimeSlider dts = d as DateTimeSlider;
            if (dts != null)
            {
                dts.DataPreparation();
            }
        }

        #endregion
        #region Public methods

        public DateTimeSlider()
            : base()
        {
            DateTimeSliderValues = new DateTimeSliderValues();
            // Preview handlers run before the Slider's own thumb and track handling, so every
            // press inside the control starts a drag.
            Mouse.AddPreviewMouseDownHandler(this, GlobalPreviewMouseDown);
            Mouse.AddPreviewMouseUpHandler(this, GlobalPreviewMouseUp);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            DataPreparation();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            DataPreparation();

            // Looked up by key in the template's resources; with no such resource, drags set
            // AnimatedValue directly.
            storyboard = this.Template.Resources["PART_StoryboardValueChange"] as Storyboard;
            if (storyboard != null)
            {
                // Clone gives this control its own modifiable copy, since OnMouseMove writes the
                // To of its first animation.
                storyboard = storyboard.Clone();
            }
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            DataPreparation();
        }

        protected void DataPreparation()
        {
            double width = ActualWidth;
            long intervalTicks = TimeSpan.FromMinutes(TimeIntervalMinutes).Ticks;
            // Pixels per tick times the interval's ticks. Example: a 30-minute interval is
            // 18,000,000,000 ticks; with a 6-hour frame of 216,000,000,000 ticks on a 600-pixel
            // slider, ZoomerWidth = 600 × 18e9 / 216e9 = 50.
            ZoomerWidth = (FrameLengthInTicks == 0) ? 0 : width * intervalTicks / FrameLengthInTicks;

            // Guards the division and modulo by ValueFrequency below.
            if (ValueFrequency <= 0)
            {
                return;
            }
            // The window runs from Value − FrameLengthInTicks/2 to Value + FrameLengthInTicks/2.
            // Example: Minimum 1000, Value 1100, a 400-tick frame and a 400-pixel width give a
            // left edge of 900, so LeftShadow = 400 × (1000 − 900) / 400 = 100 pixels.
            LeftShadow = (Value - FrameLengthInTicks / 2 > Minimum) ? 0 : width * (Minimum - (Value - FrameLengthInTicks / 2)) / FrameLengthInTicks;
            // RightShadow stays 0 until the window's right edge reaches Maximum; only then is the
            // formula used.
            RightShadow = (Value + FrameLengthInTicks / 2 < Maximum) ? 0 : width * ((Value - Maximum) + FrameLengthInTicks / 2 ) / FrameLengthInTicks;

            // Integer division gives one slot per ValueFrequency; the loop makes frameCount + 1
            // items because the first slot starts at or before the left edge. Example: 216e9 /
            // 18e9 = 12, so 13 items.
            int frameCount = Convert.ToInt32(FrameLengthInTicks / ValueFrequency);
            for ( int i = 0; i <= frameCount; i++)
            {
                DateTimeSliderValue dtsv;
                // Items are reused by index; a new one is appended only when the list is exactly
                // one short.
                if (DateTimeSliderValues.Count == i)
                {
                    dtsv = new DateTimeSliderValue();
                    DateTimeSliderValues.Add(dtsv);
                }
                else
                {
                    dtsv = DateTimeSliderValues[i];
                }
                long leftTicks = (long)Value - FrameLengthInTicks / 2;
                // Rounds the left edge down to a multiple of ValueFrequency so slot times stay on
                // fixed boundaries while Value moves. Example: a left edge of 1000 with frequency
                // 300 gives slots at 900, 1200, 1500 and so on.
                dtsv.DateTime = new DateTime(leftTicks - leftTicks % ValueFrequency + i * ValueFrequency );
                // Uses the parity of the absolute slot number, not of i, so a slot keeps its
                // even/odd flag while the window scrolls.
                dtsv.IsEven = ((dtsv.DateTime.Ticks / ValueFrequency) % 2) == 0;

                if (width > 0)
                {
                    // Every slot gets the same share of the width.
                    dtsv.Width = width / frameCount;
                }

                Thickness currThickness = new Thickness();
                // Only the first item gets a left margin, zero or negative, which shifts the row
                // so each slot lines up with its time. Continuing the example with a 1200-tick
                // frame on 400 pixels: 400 × (900 − 1000) / 1200 ≈ −33 pixels.
                if (i == 0)
                {
                    currThickness.Left = width * (dtsv.DateTime.Ticks - leftTicks) / FrameLengthInTicks;
                }
                dtsv.Margin = currThickness;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point newPosition = e.GetPosition(this);

            if (_mouseDown)
            {
                // If the button is already up, the drag ends here and the position is reset so the
                // next drag starts without a jump.
                if ( e.LeftButton == MouseButtonState.Released )
                {
                    _mouseDown = false;
                    _oldPosition = newPosition;
                    return;
                }
                Vector vector = newPosition - _oldPosition;
                // Converts pixels to ticks at the current scale; it is subtracted below, so
                // dragging right moves back in time. Example: 10 pixels on a 600-pixel, 216e9-tick
                // frame is 3.6e9 ticks, or 6 minutes.
                double valueChange = vector.X * FrameLengthInTicks / ActualWidth;

                // _newValue accumulates the unrounded movement since the press, so small drags add
                // up even when snapping holds val back.
                _newValue -= valueChange;
                double val = 0;
                // Without snapping, the target follows the pointer, clamped to Minimum..Maximum.
                if (!IsSnapToTickEnabled || TickFrequency == 0)
                {
                    _newValue = (_newValue < Minimum) ? Minimum : _newValue;
                    _newValue = (_newValue > Maximum) ? Maximum : _newValue;
                    val = _newValue;
                }
                else
                {
                    // With snapping, nothing is applied until the pending target is at least one
                    // TickFrequency away from Value; it is then rounded down to a multiple of
                    // TickFrequency and clamped.
                    if (Math.Abs(_newValue - Value) >= TickFrequency)
                    {
                        val = _newValue - (_newValue % TickFrequency);
                        val = (val < Minimum) ? Minimum : val;
                        val = (val > Maximum) ? Maximum : val;
                    }
                }
                // val stays 0 when no snap step was reached, and a target of exactly 0 is skipped
                // the same way.
                if (val != 0)
                {
                    // When the first child is a DoubleAnimation, it gets val as its To and the
                    // storyboard is begun again on each move.
                    if (storyboard != null && storyboard.Children.Count > 0)
                    {
                        DoubleAnimation da = storyboard.Children[0] as DoubleAnimation;
                        if (da != null)
                        {
                            da.To = val;
                            this.BeginStoryboard(storyboard);
                        }
                        else
                        {
                            AnimatedValue = val;
                        }
                    }
                    else
                    {
                        AnimatedValue = val;
                    }
                }
            }
            _oldPosition = newPosition;
        }

        #endregion

        #region Private methods

        private void AnimatedValueChanged()
        {
            // Writing Value runs OnValueChanged and so DataPreparation.
            Value = AnimatedValue;
        }

        private static void AnimatedValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DateTimeSlider).AnimatedValueChanged();
        }

        #endregion

        #region Protected methods
        
        private void GlobalPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The drag starts from the current Value.
            _newValue = this.Value;
            _mouseDown = true;
            // Capture keeps move and up events coming to the slider while the pointer is outside
            // it.
            this.CaptureMouse();
        }

        private void GlobalPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _mouseDown = false;
            this.ReleaseMouseCapture();
        }
        protected Storyboard storyboard;
        private double _newValue;
        private bool _mouseDown;
        private Point _oldPosition;

        #endregion
    }
}
