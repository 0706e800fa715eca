/*
 * A two-thumb range selector: MinMarkValue and MaxMarkValue, in Minimum..Maximum units, are mapped
 * linearly to pixel positions across ActualWidth, and each position moves its template thumb
 * through a TranslateTransform. A change to either value, from code or a binding, runs its change
 * callback, which recomputes that mark's position and SelectionWidth and raises a bubbling routed
 * event. Dragging works the other way: the pixel position moves by the drag delta, is clamped to
 * the control and to the minimum and maximum span, and is then turned back into both mark values.
 * Nothing is placed while ActualWidth is 0.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace CalbeNia.WPF.SelleVanControls
{
    public class RangeSlider : RangeBase
    {
        /// <summary>
        /// Pixel offset of the lower thumb from the left edge; a value v maps to ActualWidth × (v −
        /// Minimum) / (Maximum − Minimum).
        /// </summary>
        public static DependencyProperty MinMarkPositionProperty =
            DependencyProperty.Register("MinMarkPosition", typeof(double), typeof(RangeSlider));
        public static DependencyProperty MaxMarkPositionProperty =
            DependencyProperty.Register("MaxMarkPosition", typeof(double), typeof(RangeSlider));
        /// <summary>
        /// Pixel distance between the two marks, refreshed whenever a position is recomputed or
        /// dragged.
        /// </summary>
        public static DependencyProperty SelectionWidthProperty =
            DependencyProperty.Register("SelectionWidth", typeof(double), typeof(RangeSlider));
        /// <summary>
        /// Lower end of the selection in value units, default 0; its callback places the lower
        /// thumb and raises MinMarkValueChanged.
        /// </summary>
        public static DependencyProperty MinMarkValueProperty =
            DependencyProperty.Register("MinMarkValue", typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata((double)0, OnMinMarkValueChanged));
        public static DependencyProperty MaxMarkValueProperty =
            DependencyProperty.Register("MaxMarkValue", typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata((double)100, OnMaxMarkValueChanged));
        /// <summary>
        /// Smallest allowed span between the marks in value units, converted to pixels by
        /// MinRangeWidth; it is enforced only while a thumb is dragged, not when mark values are
        /// set.
        /// </summary>
        public static DependencyProperty MinRangeValueProperty =
            DependencyProperty.Register("MinRangeValue", typeof(double), typeof(RangeSlider),
            new UIPropertyMetadata((double)0));
        /// <summary>
        /// Largest allowed span in value units, converted by MaxRangeWidth and likewise enforced
        /// only during drags.
        /// </summary>
        public static DependencyProperty MaxRangeValueProperty =
            DependencyProperty.Register("MaxRangeValue", typeof(double), typeof(RangeSlider),
            new UIPropertyMetadata((double)600000000));

        // create custom routed events
        public static readonly RoutedEvent MinMarkValueChangedEvent = EventManager.RegisterRoutedEvent(
            "MinMarkValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RangeSlider));
        public static readonly RoutedEvent MaxMarkValueChangedEvent = EventManager.RegisterRoutedEvent(
            "MaxMarkValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RangeSlider));

        /// <summary>
        /// Template part names of the two thumbs; a missing part is skipped, leaving that mark with
        /// no thumb to drag.
        /// </summary>
        public const string PART_MINPOSITION = "PART_MinPosition";
        public const string PART_MAXPOSITION = "PART_MaxPosition";

        #region private properties

        /// <summary>
        /// Null until the template is applied, and after it too when the template lacks the part;
        /// SetTranslation ignores null.
        /// </summary>
        private Thumb thumbMinPos;
        private Thumb thumbMaxPos;

        #endregion

        #region public properties

        public double MinMarkPosition
        {
            get { return (double)GetValue(MinMarkPositionProperty); }
            set
            {
                // The thumb moves only when the position is set through this wrapper; a binding or
                // a direct SetValue on MinMarkPositionProperty stores the number without
                // translating the thumb.
                SetValue(MinMarkPositionProperty, value);
                SetTranslation(thumbMinPos, value);
            }
        }

        public double MaxMarkPosition
        {
            get { return (double)GetValue(MaxMarkPositionProperty); }
            set
            {
                SetValue(MaxMarkPositionProperty, value);
                SetTranslation(thumbMaxPos, value);
            }
        }

        public double SelectionWidth
        {
            get { return (double)GetValue(SelectionWidthProperty); }
            set
            {
                SetValue(SelectionWidthProperty, value);
            }
        }

        public double MinMarkValue
        {
            get { return (double)GetValue(MinMarkValueProperty); }
            set
            {
                SetValue(MinMarkValueProperty, value);
                // SetValue runs the change callback only when the value differs, so this call
                // still repositions the thumb when the same value is set again.
                SetMinMarkPositions();
            }
        }

        public double MaxMarkValue
        {
            get { return (double)GetValue(MaxMarkValueProperty); }
            set
            {
                SetValue(MaxMarkValueProperty, value);
                SetMaxMarkPositions();
            }
        }

        public double MinRangeValue
        {
            get { return (double)GetValue(MinRangeValueProperty); }
            set
            {
                SetValue(MinRangeValueProperty, value);
            }
        }

        public double MaxRangeValue
        {
            get { return (double)GetValue(MaxRangeValueProperty); }
            set
            {
                SetValue(MaxRangeValueProperty, value);
            }
        }

        // Provide CLR accessors for the event
        public event RoutedEventHandler MinMarkValueChanged
        {
            add { AddHandler(MinMarkValueChangedEvent, value); }
            remove { RemoveHandler(MinMarkValueChangedEvent, value); }
        }
        public event RoutedEventHandler MaxMarkValueChanged
        {
            add { AddHandler(MaxMarkValueChangedEvent, value); }
            remove { RemoveHandler(MaxMarkValueChangedEvent, value); }
        }

        #endregion

        public RangeSlider()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Parts are looked up on every template application; a missing or non-Thumb part
            // leaves the field null and no drag handler attached.
            thumbMinPos = GetTemplateChild(PART_MINPOSITION) as Thumb;
            if (thumbMinPos != null)
            {
                thumbMinPos.DragDelta += new DragDeltaEventHandler(thumbMinPos_DragDelta);
            }
            thumbMaxPos = GetTemplateChild(PART_MAXPOSITION) as Thumb;
            if (thumbMaxPos != null)
            {
                thumbMaxPos.DragDelta += new DragDeltaEventHandler(thumbMaxPos_DragDelta);
            }

            // Places both thumbs from the current values, which may have been set before any thumb
            // existed.
            SetMinMarkPositions();
            SetMaxMarkPositions();
        }

        // ActualWidth is still 0 when the template is applied; the marks are placed once it is known.
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            SetMinMarkPositions();
            SetMaxMarkPositions();
        }

        private void thumbMaxPos_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Order matters: the drag is first clamped to the right edge, then held at least
            // MinRangeWidth right of the lower mark. Example with width 400, Minimum 0, Maximum
            // 200 and MinRangeValue 20 (40 pixels): marks at 100 and 150 and a drag of −30 give
            // 120, raised back to 140.
            MaxMarkPosition += e.HorizontalChange;
            if (MaxMarkPosition > ActualWidth)
            {
                MaxMarkPosition = ActualWidth;
            }

            if (MaxMarkPosition < (MinMarkPosition + MinRangeWidth))
            {
                MaxMarkPosition = MinMarkPosition + MinRangeWidth;
            }
            else if (MaxMarkPosition > (MinMarkPosition + MaxRangeWidth))
            {
                // Past MaxRangeWidth the lower mark is pulled along instead of the drag stopping.
                // Example: MaxRangeValue 100 is 200 pixels, so with the lower mark at 100,
                // dragging the upper to 350 moves the lower to 150.
                MinMarkPosition = MaxMarkPosition - MaxRangeWidth;
            }

            SelectionWidth = MaxMarkPosition - MinMarkPosition;
            // Turns the positions back into values; their callbacks recompute the positions from
            // those values, so each thumb ends where its value maps.
            CalcMarksValues();
        }

        private void thumbMinPos_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Mirror of the upper drag: clamped to the left edge, kept at least MinRangeWidth left
            // of the upper mark, and pulling the upper mark along when the span would exceed
            // MaxRangeWidth.
            MinMarkPosition += e.HorizontalChange;
            if (MinMarkPosition < 0)
            {
                MinMarkPosition = 0;
            }
            if (MinMarkPosition > (MaxMarkPosition - MinRangeWidth))
            {
                MinMarkPosition = MaxMarkPosition - MinRangeWidth;
            } else if (MinMarkPosition < (MaxMarkPosition - MaxRangeWidth))
            {
                MaxMarkPosition = MinMarkPosition + MaxRangeWidth;
            }

            SelectionWidth = MaxMarkPosition - MinMarkPosition;
            CalcMarksValues();
        }

        private void CalcMarksValues()
        {
            // With width 0 the pixel-to-value ratio is undefined, so the values are left as they
            // are.
            if (ActualWidth > 0)
            {
                double length = Maximum - Minimum;
                // Inverse of the mapping in SetMinMarkPositions. Example: width 400, Minimum 0,
                // Maximum 200 and position 140 give 0 + 200 × 140 / 400 = 70. The upper value is
                // set first, and each assignment runs its callback and raises its change event.
                MaxMarkValue = Minimum + (length * MaxMarkPosition / ActualWidth);
                MinMarkValue = Minimum + (length * MinMarkPosition / ActualWidth);
            }
        }

        private void SetMinMarkPositions()
        {
            if (ActualWidth > 0)
            {
                double length = Maximum - Minimum;
                // Example: width 400, Minimum 0, Maximum 200 and MinMarkValue 50 give 400 × 50 /
                // 200 = 100 pixels. Assigning through MinMarkPosition also moves the thumb.
                MinMarkPosition = ActualWidth * (MinMarkValue - Minimum) / length;
                SelectionWidth = MaxMarkPosition - MinMarkPosition;
            }
        }

        private void SetMaxMarkPositions()
        {
            if (ActualWidth > 0)
            {
                double length = Maximum - Minimum;
                MaxMarkPosition = ActualWidth * (MaxMarkValue - Minimum) / length;
                // SelectionWidth uses whatever lower position is current, so it matches both marks
                // once both have been placed.
                SelectionWidth = MaxMarkPosition - MinMarkPosition;
            }
        }

        /// <summary>
        /// MinRangeValue scaled to pixels by the same ratio as the marks, and 0 while the width is
        /// unknown. Example: 20 on 400 pixels over a range of 200 is 40.
        /// </summary>
        private double MinRangeWidth
        {
            get
            {
                double pos = 0;
                if (ActualWidth > 0)
                {
                    double length = Maximum - Minimum;
                    pos = ActualWidth * MinRangeValue / length;
                }
                return pos;
            }
        }

        /// <summary>
        /// MaxRangeValue in pixels, computed the same way.
        /// </summary>
        private double MaxRangeWidth
        {
            get
            {
                double pos = 0;
                if (ActualWidth > 0)
                {
                    double length = Maximum - Minimum;
                    pos = ActualWidth * MaxRangeValue / length;
                }
                return pos;
            }
        }

        /// <summary>
        /// Replaces whatever RenderTransform the element had with an identity translation.
        /// </summary>
        private void AddTransforms(FrameworkElement element)
        {
            if (element != null)
            {
                var translate = new TranslateTransform(0, 0);
                element.RenderTransform = translate;
            }

        }

        /// <summary>
        /// Takes object so either thumb field, even when null, can be passed; anything that is not
        /// a FrameworkElement is ignored. A transform of another kind from the template is
        /// replaced, so only the X offset set here positions the thumb.
        /// </summary>
        private void SetTranslation(object sender, double x)
        {
            var element = sender as FrameworkElement;
            if (element != null)
            {
                if (!(element.RenderTransform is TranslateTransform))
                {
                    AddTransforms(element);
                }
                Transform renderTransform = element.RenderTransform;
                if (renderTransform != null)
                    ((TranslateTransform)renderTransform).X = x;
            }
        }

        // Raise the event from OnMinMarkValueChanged
        void OnMinMarkValueChanged(double value)
        {
            SetMinMarkPositions();
            // Raised after the position update, so handlers see the thumb already moved; the new
            // value travels as the args' Source rather than this control.
            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = MinMarkValueChangedEvent;
            args.Source = value;
            RaiseEvent(args);
        }
        // Raise the event from OnMaxMarkValueChanged
        void OnMaxMarkValueChanged(double value)
        {
            SetMaxMarkPositions();
            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = MaxMarkValueChangedEvent;
            args.Source = value;
            RaiseEvent(args);
        }

        /// <summary>
        /// Forwards to the instance overload; it runs on every effective value change, including
        /// those from bindings and from CalcMarksValues.
        /// </summary>
        private static void OnMinMarkValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RangeSlider).OnMinMarkValueChanged((double)(e.NewValue));
        }

        private static void OnMaxMarkValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RangeSlider).OnMaxMarkValueChanged((double)(e.NewValue));
        }
    }
}
