/*
 * SlingTickBar draws comma-separated labels centred under its ticks. RectangleSlider follows the
 * mouse to compute a preview value, ExpectedValue, snapped to ticks when snapping is on, together
 * with its label and its pixel length. A template can bind these to show a hover marker. Mouse
 * down commits the preview as Value while IsPreviewMouseDown is true. Value changes refresh
 * ValueLabel and LengthValue, the pixel length of the filled part. PlaybackSlider leaves the
 * preview out of clicks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ObreVel.Pages;
using System.Windows.Input;

namespace ObreVel.Controls
{
    //Customised for Tick Bar
    public class SlingTickBar : TickBar
    {
        public static DependencyProperty LabelsProperty = DependencyProperty.Register("Labels", typeof(string), typeof(SlingTickBar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));


        public string Labels
        {
            get { return (string)GetValue(LabelsProperty); }
            set { SetValue(LabelsProperty, value); }
        }




        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (Ticks != null && Labels != null)
            {
                // Label i goes under Ticks[i]: with "0,5,10" and three ticks each tick gets one
                // label, ticks past the last label get none, and labels past the last tick are
                // ignored.
                string[] szLabels = Labels.Split(',');

                for (int i = 0; i < Ticks.Count; i++)
                {
                    if (i < szLabels.Length)
                    {
                        FormattedText formattedText = new FormattedText(
                        szLabels[i],
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface("Verdana"),
                        10,
                        Brushes.Green);

                        try
                        {
                            // Centres the text on the tick: the tick's fraction of the range times
                            // the usable width, plus half the reserved margin, minus half the text
                            // width. For example Min 0, Max 10, tick 5, ActualWidth 210 and
                            // ReservedSpace 10 give 105 minus half the text width. Labels are
                            // always drawn 50 units down.
                            double textLeft = ((Ticks[i] - Minimum) / (Maximum - Minimum)) * (ActualWidth - ReservedSpace) + ReservedSpace / 2 - (formattedText.Width / 2);

                            dc.DrawText(formattedText, new Point(textLeft, 50));
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
    }




    //Customized Slider or Seek Slider
    #region Customized sllider

    public class RectangleSlider : Slider
    {
        /// <summary>
        /// Defaults to true and is only stored here, for templates to read.
        /// </summary>
        public static DependencyProperty UseAnimationProperty = DependencyProperty.Register("UseAnimation", typeof(bool), typeof(RectangleSlider), new PropertyMetadata(true));

        //bug#473 - bug fix for changing orientation of seek bar after mouse selects seek bar 
        public static DependencyProperty LengthValueProperty = DependencyProperty.Register("LengthValue", typeof(double), typeof(RectangleSlider));

        public static DependencyProperty ValueLabelProperty = DependencyProperty.Register("ValueLabel", typeof(string), typeof(RectangleSlider));

        /// <summary>
        /// This property and the next two hold the hover preview: its pixel length, its value and
        /// its label, all set in OnMouseMove.
        /// </summary>
        public static DependencyProperty expectedLengthValueProperty = DependencyProperty.Register("expectedLengthValue", typeof(double), typeof(RectangleSlider));

        public static DependencyProperty expectedValueProperty = DependencyProperty.Register("expectedValue", typeof(double), typeof(RectangleSlider));

        public static DependencyProperty expectedValueLabelProperty = DependencyProperty.Register("expectedValueLabel", typeof(string), typeof(RectangleSlider));

        public static DependencyProperty TicksLabelsProperty = DependencyProperty.Register("TicksLabels", typeof(string[]), typeof(RectangleSlider));

        public static DependencyProperty MinLabelProperty = DependencyProperty.Register("MinLabel", typeof(string), typeof(RectangleSlider));

        public static DependencyProperty MaxLabelProperty = DependencyProperty.Register("MaxLabel", typeof(string), typeof(RectangleSlider));

        /// <summary>
        /// Defaults to true, so a plain RectangleSlider jumps to the hovered value on mouse down.
        /// </summary>
        public static DependencyProperty IsPreviewMouseDownProperty = DependencyProperty.Register("IsPreviewMouseDown", typeof(bool), typeof(RectangleSlider), new PropertyMetadata(true));


        /// <summary>
        /// The default of positive infinity means every value change updates LengthValue until
        /// CurPos is set lower.
        /// </summary>
        public static DependencyProperty CurPosProperty = DependencyProperty.Register("CurPos", typeof(double), typeof(RectangleSlider), new UIPropertyMetadata(double.PositiveInfinity));

        public bool UseAnimation
        {
            get { return (bool)GetValue(UseAnimationProperty); }
            set
            {
                SetValue(UseAnimationProperty, value);
            }
        }




        //bug#473 - bug fix for changing orientation of seek bar after mouse selects seek bar
        public double LengthValue
        {
            get { return (double)GetValue(LengthValueProperty); }
            set
            {
                // A negative length is dropped and the previous length stays.
                if (value >= 0)
                {
                    base.SetValue(LengthValueProperty, value);
                }
            }
        }

        public string ValueLabel
        {
            get { return (string)GetValue(ValueLabelProperty); }
            set { SetValue(ValueLabelProperty, value); }
        }




        public double ExpectedLengthValue
        {
            get { return (double)GetValue(expectedLengthValueProperty); }
            set { SetValue(expectedLengthValueProperty, value); }
        }

        public double ExpectedValue
        {
            get { return (double)GetValue(expectedValueProperty); }
            set { SetValue(expectedValueProperty, value); }
        }

        public string expectedValueLabel
        {
            get { return (string)GetValue(expectedValueLabelProperty); }
            set { SetValue(expectedValueLabelProperty, value); }
        }

        /// <summary>
        /// Values corresponding to Ticks
        /// </summary>
        public string[] TicksLabels
        {
            get { return (string[])GetValue(TicksLabelsProperty); }
            set
            {
                SetValue(TicksLabelsProperty, value);
                // The first and last labels become MinLabel and MaxLabel, and an empty array or null
                // gives empty strings. Assigning through a binding skips this step.
                MinLabel = value != null && value.Length > 0 ? value[0] : "";
                MaxLabel = value != null && value.Length > 0 ? value[value.Length - 1] : "";
            }
        }


        public string MinLabel
        {
            get { return (string)GetValue(MinLabelProperty); }
            set { SetValue(MinLabelProperty, value); }
        }

        public string MaxLabel
        {
            get { return (string)GetValue(MaxLabelProperty); }
            set { SetValue(MaxLabelProperty, value); }
        }

        public bool IsPreviewMouseDown
        {
            get { return (bool)GetValue(IsPreviewMouseDownProperty); }
            set { SetValue(IsPreviewMouseDownProperty, value); }
        }


        public double CurPos
        {
            get
            {
                return (double)GetValue(CurPosProperty);
            }
            set
            {
                SetValue(CurPosProperty, value);
            }
        }


        public RectangleSlider()
        {
            LengthValue = 0;
            ExpectedValue = 0;
            ExpectedLengthValue = 0;
        }

        /// <summary>
        /// Works only after the template is applied, since the named part comes from it. When the
        /// part or the storyboard is missing, nothing happens.
        /// </summary>
        protected void StartElementAnimation(string ElementName, string AnimationName)
        {
            FrameworkElement lElement = GetTemplateChild(ElementName) as FrameworkElement;

            if (lElement != null)
            {
                Storyboard sb = GetCurrentStoryboard(ElementName, AnimationName);

                if (sb != null)
                {
                    lElement.BeginStoryboard(sb);
                }
            }
        }


        public void SetElementWidthTo(string ElementName, double widthValue)
        {
            FrameworkElement lElement = GetTemplateChild(ElementName) as FrameworkElement;
            if (lElement != null)
            {

                lElement.Width = widthValue;
            }
        }




        /// Detects magnetic mouse down
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (IsPreviewMouseDown)
            {
                // Runs before base handling, so the click lands on the previewed and possibly
                // snapped value rather than on the raw pointer position.
                Value = ExpectedValue;
                ValueLabel = expectedValueLabel;
            }
            base.OnPreviewMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point p = e.GetPosition(this);

            if (Orientation == Orientation.Horizontal)
            {
                // Clamps the pointer to [0, ActualWidth], the rendered width, which a slider sized
                // by layout has too.
                if (p.X < 0) p.X = 0;//Bug#2224, Security_Field_NegativeInteger_002, corrected								
                if (p.X > ActualWidth) p.X = ActualWidth;

                if (ActualWidth > 0)
                {
                    // Linear mapping. With Min 0, Max 100, width 200 and X 50, the preview is 25.
                    ExpectedValue = ((Maximum - Minimum) * p.X / ActualWidth) + Minimum;
                }
            }
            else
            {
                if (p.Y < 0) p.Y = 0;//Bug#2224, Security_Field_NegativeInteger_002, corrected								
                if (p.Y > ActualHeight) p.Y = ActualHeight;

                if (ActualHeight > 0)
                {
                    // Minimum is at the bottom, so the mapping is measured from there: Y equal to
                    // the height gives Minimum and Y 0 gives Maximum.
                    ExpectedValue = (((Maximum - Minimum) * (ActualHeight - p.Y) / ActualHeight) + Minimum);
                }
            }

            if (IsSnapToTickEnabled)
            {

                if (Ticks != null && Ticks.Count > 0)
                {
                    int i = 0;

                    // With ticks in ascending order, this stops at the first i for which the value
                    // is not above Ticks[i+1]. A value above the last tick is then marked with i
                    // equal to Count.
                    for (; i + 1 < Ticks.Count && ExpectedValue > Ticks[i + 1]; i++) ;

                    if (ExpectedValue > Ticks[Ticks.Count - 1]) i = Ticks.Count;

                    // tick1 and tick2 bracket the value: Minimum and the first tick below the
                    // first tick, neighbouring ticks between them, and the last tick and Maximum
                    // past the end.
                    double tick1 = i == 0 && ExpectedValue < Ticks[i] ?
                        Minimum :
                        i < Ticks.Count ? Ticks[i] : Ticks[Ticks.Count - 1];

                    double tick2 = i == 0 && ExpectedValue < Ticks[i] ?
                        Ticks[i] :
                        i + 1 < Ticks.Count ? Ticks[i + 1] : Maximum;

                    // Snaps to the nearer end, and a value exactly halfway goes to tick2. With
                    // ticks 10, 20, 30 and Maximum 40, a value of 24 lies in [20, 30] at 0.4 and
                    // becomes 20, while 36 lies in [30, 40] at 0.6 and becomes 40. When both ends
                    // coincide the preview is set to 0.
                    ExpectedValue = tick1 == tick2 ? 0 : (ExpectedValue - tick1) / (tick2 - tick1) < 0.5 ? tick1 : tick2;
                }
                else if (TickFrequency > 0)
                {
                    // Rounds to the nearest multiple of TickFrequency counted from zero: 23 with
                    // frequency 5 gives 25.
                    ExpectedValue = Math.Round(ExpectedValue / TickFrequency) * TickFrequency;
                }
            }

            // The label is made after snapping, so ValueToLabel can find an exact tick match.
            expectedValueLabel = ValueToLabel(ExpectedValue);

            if (Orientation == Orientation.Horizontal)
            {
                // Pixel length of the preview fill along the slider, for example 0.25 of a 200
                // wide slider gives 50.
                ExpectedLengthValue = CalcRelationFactor(Minimum, ExpectedValue, Maximum) * ActualWidth;
            }
            else
            {
                ExpectedLengthValue = CalcRelationFactor(Minimum, ExpectedValue, Maximum) * ActualHeight;
            }

            base.OnMouseMove(e);
        }

        public string ValueToLabel(double value)
        {
            string label = "";
            if (IsSnapToTickEnabled)
            {
                if (TicksLabels != null)
                {
                    // IndexOf needs an exact match, which snapped values give. A value that is not
                    // a tick, or a tick past the end of TicksLabels, gets an empty label.
                    int i = Ticks.IndexOf(value);
                    if (i < Int32.MaxValue && i > -1)
                        label = TicksLabels.Length > i ? TicksLabels[i] : "";
                }
                else
                {
                    // Without tick labels the number itself is shown, rounded to
                    // AutoToolTipPrecision: 3.14159 with precision 2 shows "3.14".
                    label = "" + Math.Round(value, AutoToolTipPrecision);
                }
            }
            else
            {
                label = "" + Math.Round(value, AutoToolTipPrecision);
            }
            return label;
        }

        /// <summary>
        /// Handles the tick bar template at the time of popup window initialisation
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Once the template exists, the label and fill length are synced to the current Value,
            // since value changes before this point had no template to draw into.
            ValueLabel = ValueToLabel(Value);
            if (Orientation == Orientation.Horizontal)
            {
                LengthValue = Width * CalcRelationFactor(Minimum, Value, Maximum);
            }
            else
            {
                LengthValue = Height * CalcRelationFactor(Minimum, Value, Maximum);
            }
        }



        protected override void OnValueChanged(double oldValue, double newValue)
        {

            base.OnValueChanged(oldValue, newValue);
            ValueLabel = ValueToLabel(newValue);
            // Only values at or below CurPos move the fill, so setting CurPos caps how far
            // LengthValue follows Value.
            if (newValue <= CurPos)
            {
                if (Orientation == Orientation.Horizontal)
                {
                    LengthValue = ActualWidth * CalcRelationFactor(Minimum, newValue, Maximum);

                }
                else
                {
                    LengthValue = ActualHeight * CalcRelationFactor(Minimum, newValue, Maximum);
                }
            }
        }

        /// <summary>
        /// Returns where cur lies in [min, max] as a fraction, without clamping: min 0, cur 30 and
        /// max 120 give 0.25. An empty or inverted range gives 0.
        /// </summary>
        protected double CalcRelationFactor(double min, double cur, double max)
        {
            double a = cur - min;
            double b = max - min;
            double c = 0.0;
            if (b > 0)
            {
                c = a / b;
            }

            return c;
        }

        protected Storyboard GetCurrentStoryboard(string NameElement, string NameStoryboard)
        {
            if (NameElement != null)
            {
                FrameworkElement lElement = GetTemplateChild(NameElement) as FrameworkElement;

                if (lElement != null)
                {
                    // A storyboard in the part's own resources wins over an application-wide one
                    // of the same name.
                    Storyboard sb = lElement.Resources[NameStoryboard] as Storyboard;

                    if (sb != null) return sb;
                }
            }

            // Falls back to application resources, and returns null when neither place has the
            // name.
            return Application.Current.Resources[NameStoryboard] as Storyboard;
        }



        /// <summary>
        /// Update rectangle slider's lengthValue. Added for animation crash.
        /// </summary>
        //bug#473 - bug fix for changing orientation of seek bar after mouse selects seek bar
        public void UpdateLengthValue()
        {
            // Recomputes the label and the fill length from the rendered width or height; callers
            // use it after the slider's size or orientation changes.
            ValueLabel = ValueToLabel(Value);
            if (Orientation == Orientation.Horizontal)
            {
                LengthValue = ActualWidth * CalcRelationFactor(Minimum, Value, Maximum);
            }
            else
            {
                LengthValue = ActualHeight * CalcRelationFactor(Minimum, Value, Maximum);
            }
        }


    }

    public class PlaybackSlider : RectangleSlider
    {
        /// <summary>
        /// Empty on purpose: mouse down never copies the hover preview into Value, so a click does
        /// not make the playback position jump.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
        }
    }

    #endregion Customized sllider
}
