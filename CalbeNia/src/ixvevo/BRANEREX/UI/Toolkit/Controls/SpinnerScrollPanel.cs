/*
 * A vertical spinner panel that stacks SpinnerItem children in ItemHeight-tall slots, shifted up
 * by ScrollTop. ScrollTop is bound two-way to the panel's own SelectedIndex, so index N puts item
 * N in the second slot. Pressing the mouse starts a drag: each rendered frame moves ScrollTop by
 * the mouse's vertical movement. Releasing starts a throw: the panel picks a target snapped to an
 * item boundary and eases toward it a tenth of the gap per frame. With Wrap the items cycle;
 * without it, scrolling past either end is damped and the target is clamped. Dragging and throwing
 * share one rendering handler, and each start and stop method keeps it subscribed at most once.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    internal class SpinnerScrollPanel : Panel
    {
        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register("ItemHeight", typeof(double), typeof(SpinnerScrollPanel), new PropertyMetadata(30.0));
        public static readonly DependencyProperty WrapProperty = DependencyProperty.Register("Wrap", typeof(bool), typeof(SpinnerScrollPanel), new PropertyMetadata(true));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(SpinnerScrollPanel), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsArrange));
        public static readonly DependencyProperty ScrollTopProperty = DependencyProperty.Register("ScrollTop", typeof(double), typeof(SpinnerScrollPanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));
        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        public bool Wrap
        {
            get { return (bool)GetValue(WrapProperty); }
            set { SetValue(WrapProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public double ScrollTop
        {
            get { return (double)GetValue(ScrollTopProperty); }
            set { SetValue(ScrollTopProperty, value); }
        }

        public SpinnerScrollPanel()
        {
            Background = Brushes.Transparent;
            // One delegate instance is kept and reused for every += and -= on
            // CompositionTarget.Rendering.
            CompositionTarget_RenderingHandler = new EventHandler(CompositionTarget_Rendering);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(SpinnerScrollPanel_MouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(SpinnerScrollPanel_MouseLeftButtonUp);
            // With the capture gone the button-up may never come, so the drag ends here too.
            this.LostMouseCapture += delegate { stopDragging(); };

            // Example with ItemHeight 30: SelectedIndex 3 sets ScrollTop to 60. Dragging ScrollTop
            // to 70 writes back Math.Round(100 / 30) = 3. The panel itself is the converter
            // parameter, so the converter can read ItemHeight and Children.Count.
            var binding = new Binding("SelectedIndex");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            binding.Converter = new SelectedIndexScrollTopConverter();
            binding.ConverterParameter = this;
            SetBinding(ScrollTopProperty, binding);
        }

        public void Reset()
        {
            stopDragging();
            stopThrowing();
        }

        #region Mouse
        SpinnerItem _clickSource;
        double _lastPosition;
        double _targetPosition;
        double _speed;
        /// <summary>
        /// Multiplies the last frame's speed to project how far a fling carries.
        /// </summary>
        const double GRAVITY = 10;

        bool _isDragging;
        bool _moved;
        private void SpinnerScrollPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _clickSource = e.Source as SpinnerItem;
            startDragging();
        }

        private void SpinnerScrollPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            stopDragging();
        }

        private void startDragging()
        {
            if (!_isDragging)
            {
                // Stopping a throw first removes the rendering handler, so the += below does not
                // subscribe it twice.
                stopThrowing();
                _isDragging = true;
                _lastPosition = Mouse.GetPosition(this).Y;
                _moved = false;
                if (!IsMouseCaptured)
                {
                    Mouse.Capture(this);
                }
                CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
            }
        }

        private void stopDragging()
        {
            if (_isDragging)
            {
                _isDragging = false;
                if (IsMouseCaptured)
                {
                    Mouse.Capture(null);
                }
                CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
                // The handler was removed just above, and startThrowing adds it back for the
                // easing phase.
                startThrowing();
            }
        }

        private void startThrowing()
        {
            if (!_isThrowing)
            {
                // A fast release (more than 1 pixel per frame) is a fling. With ScrollTop 45,
                // speed 5 and ItemHeight 30, the target is 30 * Round(95 / 30) = 90.
                if (Math.Abs(_speed) > 1)
                {
                    _targetPosition = ItemHeight * Math.Round((ScrollTop + _speed * GRAVITY) / ItemHeight);
                }
                else if (_moved)
                {
                    // A slow release after movement snaps in the direction of the last motion. A
                    // negative speed means ScrollTop was falling, so the target rounds down; a
                    // positive speed rounds up.
                    if (Math.Sign(_speed) == -1)
                    {
                        _targetPosition = ItemHeight * Math.Floor(ScrollTop / ItemHeight);
                    }
                    else if (Math.Sign(_speed) == 1)
                    {
                        _targetPosition = ItemHeight * Math.Ceiling(ScrollTop / ItemHeight);
                    }
                    else
                    {
                        _targetPosition = ItemHeight * Math.Round(ScrollTop / ItemHeight);
                    }
                }
                else if (_clickSource != null)
                {
                    int index = _clickSource.Index;
                    ScrollTop = ItemHeight * (SelectedIndex - 1);
                    if (index >= SelectedIndex - 1 && index <= SelectedIndex + 1)
                    {
                        _targetPosition = ItemHeight * (index - 1);
                    }
                    else if (index == 0)//The first blank item
                    {
                        // This catches item 0 when it is shown wrapped just below the last item. A
                        // target of SelectedIndex * ItemHeight converts back to SelectedIndex + 1,
                        // and the modulo by Count makes that 0.
                        _targetPosition = ItemHeight * SelectedIndex;
                    }
                    else if (index == Children.Count - 1)//The last blank item
                    {
                        // This catches the last item when it is shown wrapped above item 0. With
                        // SelectedIndex 0 the target is -2 * ItemHeight, which converts back to -1
                        // and is then lifted to Count - 1.
                        _targetPosition = ItemHeight * (SelectedIndex - 2);
                    }
                }
                // Without wrap, the target is clamped between -ItemHeight (item 0 selected) and
                // ItemHeight * (Count - 2) (the last item selected).
                if (!Wrap)
                {
                    if (_targetPosition < -ItemHeight)
                    {
                        _targetPosition = -ItemHeight;
                    }
                    if (_targetPosition > ItemHeight * (Children.Count - 2))
                    {
                        _targetPosition = ItemHeight * (Children.Count - 2);
                    }
                }
                _isThrowing = true;
                CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
            }
        }

        private void stopThrowing()
        {
            if (_isThrowing)
            {
                _isThrowing = false;
                CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
            }
        }

        System.EventHandler CompositionTarget_RenderingHandler;
        bool _isThrowing;
        /// <summary>
        /// Runs once per rendered frame. While dragging, speed is the pixel movement since the last
        /// frame. While throwing, each frame covers 10% of the remaining gap: from 60 toward 90 the
        /// steps are 3, then 2.7, and so on. Once a step falls below 0.001, ScrollTop lands exactly
        /// on the target and the handler is removed.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (_isDragging)
            {
                double position = Mouse.GetPosition(this).Y;
                _speed = _lastPosition - position;
                ScrollTop += _speed;
                if (_speed != 0)
                {
                    _moved = true;
                }
                _lastPosition = position;
            }
            else if (_isThrowing)
            {
                _speed = (_targetPosition - ScrollTop) * 0.1;
                ScrollTop += _speed;
                if (Math.Abs(_speed) < 0.001)
                {
                    ScrollTop = _targetPosition;
                    stopThrowing();
                }
            }
        }
        #endregion

        #region Measure
        /// <summary>
        /// Only SpinnerItem children are measured. The size is the widest child by the sum of their
        /// heights.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double width = 0;
            double height = 0;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                var child = InternalChildren[i] as SpinnerItem;
                if (child != null)
                {
                    child.Measure(availableSize);
                    var size = child.DesiredSize;
                    if (size.Width > width)
                    {
                        width = child.DesiredSize.Width;
                    }
                    height += child.DesiredSize.Height;
                }
            }
            return new Size(width, height);
        }
        #endregion

        #region Arrange
        protected override Size ArrangeOverride(Size finalSize)
        {
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                var child = InternalChildren[i] as SpinnerItem;
                if (child != null)
                {
                    double position = getItemPosition(child);
                    // Every item gets the full width and exactly ItemHeight, whatever its desired
                    // height.
                    child.Arrange(new Rect(0, position, finalSize.Width, ItemHeight));
                }
            }
            return finalSize;
        }

        /// <summary>
        /// Returns a child's top relative to the panel, from its Index and ScrollTop.
        /// </summary>
        private double getItemPosition(SpinnerItem child)
        {
            if (Wrap)
            {
                double top = ScrollTop;
                //下式计算的itemTop是相对SpinnerScrollPanel
                double itemTop = child.Index * ItemHeight - top;
                // Example: ItemHeight 30, 5 children, ScrollTop 120, Index 0. That gives 0 - 120 +
                // 30 = -90, then +150 = 60, 60 % 150 = 60, and 60 - 30 = 30. Item 0 lands in the
                // middle slot, and results stay between -ItemHeight and ItemHeight * (Count - 1).
                itemTop += ItemHeight;
                //加ItemHeight * Children.Count以保证itemTop只有正值
                for (; itemTop < 0; itemTop += ItemHeight * Children.Count) ;
                //由于（上一行增加的）ItemHeight * Children.Count一定足够大，因此下式的%实际上就是将 0~(ItemHeight * Children.Count) 的itemTop映射回来
                itemTop %= ItemHeight * Children.Count;
                //相应地，还要减ItemHeight。
                itemTop -= ItemHeight;
                //经过这番折腾，itemTop已经实际上是：相对SpinnerScrollPanel的，且在两个blank child之间
                return itemTop;
            }
            else
            {
                double top = ScrollTop;
                // Past either end, the overshoot is scaled to a tenth, as a rubber-band effect.
                // ScrollTop -60 with ItemHeight 30 gives (-30) * 0.1 - 30 = -33.
                if (top < -ItemHeight)
                {
                    top = (ScrollTop + ItemHeight) * 0.1 - ItemHeight;
                }
                if (top > ItemHeight * (Children.Count - 2))
                {
                    top = (ScrollTop - ItemHeight * (Children.Count - 2)) * 0.1 + ItemHeight * (Children.Count - 2);
                }
                double itemTop = child.Index * ItemHeight - top;
                return itemTop;
            }
        }
        #endregion
    }

    /// <summary>
    /// Maps SelectedIndex to the ScrollTop that puts that item in the second slot, and back again.
    /// The parameter must be the owning SpinnerScrollPanel.
    /// </summary>
    public class SelectedIndexScrollTopConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double itemHeight = ((SpinnerScrollPanel)parameter).ItemHeight;
            int index = (int)value;
            double result = (index - 1) * itemHeight;
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double itemHeight = ((SpinnerScrollPanel)parameter).ItemHeight;
            int count = ((SpinnerScrollPanel)parameter).Children.Count;
            double scrollTop = (double)value;
            // Rounds to the nearest slot, then wraps into 0 to Count - 1. With scrollTop -70,
            // ItemHeight 30 and 5 children, Round(-40 / 30) = -1, which the loop lifts to 4.
            int result = (int)Math.Round((scrollTop + itemHeight) / itemHeight);
            while (result < 0)
            {
                result += count;
            }
            result %= count;
            return result;
        }
    }
}
