/*
 * Draws a pie slice inside the element's ellipse, between two angles derived from value2 and
 * value. DefiningGeometry builds a fan polygon from the centre out past the ellipse and intersects
 * it with the ellipse. It rebuilds the shape each time it is read, and RenderedGeometry returns
 * that fresh result, so callers such as CircleSlider can get the shape from RenderSize alone.
 * Every dependency-property change redraws.
 */
using System;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;

namespace CalbeNia.WPF.SelleVanControls
{
    public class Pie : Shape
    {
        #region Public properties
        public static DependencyProperty angleBeginProperty = DependencyProperty.Register("angleBegin", typeof(double), typeof(Pie));
        public double angleBegin
        {
            get
            {
                return (double)GetValue(angleBeginProperty);
            }
            set
            {
                SetValue(angleBeginProperty, value);
                InvalidateVisual();
            }
        }
        public static DependencyProperty angleEndProperty = DependencyProperty.Register("angleEnd", typeof(double), typeof(Pie));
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
        public static DependencyProperty minValueProperty = DependencyProperty.Register("minValue", typeof(double), typeof(Pie));
        public double minValue
        {
            get
            {
                return (double)GetValue(minValueProperty);
            }
            set
            {
                SetValue(minValueProperty, value);
                InvalidateVisual();
            }
        }
        public static DependencyProperty maxValueProperty = DependencyProperty.Register("maxValue", typeof(double), typeof(Pie));
        public double maxValue
        {
            get
            {
                return (double)GetValue(maxValueProperty);
            }
            set
            {
                SetValue(maxValueProperty, value);
                InvalidateVisual();
            }
        }
        public static DependencyProperty valueProperty = DependencyProperty.Register("value", typeof(double), typeof(Pie));
        public double value
        {
            get
            {
                return (double)GetValue(valueProperty);
            }
            set
            {
                SetValue(valueProperty, value);
                InvalidateVisual();
            }
        }
        public static DependencyProperty value2Property = DependencyProperty.Register("value2", typeof(double), typeof(Pie));
        public double value2
        {
            get
            {
                return (double)GetValue(value2Property);
            }
            set
            {
                SetValue(value2Property, value);
                InvalidateVisual();
            }
        }
        #endregion

        #region Public methods

        public Pie()
        {

        }

        /// <summary>
        /// Invalidates on any property change, including ones made through bindings or animations,
        /// which bypass the CLR setters.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            InvalidateVisual();
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // Maps each value's distance above minValue to degrees as a share of maxValue −
                // minValue. Example: angleBegin 0,
                // angleEnd 180, minValue 0, maxValue 100, value 50 and value2 0 give a slice from
                // 0 to 90 degrees; WPF's Y axis points down, so angles grow clockwise from the
                // positive X axis.
                double startAngle = angleBegin + (angleEnd - angleBegin) * (value2 - minValue) / (maxValue - minValue);
                double endAngle = angleBegin + (angleEnd - angleBegin) * (value - minValue) / (maxValue - minValue);

                PathGeometry lines = new PathGeometry();
                EllipseGeometry cir = new EllipseGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
                PathFigure figure = new PathFigure();
                figure.StartPoint = new Point(ActualWidth / 2, ActualHeight / 2);

                // Five points split the sweep into four chords. Each point lies 1.5 element widths
                // from the centre, three times the ellipse's radius, so a chord spanning even 90
                // degrees passes about 2.1 radii out; sweeps up to a full turn therefore reach the
                // rim everywhere.
                for (int i = 0; i <= 4; i++)
                {
                    double rad = (Math.PI * (startAngle + i / 4.0 * (endAngle - startAngle))) / 180;
                    // Segments are not stroked; the open figure is treated as closed when filled.
                    figure.Segments.Add(new LineSegment(new Point(ActualWidth * (0.5 + 1.5 * Math.Cos(rad)), ActualHeight * (0.5 + 1.5 * Math.Sin(rad))), false));
                }

                lines.Figures.Add(figure);

                // Intersecting trims the fan to the ellipse, giving the slice.
                _geometry = new CombinedGeometry(GeometryCombineMode.Intersect, lines, cir);
                return _geometry;
            }
        }

        public override Geometry RenderedGeometry
        {
            // Recomputes instead of using layout-cached geometry, so a Pie that was never measured
            // or arranged still yields its shape.
            get { return DefiningGeometry; }
        }

        /// <summary>
        /// Asks for the whole available size, and for none along an unbounded side.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(double.IsInfinity(constraint.Width) ? 0 : constraint.Width, double.IsInfinity(constraint.Height) ? 0 : constraint.Height);
        }

        #endregion
        private Geometry _geometry;
    }
}
