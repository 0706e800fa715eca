/*
 * Turns a Slider into an arc running clockwise from angleBegin to angleEnd degrees around the
 * control's centre. The pointer's angle is mapped to a percentage of that arc. Mouse moves with
 * the left button down, and left clicks, write that percentage to Value. expectedValue follows the
 * hover position, fed both by mouse moves and by a 100 ms timer that polls the pointer whether or
 * not events arrive. On each size change the control clips itself to a full Pie built from the
 * same angles.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace CalbeNia.WPF.SelleVanControls
{
    /// <summary>
    /// Represents slider in shape of arc
    /// </summary>
    public class CircleSlider : Slider
    {
        #region Public members

        /// <summary>
        /// Represents angle where slider should stop
        /// </summary>
        public static DependencyProperty angleEndProperty = DependencyProperty.Register(
            "angleEnd", typeof(double), typeof(CircleSlider));
        public double angleEnd
        {
            get
            {
                return (double)GetValue(angleEndProperty);
            }
            set
            {
                SetValue(angleEndProperty, value);
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Represents angle to put mouse when slider is moved
        /// </summary>
        public static DependencyProperty angleBeginProperty = DependencyProperty.Register(
            "angleBegin", typeof(double), typeof(CircleSlider));
        public double angleBegin
        {
            get
            {
                return (double)GetValue(angleBeginProperty);
            }
            set
            {
                SetValue(angleBeginProperty, value);
            }
        }

        /// <summary>
        /// Represents expected value
        /// </summary>
        public static DependencyProperty expectedValueProperty = DependencyProperty.Register(
            "expectedValue", typeof(double), typeof(CircleSlider));
        public double expectedValue
        {
            get
            {
                return (double)GetValue(expectedValueProperty);
            }
            set
            {
                SetValue(expectedValueProperty, value);
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Constructs new objects
        /// </summary>
        public CircleSlider()
            : base()
        {
            // A Windows Forms timer raises Tick on the thread that started it, so the handler can
            // read layout and set dependency properties; it runs only while the slider is loaded.
            timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += new EventHandler(timer_Tick);
            Loaded += delegate { timer.Start(); };
            Unloaded += delegate { timer.Stop(); };
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            double a = 0;
            double r = this.ActualWidth / 2;
            Point myPosition = Mouse.GetPosition(this);
            double dx = myPosition.X - this.ActualWidth / 2;
            double dy = myPosition.Y - this.ActualHeight / 2;
            double R = Math.Sqrt(dx * dx + dy * dy);
            // At the centre there is no angle; expectedValue stays as it is.
            if (R == 0)
            {
                return;
            }
            // The arc cosine of |dx|/R gives a reference angle of 0–90; the three quadrant fixes
            // turn it into 0–360 degrees clockwise from the positive X axis, since Y grows
            // downward. Example: dx −10 and dy 10 give 45, then 180 − 45 = 135.
            double alpha = Math.Acos( Math.Abs(dx/R)) / Math.PI * 180;
            if (dx < 0 && dy >= 0)
            {
                alpha = 180 - alpha;
            }
            if (dx < 0 && dy < 0)
            {
                alpha += 180;
            }
            if (dx >= 0 && dy < 0)
            {
                alpha = 360 - alpha;
            }
            // Makes the angle relative to the arc's start, wrapped into 0–360.
            alpha -= angleBegin;
            if (alpha < 0)
            {
                alpha = 360 + alpha;
            }
            int t = 0;
            // Past the arc's end, the pointer is in the gap between end and start.
            if (alpha > this.angleEnd - this.angleBegin)
            {
                t = 1;
            }
            else
            {
                t = 0;
            }
            switch (t)
            {
                // Inside the arc: share of the sweep in percent. With angleBegin 90 and angleEnd
                // 360 the sweep is 270, so a pointer straight up (270 degrees, relative 180) gives
                // 180 × 100 / 270 ≈ 66.7.
                case 0: a = alpha * 100 / (angleEnd - angleBegin);
                    break;
                // In the gap the value falls linearly from 100 just past the end to 0 just before
                // the start. With the same arc the gap is 90 degrees, and a relative angle of 315
                // gives 45 × 100 / 90 = 50.
                case 1: a = (360 - alpha) * 100 / (360 - angleEnd + angleBegin);
                    break;
                case 2: double alpha0 = alpha - (angleEnd + angleBegin) / 2; alpha0 = (alpha0 < 0) ? 360 - alpha0 : alpha0;
                    double x = R * Math.Cos(alpha0 * Math.PI / 180);
                    double y = R * Math.Sin(alpha0 * Math.PI / 180);
                    double L = 2 * Math.Sqrt(r * r - x * x);
                    a = (y + R) / L;
                    break;
            }
            expectedValue = a;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // A Pie whose value equals maxValue covers the whole arc; setting RenderSize gives it
            // the ActualWidth and ActualHeight that DefiningGeometry reads, without a layout pass.
            Size size = sizeInfo.NewSize;
            Pie pie = new Pie();
            pie.angleBegin = angleBegin;
            pie.angleEnd = angleEnd;
            pie.value = 100;
            pie.maxValue = 100;
            pie.minValue = 0;
            pie.Height = size.Height;
            pie.Width = size.Width;
            pie.RenderSize = size;

            // The clip uses the angles current at this moment; changing angleBegin or angleEnd
            // later does not reclip until the next size change.
            this.Clip = pie.RenderedGeometry;
            base.OnRenderSizeChanged(sizeInfo);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The event args are rebuilt only to give ValueAtMousePos an object with GetPosition.
            MouseButtonEventArgs newE = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
            expectedValue = ValueAtMousePos(newE);
            // Hovering updates only expectedValue; Value changes only while the left button is
            // down.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Value = ValueAtMousePos(newE);
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Same angle mapping as timer_Tick but without the gap case, so past the arc's end the
        /// result exceeds 100; RangeBase coercion then keeps Value within Minimum..Maximum.
        /// </summary>
        private double ValueAtMousePos(MouseButtonEventArgs e)
        {
            Point myPosition = e.GetPosition(this);
            double x = myPosition.X - this.ActualWidth / 2;
            double y = myPosition.Y - this.ActualHeight / 2;
            // At the centre there is no angle, so the value stays where it is.
            if (x == 0 && y == 0)
            {
                return Value;
            }
            double alpha = Math.Acos(Math.Abs(x / Math.Sqrt(x * x + y * y))) / Math.PI * 180;
            if (x < 0 && y >= 0)
            {
                alpha = 180 - alpha;
            }
            if (x < 0 && y < 0)
            {
                alpha += 180;
            }
            if (x >= 0 && y < 0)
            {
                alpha = 360 - alpha;
            }
            alpha -= angleBegin;
            if (alpha < 0)
            {
                alpha = 360 + alpha;
            }
            return alpha * 100 / (angleEnd - angleBegin);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Value is set before the base handler runs, so a click jumps to the pointer's
            // position on the arc.
            Value = ValueAtMousePos(e);
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }
        private System.Windows.Forms.Timer timer;
        #endregion
    }
}
