/*
 * Shows a list of items in ListBoxItem containers and turns mouse input into a single selected
 * index. A left press records which item is under the pointer and starts checking pointer movement
 * on every rendered frame. The release then selects that item only if the pointer stayed within
 * MovementThreshold on both axes, so a drag is not taken as a click. The wheel moves the selection
 * one step up or down, clamped at both ends. Every change to SelectedIndex passes through one
 * routine that marks the matching container as selected, updates SelectedItem and raises
 * SelectionChanged tagged with the kind of input that caused it.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    /// <summary>
    /// An ItemsControl that displays its items with direct manipulation.
    /// </summary>
    public class DirectManipulationListSelector : ItemsControl
    {
        /// <summary>
        /// Defaults to 2 device-independent pixels and is compared separately on each axis against
        /// the pointer's offset from the press point.
        /// </summary>
        public static readonly DependencyProperty MovementThresholdProperty =
            DependencyProperty.Register("MovementThreshold", typeof(double), typeof(DirectManipulationListSelector),
                new FrameworkPropertyMetadata(2D));

        /// <summary>
        /// Written by SetSelectedIndex() from the content of the selected container; assigning it
        /// from outside does not move SelectedIndex.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(DirectManipulationListSelector));

        /// <summary>
        /// Starts at -1, meaning nothing is selected. WPF calls OnSelectedIndexChanged only when
        /// the stored value actually differs, so assigning the current index raises no
        /// SelectionChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
        DependencyProperty.Register("SelectedIndex", typeof(int), typeof(DirectManipulationListSelector),
            new FrameworkPropertyMetadata(-1, new PropertyChangedCallback(OnSelectedIndexChanged)));

        #region SelectionChanged Event
        /// <summary>
        /// Raised from SetSelectedIndex() whenever the selected container is found, carrying the
        /// new SelectedItem and the UserInputType that led to the change.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(DirectManipulationListSelector));

        public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);



        #endregion SelectionChanged Event

        #region ItemSelected Event
        /// <summary>
        /// Raised on every click that resolves to an item in Items, before the index changes,
        /// whether or not that item was already selected.
        /// </summary>
        public static readonly RoutedEvent ItemSelectedEvent = EventManager.RegisterRoutedEvent(
            "ItemSelected", RoutingStrategy.Bubble, typeof(ItemSelectedEventHandler), typeof(DirectManipulationListSelector));

        public delegate void ItemSelectedEventHandler(object sender, ItemSelectedEventArgs e);


        #endregion ItemSelected Event


        #region ItemReSelected Event


        /// <summary>
        /// Raised only when the clicked item is already at SelectedIndex, just before ItemSelected
        /// for the same click.
        /// </summary>
        public static readonly RoutedEvent ItemReSelectedEvent = EventManager.RegisterRoutedEvent(
    "ItemReSelected", RoutingStrategy.Bubble, typeof(ItemReSelectedEventHandler), typeof(DirectManipulationListSelector));

        public delegate void ItemReSelectedEventHandler(object sender, ItemReSelectedEventArgs e);

        #endregion ItemReSelected Event

        /// <summary>
        /// Pointer position at the last left press, relative to this control.
        /// </summary>
        Point _startPosition;
        /// <summary>
        /// Set true by the frame handler once the pointer leaves the threshold box, or when it
        /// leaves the control, and it stays true until the next press resets it.
        /// </summary>
        bool _moved;
        /// <summary>
        /// Item resolved at press time; it is null when the press did not land on a recognizable
        /// container, and then the release selects nothing.
        /// </summary>
        object _potentialSelectedItem;
        /// <summary>
        /// Input kind for the next SelectionChanged; it is set just before SelectedIndex is
        /// assigned and cleared to Undefined once an event has carried it.
        /// </summary>
        UserInputType _userInputType;
        /// <summary>
        /// Kept in a field so the same delegate instance is added on press and removed on release.
        /// </summary>
        private EventHandler CompositionTarget_RenderingHandler;

        public DirectManipulationListSelector()
        {

            // Preview events let this control see the press and release before child elements
            // inside the item template can handle them.
            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(DirectManipulationListSelector_MouseLeftButtonDown);
            this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(DirectManipulationListSelector_MouseLeftButtonUp);
            this.MouseWheel += new MouseWheelEventHandler(DirectManipulationListSelector_MouseWheel);

            CompositionTarget_RenderingHandler = new EventHandler(CompositionTarget_Rendering);
            this.Loaded += new RoutedEventHandler(DirectManipulationListSelector_Loaded);
            // A release outside the control never reaches it, so the movement check also stops
            // when the pointer leaves, which counts as a drag, or when the control is unloaded.
            this.MouseLeave += delegate { _moved = true; CompositionTarget.Rendering -= CompositionTarget_RenderingHandler; };
            this.Unloaded += delegate { CompositionTarget.Rendering -= CompositionTarget_RenderingHandler; };
        }

        /// <summary>
        /// Syncs container selection once loaded, since an index assigned earlier may have found no
        /// generated containers to mark.
        /// </summary>
        void DirectManipulationListSelector_Loaded(object sender, RoutedEventArgs e)
        {
            SetSelectedIndex();
        }

        void DirectManipulationListSelector_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive Delta moves toward index 0 and a negative one toward the last item. For
            // example, with 5 items at index 4, a negative Delta calls SetSelectedIndex(4), which
            // changes nothing; at index -1, a positive Delta selects 0.
            if (e.Delta > 0 && this.SelectedIndex > 0)
                SelectedIndexAdd(-1, UserInputType.MouseWheel);
            else if (e.Delta > 0)
                SetSelectedIndex(0, UserInputType.MouseWheel);
            else if (e.Delta < 0 && this.SelectedIndex < this.Items.Count - 1)
                SelectedIndexAdd(1, UserInputType.MouseWheel);
            else if (e.Delta < 0)
                SetSelectedIndex(this.Items.Count - 1, UserInputType.MouseWheel);

        }

        /// <summary>
        /// Records the input kind first so the change callback triggered by the assignment can pass
        /// it on.
        /// </summary>
        void SelectedIndexAdd(int delta, UserInputType userInputType)
        {
            _userInputType = userInputType;
            this.SelectedIndex += delta;
        }

        void SetSelectedIndex(int value, UserInputType userInputType)
        {
            _userInputType = userInputType;
            this.SelectedIndex = value;
        }

        /// <summary>
        /// Detects when the mouse button is pressed on an item, cancels other
        /// listbox behavior and prepares for future direct mouse manipulations.
        /// </summary>
        void DirectManipulationListSelector_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // When the press source is itself a ListBoxItem, that ListBoxItem is stored rather
            // than its content.
            if (IsItemItsOwnContainerOverride(e.Source))
            {
                _potentialSelectedItem = e.Source;
            }
            else
            {
                // The source was not a ListBoxItem. In this case, it is possibly
                // a DataTemplate with a Grid.Background of Transparent. The
                // the Background must be Transparent for the list box to hit
                // test correctly on empty parts of the template.

                FrameworkElement container = ItemContainerGenerator.ContainerFromItem(e.Source) as FrameworkElement;
                // The exact type comparison means a class derived from ListBoxItem does not match
                // here.
                if (container != null && container.GetType() == typeof(ListBoxItem))
                {
                    _potentialSelectedItem = ((ListBoxItem)container).Content;
                }
                else
                {
                    // Last resort: climb from the element actually hit to its templated parent.
                    // That parent is a ContentPresenter when the hit lies inside an item's
                    // DataTemplate, or a ListBoxItem when it lies in the container's own template.
                    container = ((FrameworkElement)e.OriginalSource).TemplatedParent as FrameworkElement;
                    if (container != null && container.GetType() == typeof(ContentPresenter))
                        _potentialSelectedItem = ((ContentPresenter)container).Content;
                    else if (container != null && container.GetType() == typeof(ListBoxItem))
                        _potentialSelectedItem = ((ListBoxItem)container).Content;
                    else
                        _potentialSelectedItem = null;
                }
            }

            _startPosition = Mouse.GetPosition(this);
            // The Rendering subscription that follows runs the movement check once per frame until
            // the release, the pointer's leaving or the unloading unsubscribes it.
            _moved = false;

            // Start listening for movement, once however many presses came before.
            CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
            CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
        }

        /// <summary>
        /// Detects when the mouse button is released on an item and selects it
        /// if no mouse manipulations with distance traveled were applied.
        /// </summary>
        void DirectManipulationListSelector_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A press that moved past the threshold or found no item ends here without any
            // selection event, though the Rendering handler is still removed below.
            if (!_moved && _potentialSelectedItem != null)
            {
                // An item that is not found in Items gives -1 and is ignored.
                int index = Items.IndexOf(_potentialSelectedItem);
                if (index >= 0)
                {
                    if (this.SelectedIndex == index)
                    {
                        ItemReSelectedEventArgs eventArg = new ItemReSelectedEventArgs(ItemReSelectedEvent, _potentialSelectedItem);
                        eventArg.Source = this;
                        this.RaiseEvent(eventArg);
                    }
                    // ItemSelected fires before the index changes, so its handlers still see the
                    // previous SelectedIndex. For example, clicking index 2 while index 5 is
                    // selected raises ItemSelected with 5 still current, then SelectionChanged.
                    ItemSelectedEventArgs args = new ItemSelectedEventArgs(ItemSelectedEvent, _potentialSelectedItem);
                    args.Source = this;
                    this.RaiseEvent(args);
                    
                    // When index already equals SelectedIndex this assignment changes nothing, so
                    // a repeat click yields ItemReSelected and ItemSelected but no
                    // SelectionChanged.
                    SetSelectedIndex(index,UserInputType.MouseLeftButtonUp);
                }
            }

           
            // Stop listening for movement.
            CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
        }

        /// <summary>
        /// Every generated wrapper is a ListBoxItem, which the exact type checks in the press
        /// handler and in SetSelectedIndex() rely on.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListBoxItem;
        }

        /// <summary>
        /// Returns the movement threshold in effect on the element. The
        /// movement threshold is the maximum distance the user can move
        /// their mouse while their button is down for the mouse up event
        /// to still be considered a click.
        /// </summary>
        public double MovementThreshold
        {
            get { return ((double)(base.GetValue(MovementThresholdProperty))); }
            set { SetValue(MovementThresholdProperty, value); }
        }


        /// <summary>
        /// Detects when the mouse has moved far enough to consider the
        /// manipulation a drag instead of a click.
        /// </summary>
        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Example: a press at (10,10) with the pointer now at (13,11) gives a delta of
            // (-3,-1); since 3 > 2 with the default threshold, the press is treated as a drag.
            Point currentPosition = Mouse.GetPosition(this);
            Vector delta = _startPosition - currentPosition;
            if ((Math.Abs(delta.X) > MovementThreshold ||
                 Math.Abs(delta.Y) > MovementThreshold))
            {
                _moved = true;
            }
        }

        /// <summary>
        /// Provides access to the currently selected item.
        /// </summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }

        }

        /// <summary>
        /// Provides access to the currently selected index.
        /// </summary>
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Delegates to the instance routine that re-marks containers and raises SelectionChanged.
        /// </summary>
        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            (d as DirectManipulationListSelector).SetSelectedIndex();


        }

        /// <summary>
        /// Linear scan comparing with ==, which on object is reference equality; returns -1 for an
        /// empty list or an item that is not present.
        /// </summary>
        public int IndexOf(object Item)
        {
            bool searchCompleted = false;
            int i = 0;
            while (!searchCompleted && i < Items.Count)
            {
                if (Items[i] == Item)
                    return i;
                else
                {
                    i = i + 1;

                }

            }
            return -1;
        }

        /// <summary>
        /// Visits every index, but ContainerFromIndex gives null for containers not yet generated,
        /// and those are skipped. If the selected index has no container, or SelectedIndex is -1 or
        /// past the end, the other containers are still deselected but no SelectedItem update and
        /// no event happen.
        /// </summary>
        private void SetSelectedIndex()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                ListBoxItem container = ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (container != null)
                {
                    if (i == SelectedIndex)
                    {
                        SelectedItem = container.Content;
                        container.IsSelected = true;
                        SelectionChangedEventArgs args = new SelectionChangedEventArgs(SelectionChangedEvent, SelectedItem, _userInputType);
                        // Cleared after use so a later programmatic change reports Undefined
                        // rather than stale mouse or wheel input.
                        _userInputType = UserInputType.Undefined;
                        args.Source = this;
                        RaiseEvent(args);
                    }
                    else
                    {
                        if (container.IsSelected)
                            container.IsSelected = false;

                    }
                }
            }
        }

        #region SelectionChanged Event
        /// <summary>
        /// Occurs when the selection state of the DirectManipulationListSelector has changed.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        public event ItemSelectedEventHandler ItemSelected
        {
            add { AddHandler(ItemSelectedEvent, value); }
            remove { RemoveHandler(ItemSelectedEvent, value); }
        }

        public event ItemReSelectedEventHandler ItemReSelected
        {
            add { AddHandler(ItemReSelectedEvent, value); }
            remove { RemoveHandler(ItemReSelectedEvent, value); }
        }



        /// <summary>
        /// Depends on the template naming its items panel "ItemHolder" and on that panel
        /// implementing IDirectManipulationPanel; otherwise the call does nothing. ScrollToBottom
        /// works the same way.
        /// </summary>
        public void ScrollToTop()
        {
            IDirectManipulationPanel panel = this.GetTemplateChild("ItemHolder") as IDirectManipulationPanel;
            if (panel == null)
                return;

            panel.ScrollToTop();
        }

        public void ScrollToBottom()
        {
            IDirectManipulationPanel panel = this.GetTemplateChild("ItemHolder") as IDirectManipulationPanel;
            if (panel == null)
                return;

            panel.ScrollToBottom();
        }
        #endregion // SelectionChanged Event

    }

    /// <summary>
    /// Message is overridden to a fixed text stating that ItemsPanel must implement
    /// IDirectManipulationPanel.
    /// </summary>
    public class InvalidItemsPanelTypeException : Exception
    {
        public override string Message
        {
            get
            {
                return "ItemsPanel must implement IDirectManipulationPanel.";
            }
        }
    }
}
