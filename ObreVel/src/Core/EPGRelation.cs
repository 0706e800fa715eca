/*
 * Keeps the attached ListBox from holding a selection. Whenever the ListBox property is set, the
 * callback subscribes to SelectionChanged, and every change resets SelectedIndex to -1.
 */
using System.Windows.Controls;
using System.Windows;

namespace ObreVel.Core
{
    public class EPGRelation : UserControl
    {
        public static DependencyProperty ListBoxProperty =
            DependencyProperty.Register("ListBox", typeof(ListBox), typeof(EPGRelation),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(ListBoxChangedCallback)));

        public ListBox ListBox
        {
            get { return (ListBox)GetValue(ListBoxProperty); }
            set { SetValue(ListBoxProperty, value); }
        }

        /// <summary>
        /// Called from the property callback each time ListBox changes; the list box assigned
        /// before loses its handler, and a null ListBox gets none.
        /// </summary>
        private void SetListBox(ListBox oldListBox)
        {
            if (oldListBox != null)
                oldListBox.SelectionChanged -= ListBox_SelectionChanged;
            if (ListBox != null)
                ListBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(ListBox_SelectionChanged);
            
        }

        private void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Setting -1 raises SelectionChanged once more, but since nothing is selected the
            // second reset changes nothing.
            ListBox.SelectedIndex = -1;
        }

        private static void ListBoxChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EPGRelation).SetListBox(e.OldValue as ListBox);
        }


    }
}
