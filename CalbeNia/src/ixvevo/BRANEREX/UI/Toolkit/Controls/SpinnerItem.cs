/*
 * One value of a spinner: a centred label and its index in the spinner's list, which is the row
 * SpinnerScrollPanel places it at.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    public class SpinnerItem : Label
    {
        private int _index;

        public int Index
        {
            get { return _index; }
        }

        public SpinnerItem(string label, int index)
        {
            Content = label;
            _index = index;
            Background = Brushes.Transparent;
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
        }
    }
}
