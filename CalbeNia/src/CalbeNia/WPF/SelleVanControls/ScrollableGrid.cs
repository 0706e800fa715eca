/*
 * Grid that adds a 200 by 200 rectangle at its top-left and moves it with its margin, so the
 * rectangle's top-left corner follows the pointer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

namespace CalbeNia.WPF.SelleVanControls
{
    public class ScrollableGrid : Grid
    {
        private Rectangle _frame;
        private double _frameWidth;
        private double _frameHeight;

        public ScrollableGrid()
            : base()
        {
            _frameWidth = 200;
            _frameHeight = 200;
            _frame = new Rectangle();
            _frame.Width = _frameWidth;
            _frame.Height = _frameHeight;
            _frame.HorizontalAlignment = HorizontalAlignment.Left;
            _frame.VerticalAlignment = VerticalAlignment.Top;

            // frame fill should be taken from resources if it does exist
            Brush fillBrush = TryFindResource("PrimaryBrush") as Brush;
            // During construction the grid has no parent, so the lookup reaches only its own,
            // application and theme resources; with no match the rectangle has no fill.
            if (fillBrush != null)
            {
                _frame.Fill = fillBrush;
            }
            this.Children.Add(_frame);
        }

        private void SetFrameTo(double x, double y)
        {
            // Margins position the rectangle because it is aligned top-left in the grid's first
            // cell.
            _frame.Margin = new Thickness(x, y, 0, 0);
        }

        private double _newPosX;
        private double _newPosY;

        protected override void OnMouseMove(MouseEventArgs e)
        {
            SetFrameTo(e.GetPosition(this).X, e.GetPosition(this).Y);
            base.OnMouseMove(e);
        }
    }
}
