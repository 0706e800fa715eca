/*
 * Slider that shows a moving window of time. Value is a position in DateTime ticks, and
 * FrameLengthInTicks is the span shown across the control's width. DataPreparation recomputes the
 * labels, the shaded out-of-range edges and the width of one interval whenever size, template,
 * value, interval, frame length or label frequency changes. Dragging is handled here rather than
 * by the thumb: preview mouse handlers start and end a drag, and OnMouseMove converts horizontal
 * movement into a tick offset.
 * The new target is either animated through a cloned template Storyboard or written to
 * AnimatedValue, whose change callback copies it into Value, which in turn reruns DataPreparation.
 */
using ObreVel.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ObreVel.Controls
{
    public class DateTimeSlider : Slider
    {
        /// <summary>
        /// Label items used by the template. DataPreparation reuses, grows and trims this collection
        /// in place.
        /// </summary>
        public static DependencyProperty DateTimeSliderValuesProperty = DependencyProperty.Register("DateTimeSliderValues", typeof(DateTimeSliderValues), typeof(DateTimeSlider));
        public static DependencyProperty FrameLengthInTicksProperty = DependencyProperty.Register("FrameLengthInTicks", typeof(long), typeof(DateTimeSlider), new FrameworkPropertyMetadata(TimeIntervalMinutesChangedCallback));
        public static DependencyProperty ValueFrequencyProperty = DependencyProperty.Register("ValueFrequency", typeof(long), typeof(DateTimeSlider), new FrameworkPropertyMetadata(TimeIntervalMinutesChangedCallback));
        public static DependencyProperty LeftShadowProperty = DependencyProperty.Register("LeftShadow", typeof(double), typeof(DateTimeSlider));
        public static DependencyProperty RightShadowProperty = DependencyProperty.Register("RightShadow", typeof(double), typeof(DateTimeSlider));
        public static DependencyProperty AnimatedValueProperty = DependencyProperty.Register("AnimatedValue", typeof(double), typeof(DateTimeSlider), new FrameworkPropertyMetadata(AnimatedValueChangedCallback));
        public static DependencyProperty ZoomerWidthProperty = DependencyProperty.Register("ZoomerWidth", typeof(double), typeof(DateTimeSlider));
        public static DependencyProperty TimeIntervalMinutesProperty = DependencyProperty.Register("TimeIntervalMinutes", typeof(int), typeof(DateTimeSlider), new FrameworkPropertyMetadata(TimeIntervalMinutesChangedCallback));

        /// <summary>
        /// This instance's own copy of the template's PART_StoryboardValueChange; its first child
        /// animation gets a new To on each drag step.
        /// </summary>
        protected Storyboard storyboard;
        /// <summary>
        /// Drag target accumulated in ticks and kept apart from Value, so small movements add up
        /// even while snapping leaves Value unchanged.
        /// </summary>
        double _newValue;
        bool _mouseDown;
        /// <summary>
        /// Last pointer position seen. It is updated on every move, so the first drag step is
        /// measured from where the pointer was just before the press.
        /// </summary>
        Point _oldPosition;

        public DateTimeSlider()
        {
            DateTimeSliderValues = new DateTimeSliderValues();
            // Preview (tunnelling) handlers on this element fire before those of the thumb inside
            // it.
            Mouse.AddPreviewMouseDownHandler(this, GlobalPreviewMouseDown);
            Mouse.AddPreviewMouseUpHandler(this, GlobalPreviewMouseUp);
        }

        void GlobalPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            //SliderThumb.PreviewMouseDown event handler give incorrect Value
            //copy actual Value because Value can be changed by the SliderThumb.PreviewMouseDown event handler
            _newValue = Value;
            _mouseDown = true;
            // Capturing keeps OnMouseMove receiving moves while the pointer is outside the
            // control, until the button is released.
            CaptureMouse();
        }

        void GlobalPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _mouseDown = false;
            ReleaseMouseCapture();
        }

        public DateTimeSliderValues DateTimeSliderValues
        {
            get { return (DateTimeSliderValues)GetValue(DateTimeSliderValuesProperty); }
            set { SetValue(DateTimeSliderValuesProperty, value); }
        }

        public long FrameLengthInTicks
        {
            get { return (long)GetValue(FrameLengthInTicksProperty); }
            set { SetValue(FrameLengthInTicksProperty, value); }
        }

        public long ValueFrequency
        {
            get { return (long)GetValue(ValueFrequencyProperty); }
            set { SetValue(ValueFrequencyProperty, value); }
        }

        public double LeftShadow
        {
            get { return (double)GetValue(LeftShadowProperty); }
            set { SetValue(LeftShadowProperty, value); }
        }

        public double RightShadow
        {
            get { return (double)GetValue(RightShadowProperty); }
            set { SetValue(RightShadowProperty, value); }
        }

        public double AnimatedValue
        {
            get { return (double)GetValue(AnimatedValueProperty); }
            set { SetValue(AnimatedValueProperty, value); }
        }

        public double ZoomerWidth
        {
            get { return (double)GetValue(ZoomerWidthProperty); }
            set { SetValue(ZoomerWidthProperty, value); }
        }

        public int TimeIntervalMinutes
        {
            get { return (int)GetValue(TimeIntervalMinutesProperty); }
            set { SetValue(TimeIntervalMinutesProperty, value); }
        }

        /// <summary>
        /// A new interval, frame length or label frequency changes ZoomerWidth, the shadows or the
        /// labels, so the layout is recomputed.
        /// </summary>
        private static void TimeIntervalMinutesChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimeSlider slider = d as DateTimeSlider;
            if (slider != null)
                slider.DataPreparation();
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

            // Template resources are shared between instances and may be frozen. The clone gives
            // this slider its own modifiable Storyboard, so setting To does not affect other
            // sliders.
            storyboard = Template.Resources["PART_StoryboardValueChange"] as Storyboard;
            //Clone template Storyboard
            if (storyboard != null)
                storyboard = storyboard.Clone();
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            DataPreparation();
        }

        /// <summary>
        /// Recomputes layout from ActualWidth w, the frame length and the interval. ZoomerWidth is
        /// the pixel width of one interval: with w 600, a one-hour frame and a 10-minute interval
        /// it is 600 × 10/60 = 100. The rest is skipped while ValueFrequency or Value is not
        /// positive, which keeps the later division and modulo by ValueFrequency away from zero.
        /// </summary>
        public void DataPreparation()
        {
            double w = ActualWidth;
            long intervalTicks = TimeSpan.FromMinutes(TimeIntervalMinutes).Ticks;

            ZoomerWidth = FrameLengthInTicks == 0 ? 0 : w * intervalTicks / FrameLengthInTicks;

            if (ValueFrequency <= 0 || Value <= 0)
                return;

            // The shadows are the pixel widths of the frame that lie outside the range. With Value
            // a quarter frame above Minimum, a quarter of the frame lies below it, so LeftShadow
            // is w/4, which is 150 for w 600. The right side mirrors it, so at Value = Maximum
            // with a one-hour frame it is 600 × 30/60 = 300.
            LeftShadow = Value - FrameLengthInTicks / 2 > Minimum ? 0 : w * (Minimum - Value + FrameLengthInTicks / 2) / FrameLengthInTicks;
            RightShadow = Value + FrameLengthInTicks / 2 < Maximum ? 0 : w * (Value - Maximum + FrameLengthInTicks / 2) / FrameLengthInTicks;

            // Integer division gives the number of label steps in the frame. The loop fills
            // countValues + 1 items because the first label starts at or before the left edge.
            // Items left from an earlier, larger count are removed after it.
            int countValues = Convert.ToInt32(FrameLengthInTicks / ValueFrequency);
            for (int i = 0; i <= countValues; i++)
            {
                DateTimeSliderValue value;
                if (DateTimeSliderValues.Count == i)
                {
                    value = new DateTimeSliderValue();
                    DateTimeSliderValues.Add(value);
                }
                else
                {
                    value = DateTimeSliderValues[i];
                }

                // frameStart is the tick at the frame's left edge.
                long frameStart = (long)Value - FrameLengthInTicks / 2;

                // Labels start at frameStart rounded down to a multiple of ValueFrequency: with frameStart 1,050
                // and a frequency of 100 they are 1,000, 1,100, 1,200 and so on.
                value.DateTime = new DateTime(frameStart - frameStart % ValueFrequency + i * ValueFrequency);
                // Parity of the label's step number counted from tick zero, so neighbours
                // alternate and the pattern stays tied to times while scrolling.
                value.IsEven = (int)(value.DateTime.Ticks / ValueFrequency) % 2 == 0;
                if (w > 0)
                    value.Width = w / countValues;

                Thickness margin = new Thickness();
                // Only the first label is shifted, by how far its time lies from the left edge;
                // the following labels line up behind it. With frameStart 1,050, first label 1,000, frame
                // 1,000 and w 600, the margin is 600 × (−50)/1,000 = −30 pixels.
                if (i == 0)
                    margin.Left = w * (value.DateTime.Ticks - frameStart) / FrameLengthInTicks;
                value.Margin = margin;
            }
            while (DateTimeSliderValues.Count > countValues + 1)
                DateTimeSliderValues.RemoveAt(DateTimeSliderValues.Count - 1);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            Point newPosition = e.GetPosition(this);

            if (_mouseDown)
            {
                if (e.LeftButton == MouseButtonState.Released)
                {
                    _mouseDown = false;
                }
                else
                {
                    Point deltaPoint = (Point)(newPosition - _oldPosition);
                    // Pixels become ticks by the frame-per-width ratio: with a one-hour frame on
                    // 600 pixels, 60 pixels equal six minutes.
                    double deltaValue = deltaPoint.X * FrameLengthInTicks / ActualWidth;

                    // Subtracting makes the content follow the pointer, so dragging right moves to
                    // earlier times.
                    _newValue -= deltaValue;

                    double newAnimatedValue = 0;
                    // Without snapping, the target is clamped to the range and used directly.
                    if (!IsSnapToTickEnabled || TickFrequency == 0)
                    {
                        _newValue = _newValue < Minimum ? Minimum : _newValue;
                        _newValue = _newValue > Maximum ? Maximum : _newValue;
                        newAnimatedValue = _newValue;
                    }
                    else if (Math.Abs(_newValue - Value) >= TickFrequency)
                    {
                        // With snapping, a new target is produced only once the drift from Value
                        // reaches one TickFrequency. It is rounded down to a multiple of
                        // TickFrequency and then clamped.
                        newAnimatedValue = _newValue - _newValue % TickFrequency;
                        newAnimatedValue = newAnimatedValue < Minimum ? Minimum : newAnimatedValue;
                        newAnimatedValue = newAnimatedValue > Maximum ? Maximum : newAnimatedValue;
                    }

                    // Zero means no new target here, so a target of exactly zero is never applied.
                    if (newAnimatedValue != 0)
                    {
                        if (storyboard != null && storyboard.Children.Count > 0)
                        {
                            DoubleAnimation doubleAnimation = storyboard.Children[0] as DoubleAnimation;
                            if (doubleAnimation != null)
                            {
                                // Only To is set, on the first child; everything else about the
                                // animation is as defined in the template.
                                doubleAnimation.To = newAnimatedValue;
                                BeginStoryboard(storyboard);
                            }
                            else
                            {
                                // Without a usable DoubleAnimation the value is set at once, and
                                // it still reaches Value through the change callback.
                                AnimatedValue = newAnimatedValue;
                            }
                        }
                        else
                        {
                            AnimatedValue = newAnimatedValue;
                        }
                    }
                }
            }

            _oldPosition = newPosition;
        }

        /// <summary>
        /// Every change of AnimatedValue, whether set directly or by an animation, is copied into
        /// Value, which reruns DataPreparation through OnValueChanged.
        /// </summary>
        private void AnimatedValueChanged()
        {
            Value = AnimatedValue;
        }

        private static void AnimatedValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DateTimeSlider).AnimatedValueChanged();
        }
    }
}
