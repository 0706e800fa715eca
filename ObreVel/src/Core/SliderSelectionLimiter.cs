/*
 * Keeps a slider's selection range inside the slider's minimum and maximum. The desired bounds are
 * set on SelectionStart and SelectionEnd. RecalcSelection clamps copies of them and writes the
 * results to the target Slider's own selection. Recalculation runs when either bound changes, and
 * whenever the slider's value changes through the handler attached when the Slider property is
 * set.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObreVel.Core
{
    public class SliderSelectionLimiter : UserControl
    {
        #region Public properties
        
        public Slider Slider
        {
            get { return (Slider)GetValue(SliderProperty); }
            set { SetValue(SliderProperty, value); }
        }

        public double SelectionStart
        {
            get { return (double)GetValue(SelectionStartProperty); }
            set { SetValue(SelectionStartProperty, value); }
        }

        public double SelectionEnd
        {
            get { return (double)GetValue(SelectionEndProperty); }
            set { SetValue(SelectionEndProperty, value); }
        }
        
        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Clamps each bound to the slider's range and leaves the limiter's own properties
        /// untouched. For example, Minimum 0, Maximum 100, SelectionStart -5 and SelectionEnd 120
        /// give a slider selection of 0 to 100. Nothing happens until Slider is set.
        /// </summary>
        private void RecalcSelection()
        {
            if (Slider != null)
            {
                double start = SelectionStart;
                double end = SelectionEnd;

                start = Slider.Maximum < start ? Slider.Maximum : start;
                start = Slider.Minimum > start ? Slider.Minimum : start;

                end = Slider.Maximum < end ? Slider.Maximum : end;
                end = Slider.Minimum > end ? Slider.Minimum : end;

                Slider.SelectionStart = start;
                Slider.SelectionEnd = end;
            }
        }

        private void SliderPropertyChanged(Slider oldSlider, Slider slider)
        {
            // Only moves the subscription from the slider before, if any, to the new one. The
            // selection is not recalculated here, so it is first applied on the next value or
            // bound change.
            if (oldSlider != null)
                oldSlider.ValueChanged -= slider_ValueChanged;
            if (slider != null)
                slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);            
        }

        void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.RecalcSelection();
        }

        /// <summary>
        /// WPF calls this only when the stored value actually changes, so setting the same bound
        /// again triggers no recalculation.
        /// </summary>
        private static void SelectionStartPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SliderSelectionLimiter).RecalcSelection();
        }

        private static void SelectionEndPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SliderSelectionLimiter).RecalcSelection();
        }

        private static void SliderPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SliderSelectionLimiter).SliderPropertyChanged(e.OldValue as Slider, e.NewValue as Slider);
        }

        #endregion Public methods
        #region Constructors
        #endregion Constructors
        #region Private properties
        #endregion Private properties
        #region Public dependency properties
        /// <summary>
        /// Setting this moves the value-changed handler to the new slider through
        /// SliderPropertyChangedCallback.
        /// </summary>
        public static DependencyProperty SliderProperty =
            DependencyProperty.Register("Slider", typeof(Slider), typeof(SliderSelectionLimiter),
                                new FrameworkPropertyMetadata(new PropertyChangedCallback(SliderPropertyChangedCallback)));

        public static DependencyProperty SelectionStartProperty =
            DependencyProperty.Register("SelectionStart", typeof(double), typeof(SliderSelectionLimiter),
                                new FrameworkPropertyMetadata(new PropertyChangedCallback(SelectionStartPropertyChangedCallback)));

        public static DependencyProperty SelectionEndProperty =
            DependencyProperty.Register("SelectionEnd", typeof(double), typeof(SliderSelectionLimiter),
                                new FrameworkPropertyMetadata(new PropertyChangedCallback(SelectionEndPropertyChangedCallback)));

        
        #endregion Public dependency properties
    }
}
