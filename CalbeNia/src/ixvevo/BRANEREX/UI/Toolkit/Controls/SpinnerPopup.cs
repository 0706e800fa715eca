/*
 * Content of the time spinner's popup: a three-row window onto a SpinnerScrollPanel whose children
 * follow DomainValues. The middle row is the selected one; dragging or clicking rows moves
 * SelectedIndex, which is the panel's own.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Media;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    public class SpinnerPopup : Border
    {
        private SpinnerScrollPanel _panel;
        private ObservableCollection<SpinnerItem> _domainValues;

        public SpinnerPopup()
        {
            _panel = new SpinnerScrollPanel();
            Child = _panel;
            Height = 3 * _panel.ItemHeight;
            ClipToBounds = true;
            Background = Brushes.White;
            BorderBrush = Brushes.Gray;
            BorderThickness = new System.Windows.Thickness(1);
            DomainValues = new ObservableCollection<SpinnerItem>();
        }

        /// <summary>
        /// The values shown, in index order; adding to or clearing the collection updates the panel.
        /// </summary>
        public ObservableCollection<SpinnerItem> DomainValues
        {
            get { return _domainValues; }
            set
            {
                if (_domainValues != null)
                    _domainValues.CollectionChanged -= DomainValues_CollectionChanged;
                _domainValues = value;
                _domainValues.CollectionChanged += DomainValues_CollectionChanged;
                DomainValues_CollectionChanged(null, null);
            }
        }

        /// <summary>
        /// Index of the item in the middle row; -1 when none is selected.
        /// </summary>
        public int SelectedIndex
        {
            get { return _panel.SelectedIndex; }
            set { _panel.SelectedIndex = value; }
        }

        public bool Wrap
        {
            get { return _panel.Wrap; }
            set { _panel.Wrap = value; }
        }

        /// <summary>
        /// Stops any drag or throw still moving the panel.
        /// </summary>
        public void Reset()
        {
            _panel.Reset();
        }

        private void DomainValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _panel.Children.Clear();
            foreach (SpinnerItem item in _domainValues)
            {
                _panel.Children.Add(item);
            }
        }
    }
}
