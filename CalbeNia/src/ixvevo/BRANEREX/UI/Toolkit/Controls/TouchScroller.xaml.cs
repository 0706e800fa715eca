/*
 * Lays its children out in one horizontal row of fixed-size slots and animates them under the
 * mouse. MeasureOverride works out the centre offset and seeds each child's current and target
 * position attached properties. Mouse handlers move the targets, and a per-frame
 * CompositionTarget.Rendering handler eases each current position toward its target, which
 * ArrangeOverride then uses to place the child. When there are enough children to scroll, a child
 * that slides past the left edge is moved from one end of the collection to the other so the row
 * wraps. On release the row is either thrown by a number of slots taken from the drag speed, or
 * the clicked child is centred and a launch may start. Several public methods cast every child to
 * InfoViewContainer, so those calls expect only that child type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    /// <summary>
    /// A panel that lays its children out horizontally and responds to mouse movements
    /// to give a touch scrolling experience.
    /// </summary>
    public class TouchScroller : Panel
    {


        /// <summary>
        /// The property key for the panel's children layout location.
        /// This is written to by the panel. The location it moves towards
        /// is held in ChildTargetLocation.
        /// </summary>
        static readonly DependencyProperty ChildLocationProperty =
            DependencyProperty.RegisterAttached("ChildLocation", typeof(Point), typeof(TouchScroller),
            new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsParentArrange)
            );

        /// <summary>
        /// Position that the per-frame update eases ChildLocation toward. It has no metadata, so
        /// changing it triggers no layout by itself; the panel redraws only when the eased
        /// ChildLocation changes, because that property is marked AffectsParentArrange.
        /// </summary>
        static readonly DependencyProperty ChildTargetLocationProperty =
            DependencyProperty.RegisterAttached("ChildTargetLocation", typeof(Point), typeof(TouchScroller));


        /// <summary>
        /// Identifies the <see cref="ChildSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ChildSizeProperty =
            DependencyProperty.Register("ChildSize", typeof(Size), typeof(TouchScroller),
            new FrameworkPropertyMetadata(new Size(200, 200), FrameworkPropertyMetadataOptions.AffectsMeasure, OnSizeChanged));

        /// <summary>
        /// Identifies the <see cref="VerticalTearOffThreshold"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VerticalTearOffThresholdProperty =
            DependencyProperty.Register("VerticalTearOffThreshold", typeof(double), typeof(TouchScroller),
            new FrameworkPropertyMetadata(400.0));

        /// <summary>
        /// Absolute vertical drag distance at which the touched child starts following the pointer
        /// up or down. Once reached, _verticalThresholdMet keeps the child following for the rest
        /// of the drag, even if the distance drops back below this value.
        /// </summary>
        public static readonly DependencyProperty ShowVerticalMotionThresholdProperty =
            DependencyProperty.Register("ShowVerticalMotionThreshold", typeof(double), typeof(TouchScroller),
            new FrameworkPropertyMetadata(200.0));

        /// <summary>
        /// When false, the mouse-move handler forces every child's target Y to 0, so vertical drags
        /// have no visible effect.
        /// </summary>
        public static readonly DependencyProperty RespondToVerticalMotionProperty =
            DependencyProperty.Register("RespondToVerticalMotion", typeof(bool), typeof(TouchScroller),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gates InitiateLaunchSequence when a click without movement lands on an
        /// InfoViewContainer.
        /// </summary>
        public static readonly DependencyProperty RespondToLaunchRequestsProperty =
            DependencyProperty.Register("RespondToLaunchRequests", typeof(bool), typeof(TouchScroller),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="Inertia"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InertiaProperty =
            DependencyProperty.Register("Inertia", typeof(double), typeof(TouchScroller),
            new FrameworkPropertyMetadata(0.95));

        /// <summary>
        /// Identifies the <see cref="ThrownInertia"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ThrownInertiaProperty =
            DependencyProperty.Register("ThrownInertia", typeof(double), typeof(TouchScroller),
            new FrameworkPropertyMetadata(0.1));


        /// <summary>
        /// Identifies the <see cref="CenterUponSelection"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CenterUponSelectionProperty =
            DependencyProperty.Register("CenterUponSelection", typeof(bool), typeof(TouchScroller),
            new FrameworkPropertyMetadata(true));

        public int MinimumNumberOfItems { get { return _minimumNumberOfItems; } set { _minimumNumberOfItems = value; } }

        /// <summary>
        /// Gets or sets whether or not the scroller responds to input events (Mouse clicks)
        /// </summary>
        public bool RespondToInput { get { return _respondToInput; } set { _respondToInput = value; } }

        /// <summary>
        /// Gets whether or not the scroller is still in motion due to inertia.
        /// </summary>
        public bool IsScrolling { get { return _isScrolling; } }

        /// <summary>
        /// Raised by InitiateLaunchSequence with the clicked item as the source, before the launch
        /// states are assigned. Direct routing means only handlers on this panel receive it.
        /// </summary>
        public static readonly RoutedEvent PreLaunchEvent =
            EventManager.RegisterRoutedEvent("PreLaunch", RoutingStrategy.Direct,
            typeof(RoutedEventHandler), typeof(TouchScroller));

        /// <summary>
        /// Raised from the render handler once the frame countdown armed by ReadyForLaunch has run
        /// out.
        /// </summary>
        public static readonly RoutedEvent LaunchEvent =
            EventManager.RegisterRoutedEvent("Launch", RoutingStrategy.Direct,
            typeof(RoutedEventHandler), typeof(TouchScroller));

        /// <summary>
        /// Raised from the render handler once the frame countdown armed by ReturnFromLaunch has
        /// run out.
        /// </summary>
        public static readonly RoutedEvent ReturnedFromLaunchEvent =
            EventManager.RegisterRoutedEvent("ReturnedFromLaunch", RoutingStrategy.Direct,
            typeof(RoutedEventHandler), typeof(TouchScroller));

        


        private double _maxVerticalDistance = 200;
        /// <summary>
        /// Set by MeasureOverride. It is true when the child count is at least the visible slot
        /// count plus two. It enables free dragging, thrown scrolling and wraparound recycling.
        /// When false, the row is laid out centred and drags are limited.
        /// </summary>
        private bool _allowScrolling;
        private double _nonScrollingHorizontalDistanceTraveled;
        /// <summary>
        /// Set true after a fast release and false after a slow one. When true, the next mouse down
        /// zeroes _nonScrollingHorizontalDistanceTraveled.
        /// </summary>
        private bool _resetNonScrollingTravelDistance = false;
        /// <summary>
        /// X at which a child's left edge centres it in _visibleWidth. For example, a width of 1000
        /// and a ChildSize width of 200 gives 400. The even-count non-scrolling layout adds half a
        /// child width to this.
        /// </summary>
        private double _centerOffset;
        /// <summary>
        /// Taken from the application's main window width rather than from the size offered to
        /// MeasureOverride.
        /// </summary>
        private double _visibleWidth;
        /// <summary>
        /// Last pointer position relative to the panel. Every drag delta is measured from it.
        /// </summary>
        private Point _previousLoc;
        /// <summary>
        /// Fraction of the remaining distance to its target that each child covers per frame. It is
        /// set to Inertia during a drag and to ThrownInertia, or a fraction of it, after release or
        /// programmatic moves.
        /// </summary>
        private double _currentInertia = 0;
        /// <summary>
        /// Vertical drag distance summed since the last mouse down. It only affects _itemOver.
        /// </summary>
        private double _verticalDistanceTraveled = 0;
        private bool _verticalThresholdMet = false;

        /// <summary>
        /// Element the press started on, taken from e.Source. It is the only child whose target Y
        /// follows vertical drag. It is cleared on every mouse up.
        /// </summary>
        private UIElement _itemOver;

        /// <summary>
        /// Sum of horizontal drag deltas. The render loop decays it every frame, so at release it
        /// reflects recent motion rather than total distance. Its sign and size decide whether and
        /// how far the row is thrown.
        /// </summary>
        private double _speed;
        /// <summary>
        /// The decay keeps 10% of the speed each frame, for example 100 to 10 to 1 to 0.1. The next
        /// frame finds the speed no longer above 0.1 and sets it to 0.
        /// </summary>
        private double _speedFalloff = .9;
        /// <summary>
        /// Scales speed divided by visible width into a number of slots to throw.
        /// </summary>
        private double _speedModifier = 75;
        private int _numVisibleItems;
        /// <summary>
        /// Scrolling needs two children beyond those that fit, so there is one spare slot on each
        /// side for wrapping.
        /// </summary>
        private int _numItemsForScrolling;
        /// <summary>
        /// Index of the child placed at _centerOffset. With width 1000 and children 200 wide,
        /// Math.Round(2.5) rounds to even and gives 2.
        /// </summary>
        private int _centerItem = 0;
        /// <summary>
        /// Loop index shared by several methods. Each method resets it before its own loop, so no
        /// value carries between calls.
        /// </summary>
        private int _childCounter = 0;
        /// <summary>
        /// Set once the accumulated |_speed| exceeds 10 during a press. On release it separates a
        /// drag from a click.
        /// </summary>
        private bool _mouseMoved = false;
        /// <summary>
        /// True when a mouse down caught the row still moving toward its targets. The following
        /// release then neither launches nor centres.
        /// </summary>
        private bool _stoppedWhileScrolling = false;


        public TouchScroller()
        {
            // The delegate is created once and stored so that the identical instance can be added
            // on Loaded and removed on Unloaded.
            CompositionTarget_RenderingHandler = new EventHandler(CompositionTarget_Rendering);
            
            // Children slid outside the panel, such as the spare slot on each side, are clipped
            // from view.
            this.ClipToBounds = true;
            this.Focusable = true;
            this.Loaded += new RoutedEventHandler(TouchScroller_Loaded);

            this.Unloaded += new RoutedEventHandler(TouchScroller_Unloaded);

            this.MouseMove += new MouseEventHandler(TouchScroller_MouseMove);
            this.MouseDown += new MouseButtonEventHandler(TouchScroller_MouseDown);
            this.MouseUp += new MouseButtonEventHandler(TouchScroller_MouseUp);
            this.MouseLeave += new MouseEventHandler(TouchScroller_MouseLeave);
            this.MouseEnter += new MouseEventHandler(TouchScroller_MouseEnter);
        }

        void TouchScroller_Loaded(object sender, RoutedEventArgs e)
        {
            _currentInertia = Inertia;
            // A transparent background makes the whole panel hit-testable, so presses in gaps
            // between children still reach these handlers.
            this.Background = Brushes.Transparent;

            // Starts the per-frame animation. The subscription lasts until Unloaded.
            CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
         }

        private void TouchScroller_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes the per-frame handler from the static event so that an unloaded panel stops
            // animating.
            CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
        }

        private int _currentWaitAmount = 0;
        private int _currentWaitCount = 0;
        private int _launchWaitAmount = 65;
        private int _returnWaitAmount = 30;
        /// <summary>
        /// null means no countdown is running, true means counting down to Launch, and false means
        /// counting down to ReturnedFromLaunch. Counts are in rendered frames.
        /// </summary>
        private bool? _waitingOnLaunch = null;

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Positions are eased on every frame, whether or not a countdown is running.
            UpdateElementPositions();
            if (_waitingOnLaunch != null)
            {
                    // The count starts at 0 and must exceed the amount. With the launch amount of
                    // 65, the event fires on the 67th frame after arming.
                    if (_currentWaitCount > _currentWaitAmount)
                    {
                        if ((bool)_waitingOnLaunch == true)
                        {
                            RaiseEvent(new RoutedEventArgs(LaunchEvent, this));
                        }
                        else
                        {
                            RaiseEvent(new RoutedEventArgs(ReturnedFromLaunchEvent, this));
                        }
                        // Clearing the flag makes each arming raise exactly one event.
                        _waitingOnLaunch = null;
                    }
                    else
                    {
                        _currentWaitCount++;
                    }
            }
        }

        /// <summary>
        /// Captures the movements of the mouse to create the touch scrolling effect...
        /// </summary>
        void TouchScroller_MouseMove(object sender, MouseEventArgs e)
        {


            // Tracking happens only while the left button is held and input is enabled.
            // _previousLoc is refreshed only here and on press or enter, so button-up movement
            // never counts as a drag.
            if (e.LeftButton == MouseButtonState.Pressed && RespondToInput)
            {
                _speed += e.GetPosition(this).X - _previousLoc.X;
                _verticalDistanceTraveled += e.GetPosition(this).Y - _previousLoc.Y;

                // Beyond 10 pixels of accumulated horizontal motion, the press counts as a drag
                // and not a click.
                if (Math.Abs(_speed) > 10)
                {
                    _mouseMoved = true;
                }

                // In scrolling mode, every target moves by the full delta with no bounds, because
                // wraparound in UpdateElementPositions keeps the row filled.
                if (_allowScrolling)
                {
                    foreach (UIElement child in InternalChildren)
                    {
                        Point p = (Point)child.GetValue(ChildTargetLocationProperty);
                        p.X += e.GetPosition(this).X - _previousLoc.X;

                        if (RespondToVerticalMotion)
                        {
                            if (child == _itemOver)
                            {
                                // The vertical path works as follows, using the default thresholds
                                // of 200 and 400. A drag of 150 keeps Y at 0. A drag of 250 sets Y
                                // to 250 and marks the threshold as met, after which 150 still
                                // gives Y of 150. A drag of 450 snaps Y back to 0.
                                if (Math.Abs(_verticalDistanceTraveled) >= ShowVerticalMotionThreshold || _verticalThresholdMet)
                                {
                                    if (Math.Abs(_verticalDistanceTraveled) < VerticalTearOffThreshold)
                                    {
                                        _verticalThresholdMet = true;
                                        p.Y = _verticalDistanceTraveled;
                                    }
                                    else
                                    {
                                        p.Y = 0;
                                    }
                                }
                                else
                                {
                                    p.Y = 0;
                                }
                            }
                            else
                            {
                                p.Y = 0;
                            }
                        }
                        else
                        {
                            p.Y = 0;
                        }
                        child.SetValue(ChildTargetLocationProperty, p);
                    }
                }
                else if (InternalChildren.Count > 0)
                {
                    Point firstP = (Point)InternalChildren[0].GetValue(ChildTargetLocationProperty);
                    firstP.X += e.GetPosition(this).X - _previousLoc.X;

                    Point lastP = (Point)InternalChildren[InternalChildren.Count - 1].GetValue(ChildTargetLocationProperty);
                    lastP.X += e.GetPosition(this).X - _previousLoc.X;

                    if (firstP.X < _centerOffset - ChildSize.Width * .5 && lastP.X > _centerOffset - ChildSize.Width * .5)
                    {
                        foreach (UIElement child in InternalChildren)
                        {

                            Point p = (Point)child.GetValue(ChildTargetLocationProperty);
                            p.X += e.GetPosition(this).X - _previousLoc.X;

                            child.SetValue(ChildTargetLocationProperty, p);
                        }
                    }
                }

                // Updated after the loop, because every delta above must be measured from the
                // previous event's position.
                _previousLoc = e.GetPosition(this);
            }
        }

        void TouchScroller_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the first child's X is compared to tell whether the row is still moving. With
            // no children, both points stay at (0,0), the distance is 0 and the row is treated as
            // stopped.
            double distanceFromDesiredSpot = 0;
            Point childLocation = new Point();
            Point childTargetLocation = new Point();
            if (InternalChildren.Count > 0)
            {
                childLocation = (Point)InternalChildren[0].GetValue(ChildLocationProperty);
                childTargetLocation = (Point)InternalChildren[0].GetValue(ChildTargetLocationProperty);
            }
            distanceFromDesiredSpot = childLocation.X - childTargetLocation.X;
            if (Math.Abs(distanceFromDesiredSpot) > 0)
            {
                _stoppedWhileScrolling = true;

                // Pinning every target to the current location stops a running animation exactly
                // where the press caught it.
                foreach (UIElement child in InternalChildren)
                {
                    Point p = (Point)child.GetValue(ChildLocationProperty);

                    child.SetValue(ChildTargetLocationProperty, p);
                }
            }
            else
            {
                _stoppedWhileScrolling = false;
            }

            // Each press starts from zero speed, with the drag inertia, so children follow the
            // pointer closely.
            _speed = 0;
            _itemOver = e.Source as UIElement;
            _currentInertia = Inertia;

            _mouseMoved = false;
            if (_resetNonScrollingTravelDistance)
            {
                _nonScrollingHorizontalDistanceTraveled = 0;
            }
            // This anchors the first drag delta at the press point rather than at the previous
            // gesture's end.
            _previousLoc = e.GetPosition(this);
            _verticalDistanceTraveled = 0;
            _verticalThresholdMet = false;

        }

        void TouchScroller_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Snaps the pressed item's target Y back to 0 so a vertically pulled item returns to
            // the row. Any exception here is ignored, for example when _itemOver is null or has no
            // local target value, and the finally block always clears _itemOver.
            try
            {
                Point p = (Point)_itemOver.ReadLocalValue(ChildTargetLocationProperty);
                p.Y = 0;
                _itemOver.SetValue(ChildTargetLocationProperty, p);
            }
            catch (Exception)
            {
            }
            finally
            {
                _itemOver = null;
            }

            if (_mouseMoved)
            {
                if (_allowScrolling)
                {
                    // After a drag, children ease with ThrownInertia, even when the release is too
                    // slow to throw.
                    _currentInertia = ThrownInertia;

                    // Because _speed decays every frame, pausing before release can drop it below
                    // 10, and then no throw happens.
                    if (Math.Abs(_speed) >= 10)
                    {
                        _resetNonScrollingTravelDistance = true;
                        _isScrolling = true;
                        int numItems = 0;
                        // Slots are calculated as speed divided by visible width times 75, capped
                        // at 1.5 times the child count and truncated toward zero. A speed of 40 at
                        // width 1000 gives 3 slots. A speed of 10 gives 0.75, which truncates to 0
                        // and is then raised to 1 so any throw moves at least one slot.
                        numItems = (int)(Math.Sign(_speed) * Math.Min(Math.Abs(_speed) / _visibleWidth * _speedModifier, InternalChildren.Count * 1.5));
                        if (numItems == 0)
                        {
                            numItems = Math.Sign(_speed);
                        }

                        // With 3 slots of width 200, moveAmount is -600 and targets below end up
                        // 600 to the right, so a rightward drag throws the row right.
                        double moveAmount = -(numItems * ChildSize.Width);

                        // Targets are rebuilt on the slot grid around _centerItem, so any partial
                        // drag offset is dropped and the row lands on whole slots. The centre-item
                        // branch gives the same value as the general formula with a zero index
                        // difference.
                        _childCounter = 0;
                        foreach (UIElement child in InternalChildren)
                        {
                            if (_childCounter == _centerItem)
                            {
                                child.SetValue(ChildTargetLocationProperty, new Point(_centerOffset - moveAmount, 0));
                            }
                            else
                            {
                                child.SetValue(ChildTargetLocationProperty, new Point((_childCounter - _centerItem) * ChildSize.Width + _centerOffset - moveAmount, 0));
                            }
                            _childCounter++;
                        }
                    }
                    else
                    {
                        _resetNonScrollingTravelDistance = false;
                    }
                }
                else
                {
                    // Without scrolling, a fast release snaps the row back to its centred grid. A
                    // slow release leaves the targets where the drag left them.
                    _currentInertia = ThrownInertia;
                    if (Math.Abs(_speed) >= 10)
                    {
                        _resetNonScrollingTravelDistance = true;
                        _childCounter = 0;
                        foreach (UIElement child in InternalChildren)
                        {
                            if (_childCounter == _centerItem)
                            {
                                child.SetValue(ChildTargetLocationProperty, new Point(_centerOffset, 0));
                            }
                            else 
                            {
                                child.SetValue(ChildTargetLocationProperty, new Point((_childCounter - _centerItem) * ChildSize.Width + _centerOffset, 0));
                            }
                            _childCounter++;
                        }
                    }
                    else
                    {
                        _resetNonScrollingTravelDistance = false;
                    }
                }
            }
            else
            {
                // A click with no movement acts only when it did not merely stop a moving row.
                if (RespondToInput && !_stoppedWhileScrolling)
                {
                    try
                    {
                        if (RespondToLaunchRequests && e.Source is InfoViewContainer)
                        {
                            InitiateLaunchSequence(e.Source as InfoViewContainer);
                        }
                        if (CenterUponSelection)
                        {
                            // Centring shifts every target by the clicked child's distance from
                            // centre, easing at 0.8 times ThrownInertia. For example, a source at
                            // 600 with an offset of 400 moves every target 200 left. The
                            // even-count non-scrolling layout is shifted a further half child
                            // width. Exceptions, such as a source with no local ChildLocation, are
                            // ignored.
                            _currentInertia = ThrownInertia * .8;
                            double sourceLocation = ((Point)((UIElement)e.Source).ReadLocalValue(ChildLocationProperty)).X;

                            foreach (UIElement child in InternalChildren)
                            {

                                Point p = (Point)child.GetValue(ChildTargetLocationProperty);
                                if (!_allowScrolling && InternalChildren.Count % 2 == 0)
                                {
                                    p.X -= (sourceLocation - _centerOffset + (ChildSize.Width * .5));
                                }
                                else
                                {
                                    p.X -= (sourceLocation - _centerOffset);
                                }
                                child.SetValue(ChildTargetLocationProperty, p);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Reset after every release, so the next gesture starts clean even when no press
            // follows, as with mouse enter.
            _mouseMoved = false;
            _speed = 0;
        }

        void TouchScroller_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the panel is handled as a release with null arguments, so a drag that exits
            // the panel ends like a normal mouse up.
            TouchScroller_MouseUp(sender, null);
        }

        void TouchScroller_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering with the button already held resumes tracking like a press. Unlike a press,
            // it neither freezes a moving row nor resets the vertical drag state.
            if (e.LeftButton == MouseButtonState.Pressed && RespondToInput)
            {
                _mouseMoved = false;
                _speed = 0;
                _itemOver = e.Source as UIElement;
                _currentInertia = Inertia;
                _previousLoc = e.GetPosition(this);
            }
        }

        private void InitiateLaunchSequence(InfoViewContainer ItemLaunched)
        {
            // PreLaunch is raised before any state changes. Then the clicked item is marked
            // Launching and every other child is marked Receding.
            RaiseEvent(new RoutedEventArgs(PreLaunchEvent, ItemLaunched));

            foreach (InfoViewContainer child in InternalChildren)
            {
                if (child == ItemLaunched)
                {
                    child.LaunchState = InfoViewContainer.LaunchStates.Launching;
                }
                else
                {
                    child.LaunchState = InfoViewContainer.LaunchStates.Receding;
                }
            }
            
        }



        #region Layout Stuffz...

        /// <summary>
        /// Gets or sets the child panel item size.
        /// </summary>
        public Size ChildSize
        {
            get { return (Size)GetValue(ChildSizeProperty); }
            set { SetValue(ChildSizeProperty, value); }
        }

        /// <summary>
        /// Called when the ChildSize property is changed.
        /// </summary>
        /// <remarks>
        /// Clears the target location of every child so that the next measure
        /// pass lays them out again with the new size.
        /// </remarks>
        static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisPanel = d as TouchScroller;
            // Only the targets are cleared and the current locations are kept. After the
            // re-measure caused by AffectsMeasure seeds new slots, children ease from their old
            // places to the new ones.
            foreach (UIElement child in thisPanel.InternalChildren)
            {
                child.SetValue(ChildTargetLocationProperty, DependencyProperty.UnsetValue);
            }                 
        }

        /// <summary>
        /// Measures the size required to arrange content.
        /// </summary>
        /// <param name="availableSize">Size available to this panel.</param>
        /// <returns>The size that this Panel determines it needs during layout, based on its calculations of child object allocated sizes.</returns>
        /// <remarks>
        /// The sizing of this panel is based entirely on finding a "sane" Size to present to the children
        /// allowing them to determine their sizes.
        /// </remarks>
        protected override Size MeasureOverride(Size availableSize)
        {
            // For example, with a main window 1000 wide and children 200 wide: the offset is 400,
            // 5 children are visible, scrolling needs 7 and the centre item is 2. Child i then
            // sits at (i - 2) * 200 + 400, so child 0 is at 0 and child 4 at 800.
            _allowScrolling = true;

            _visibleWidth = Application.Current.MainWindow.Width;
            _centerOffset = _visibleWidth * .5 - ChildSize.Width * .5;
            _numVisibleItems = (int)(_visibleWidth / ChildSize.Width);
            _numItemsForScrolling = _numVisibleItems + 2;
            _centerItem = (int)Math.Round(((_visibleWidth / ChildSize.Width) * .5));
            _childCounter = 0;
            if (_numItemsForScrolling <= InternalChildren.Count)
            {
                foreach (UIElement child in InternalChildren)
                {
                    if (_childCounter == _centerItem)
                    {
                        // Only unset values are seeded, so positions set by dragging or animation
                        // survive later measure passes.
                        if (child.ReadLocalValue(ChildLocationProperty) == DependencyProperty.UnsetValue)
                        {
                            child.SetValue(ChildLocationProperty, new Point(_centerOffset, 0));
                        }
                        if (child.ReadLocalValue(ChildTargetLocationProperty) == DependencyProperty.UnsetValue)
                        {
                            child.SetValue(ChildTargetLocationProperty, new Point(_centerOffset, 0));
                        }
                    }
                    else
                    {
                        if (child.ReadLocalValue(ChildLocationProperty) == DependencyProperty.UnsetValue)
                        {
                            child.SetValue(ChildLocationProperty, new Point((_childCounter - _centerItem) * ChildSize.Width + _centerOffset, 0));
                        }
                        if (child.ReadLocalValue(ChildTargetLocationProperty) == DependencyProperty.UnsetValue)
                        {
                            child.SetValue(ChildTargetLocationProperty, new Point((_childCounter - _centerItem) * ChildSize.Width + _centerOffset, 0));
                        }
                    }

                    child.Measure(ChildSize);
                    _childCounter++;
                }
            }
            else
            {
                // With too few children to scroll, the middle child by integer division is
                // centred. With an even count, the offset moves half a child right. For example, 4
                // children at width 1000 land at 100, 300, 500 and 700, spanning 100 to 900
                // symmetrically.
                _allowScrolling = false;
                _centerItem = InternalChildren.Count / 2;
                if (InternalChildren.Count % 2 == 0)
                {
                    _centerOffset = _centerOffset + ChildSize.Width * .5;
                }
                foreach (UIElement child in InternalChildren)
                {
                    if (_childCounter == _centerItem)
                    {
                        if (child.ReadLocalValue(ChildLocationProperty) == DependencyProperty.UnsetValue)
                        {
                            child.SetValue(ChildLocationProperty, new Point(_centerOffset, 0));
                        }
                        if (child.ReadLocalValue(ChildTargetLocationProperty) == DependencyProperty.UnsetValue)
                        {
                            child.SetValue(ChildTargetLocationProperty, new Point(_centerOffset, 0));
                        }
                    }
                    else
                    {
                        if (child.ReadLocalValue(ChildLocationProperty) == DependencyProperty.UnsetValue)
                        {
                            child.SetValue(ChildLocationProperty, new Point((_childCounter - _centerItem) * ChildSize.Width + _centerOffset, 0));
                        }
                        if (child.ReadLocalValue(ChildTargetLocationProperty) == DependencyProperty.UnsetValue)
                        {
                            child.SetValue(ChildTargetLocationProperty, new Point((_childCounter - _centerItem) * ChildSize.Width + _centerOffset, 0));
                        }
                    }
                    child.Measure(ChildSize);
                    _childCounter++;
                }
            }

            // The desired size is always the main window width by one child's height, whatever
            // size is offered.
            return new Size(_visibleWidth, ChildSize.Height);  
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                // Each child is placed at its eased location in a ChildSize box. This relies on
                // MeasureOverride having given every child a local ChildLocation.
                child.Arrange(new Rect((Point)child.ReadLocalValue(ChildLocationProperty), ChildSize));
            }

            return finalSize; 
        }

        private bool _isScrolling = false;

        /// <summary>
        /// Each frame moves a child's X by _currentInertia of its remaining distance. For example,
        /// at 0.95 a child 100 away is 5 away after one frame, while at 0.1 it goes from 100 to 90
        /// to 81. Within 0.5 it snaps to the target, and any snapping child clears _isScrolling.
        /// </summary>
        private void UpdateElementPositions()
        {
            bool? leavingLeftBound = null;
            _childCounter = 0;
            foreach (UIElement child in InternalChildren)
            {
                Point p = (Point)child.GetValue(ChildLocationProperty);
                Point targetPoint = (Point)child.GetValue(ChildTargetLocationProperty);
                double changeX = p.X - targetPoint.X;
                double changeY = p.Y - targetPoint.Y;

                if (Math.Abs(changeX) > .5)
                {
                    p.X = p.X - (changeX  * _currentInertia);
                    // Only the first child's eased X decides wrapping. At or below
                    // -ChildSize.Width it has fully left the view on the left. Above 0 it leaves a
                    // gap at the left edge.
                    if (_childCounter == 0)
                    {
                        if (p.X <= -ChildSize.Width && _allowScrolling)
                        {
                            leavingLeftBound = false;
                        }
                        else if (p.X > 0 && _allowScrolling)
                        {
                            leavingLeftBound = true;
                        }
                    }
                }
                else
                {
                    _isScrolling = false;
                    p.X = targetPoint.X;
                }

                if (Math.Abs(changeY) > .5)
                {
                    // Vertical easing always uses Inertia, not _currentInertia, so pulled items
                    // spring back at drag speed even during a throw.
                    p.Y = p.Y - (changeY * Inertia);
                }

                child.SetValue(ChildLocationProperty, p);
                _childCounter++;
            }

            // A gap opens on the left, so the last child moves to the front, one spacing left of
            // the current first child. For example, with the first two at 10 and 210, it lands at
            // -190, and its target is shifted the same way. Scrolling implies at least two
            // children, so indexes 0 and 1 exist.
            if (leavingLeftBound != null && leavingLeftBound == true)
            {
                double loc1 = ((Point)InternalChildren[0].ReadLocalValue(ChildLocationProperty)).X;
                double loc2 = ((Point)InternalChildren[1].ReadLocalValue(ChildLocationProperty)).X;
                double target1 = ((Point)InternalChildren[0].ReadLocalValue(ChildTargetLocationProperty)).X;
                double target2 = ((Point)InternalChildren[1].ReadLocalValue(ChildTargetLocationProperty)).X;
                
                // determine what loc and target will be
                
                double newLoc = loc1 - (loc2 - loc1);
                double newTarget = target1 - (target2 - target1);

                // then move it out of view
                UIElement placeholder = InternalChildren[InternalChildren.Count - 1];
                InternalChildren.Remove(placeholder);

                placeholder.SetValue(ChildLocationProperty, new Point(newLoc, 0));
                placeholder.SetValue(ChildTargetLocationProperty, new Point(newTarget, 0));
                InternalChildren.Insert(0, placeholder);
            }
            else if(leavingLeftBound != null && leavingLeftBound == false)
            {
                // The first child has fully left on the left, so it moves to the end, one spacing
                // right of the current last child. For example, with the last two at 1000 and
                // 1200, it lands at 1400.
                double loc1 = ((Point)InternalChildren[InternalChildren.Count - 1].ReadLocalValue(ChildLocationProperty)).X;
                double loc2 = ((Point)InternalChildren[InternalChildren.Count - 2].ReadLocalValue(ChildLocationProperty)).X;
                double target1 = ((Point)InternalChildren[InternalChildren.Count - 1].ReadLocalValue(ChildTargetLocationProperty)).X;
                double target2 = ((Point)InternalChildren[InternalChildren.Count - 2].ReadLocalValue(ChildTargetLocationProperty)).X;

                // determine what loc and target will be

                double newLoc = loc1 - (loc2 - loc1);
                double newTarget = target1 - (target2 - target1);

                // then move it out of view
                UIElement placeholder = InternalChildren[0];
                InternalChildren.Remove(placeholder);

                placeholder.SetValue(ChildLocationProperty, new Point(newLoc, 0));
                placeholder.SetValue(ChildTargetLocationProperty, new Point(newTarget, 0));
                InternalChildren.Add(placeholder);
            }

            if (Math.Abs(_speed) > .1)
            {
                // Speed is decayed here, once per frame, so _speed at release measures only the
                // most recent movement.
                _speed -= _speed * _speedFalloff;
            }
            else
            {
                _speed = 0;
            }
        }


        /// <summary>
        /// Removes an item from the scroller
        /// </summary>
        /// <param name="ItemToRemove">The item to remove.</param>
        public void RemoveItem(UIElement ItemToRemove)
        {
            // Every target is cleared so that layout can re-seed the grid without the removed
            // item. Current locations stay, so the remaining children ease into place.
            // OriginalIndex values above the removed item's drop by one to stay contiguous.
            _currentInertia = ThrownInertia;
            foreach (InfoViewContainer child in InternalChildren)
            {
                child.SetValue(ChildTargetLocationProperty, DependencyProperty.UnsetValue);
                if (child.OriginalIndex > ((InfoViewContainer)ItemToRemove).OriginalIndex)
                {
                    child.OriginalIndex -= 1;
                }
            }

           
            InternalChildren.Remove(ItemToRemove);
        }

        public void InsertItem(int Index, UIElement ItemToInsert)
        {
            // Inertia at 0.2 gives 0.19 with the default, a slower glide as children make room.
            _currentInertia = Inertia * .2;

            // The new item takes the OriginalIndex of the child currently at Index, or Index
            // itself when appending. For example, inserting where OriginalIndex 2 sits gives the
            // new item 2, and the later loop moves the old 2, 3 and onward to 3, 4 and onward.
            if (InternalChildren.Count > Index)
            {
                ((InfoViewContainer)ItemToInsert).OriginalIndex = ((InfoViewContainer)InternalChildren[Index]).OriginalIndex;
            }
            else
            {
                ((InfoViewContainer)ItemToInsert).OriginalIndex = Index;
            }
            InternalChildren.Insert(Index, ItemToInsert);

            // The inserted item is drawn above the others while they slide, and every other child
            // goes back to ZIndex 0.
            ItemToInsert.SetValue(Panel.ZIndexProperty, 100);
            foreach (InfoViewContainer child in InternalChildren)
            {
                // Clearing all targets lets the next measure pass rebuild every slot around the
                // new order.
                child.SetValue(ChildTargetLocationProperty, DependencyProperty.UnsetValue);

                if (child != ItemToInsert)
                {
                    child.SetValue(Panel.ZIndexProperty, 0);
                }

                if (child.OriginalIndex >= ((InfoViewContainer)ItemToInsert).OriginalIndex && child != ItemToInsert)
                {
                    child.OriginalIndex += 1;
                }
            }
        }

        public void InsertItem(UIElement ItemToInsert)
        {
            // Appends by inserting at the current count.
            InsertItem(InternalChildren.Count, ItemToInsert);
        }

        public void PushItems(InfoViewContainer ItemHoveredOver, bool ItemGoesRight)
        {
            int HoveredAtIndex;
            int insertionIndex;
            // With no hovered item, every child is pushed one way: right, with a hint on the first
            // child's left, or left, with a hint on the last child's right.
            if (ItemHoveredOver == null)
            {
                _childCounter = 0;
                foreach (InfoViewContainer child in InternalChildren)
                {
                    if (ItemGoesRight)
                    {
                        child.PushedLocation = InfoViewContainer.PushedLocations.PushedRight;

                        if (_childCounter == 0)
                        {
                            child.ShowInsertionHintLeft = true;
                        }
                    }
                    else
                    {
                        child.PushedLocation = InfoViewContainer.PushedLocations.PushedLeft;

                        if (_childCounter == InternalChildren.Count - 1)
                        {
                            child.ShowInsertionHintRight = true;
                        }
                    }
                    _childCounter++;
                }
            
            }
            else
            {
                HoveredAtIndex = InternalChildren.IndexOf(ItemHoveredOver);

                // Children before the hovered one are pushed left and those after it right. When
                // the item goes left, the hovered child joins the left group and insertionIndex
                // moves past it. For example, hovering index 2 going left pushes index 2 left and
                // puts the left-side hint on child 3.
                insertionIndex = HoveredAtIndex;
                _childCounter = 0;
                foreach (InfoViewContainer child in InternalChildren)
                {

                    child.ShowInsertionHintRight = false;
                    if (_childCounter == HoveredAtIndex)
                    {
                        if (ItemGoesRight)
                        {
                            child.PushedLocation = InfoViewContainer.PushedLocations.PushedRight;
                            child.ShowInsertionHintLeft = true;
                        }
                        else
                        {
                            child.PushedLocation = InfoViewContainer.PushedLocations.PushedLeft;
                            child.ShowInsertionHintLeft = false;
                            if (HoveredAtIndex == InternalChildren.Count - 1)
                            {
                                child.ShowInsertionHintRight = true;
                            }
                            insertionIndex += 1;
                        }
                    }
                    else
                    {
                        if (_childCounter < HoveredAtIndex)
                        {
                            child.PushedLocation = InfoViewContainer.PushedLocations.PushedLeft;
                            child.ShowInsertionHintLeft = false;
                        }
                        else
                        {
                            child.PushedLocation = InfoViewContainer.PushedLocations.PushedRight;
                            if (_childCounter == insertionIndex)
                            {
                                child.ShowInsertionHintLeft = true;
                            }
                            else
                            {
                                child.ShowInsertionHintLeft = false;
                            }
                        }
                    }
                    _childCounter++;
                }
            }
        }

        public void GatherItems()
        {
            // Turns each pushed state into its matching centred state and clears every insertion
            // hint, undoing what PushItems set.
            foreach (InfoViewContainer child in InternalChildren)
            {
                if (child.PushedLocation == InfoViewContainer.PushedLocations.PushedLeft)
                {
                    child.PushedLocation = InfoViewContainer.PushedLocations.CenteredFromLeft;
                }
                else if (child.PushedLocation == InfoViewContainer.PushedLocations.PushedRight)
                {
                    child.PushedLocation = InfoViewContainer.PushedLocations.CenteredFromRight;
                }

                child.ShowInsertionHintLeft = false;
                child.ShowInsertionHintRight = false;
            }
        }

        /// <summary>
        /// Used to automatically scroll the panel if items are being dragged.
        /// </summary>
        /// <param name="Direction">1 moves left, anything else moves right</param>
        public void AutoScroll(int Direction)
        {
            
            // Every target shifts by one full slot and eases at 0.3 times ThrownInertia, which is
            // 0.03 with the default, a slow glide. Repeated calls stack, since each adds to the
            // current targets.
            _currentInertia = ThrownInertia * .3;
            double moveAmount = 0;

            if (Direction == 1)
            {
                moveAmount = -ChildSize.Width;
            }
            else
            {
                moveAmount = ChildSize.Width;
            }

            _childCounter = 0;
            foreach (InfoViewContainer child in InternalChildren)
            {
                Point p = (Point)child.GetValue(ChildTargetLocationProperty);

                p.X += moveAmount;

                child.SetValue(ChildTargetLocationProperty, p);
                _childCounter++;
            }
        }

        /// <summary>
        /// Items marked Launching become Launched, and the countdown is armed so the render handler
        /// raises Launch after _launchWaitAmount frames.
        /// </summary>
        public void ReadyForLaunch()
        {
            foreach (InfoViewContainer child in InternalChildren)
            {
                    if (child.LaunchState == InfoViewContainer.LaunchStates.Launching)
                    {
                        child.LaunchState = InfoViewContainer.LaunchStates.Launched;
                    }
            }
            _currentWaitAmount = _launchWaitAmount;
            _currentWaitCount = 0;
            _waitingOnLaunch = true;
        }

        /// <summary>
        /// Launched items move to ReturnFromLaunch and receding items to ReturnFromRecede. The
        /// countdown is then armed for ReturnedFromLaunch after _returnWaitAmount frames.
        /// </summary>
        public void ReturnFromLaunch()
        {
            foreach (InfoViewContainer child in InternalChildren)
            {
                if (child.LaunchState == InfoViewContainer.LaunchStates.Launched)
                {
                    child.LaunchState = InfoViewContainer.LaunchStates.ReturnFromLaunch;
                }
                else if (child.LaunchState == InfoViewContainer.LaunchStates.Receding)
                {
                    child.LaunchState = InfoViewContainer.LaunchStates.ReturnFromRecede;
                }
            }
            _currentWaitAmount = _returnWaitAmount;
            _currentWaitCount = 0;
            _waitingOnLaunch = false;
        }

        /// <summary>
        /// Marks every child Receding, including one that is launched or launching.
        /// </summary>
        public void RecedeItems()
        {
            foreach (InfoViewContainer child in InternalChildren)
            {
                child.LaunchState = InfoViewContainer.LaunchStates.Receding;
            }
        }

        #region Attached Properties

        /// <summary>
        /// Public accessors for the attached positions, while the identifier fields themselves stay
        /// private.
        /// </summary>
        public static void SetChildLocation(UIElement element, Point point)
        {
            element.SetValue(ChildLocationProperty, point);
        }

        public static Point GetChildLocation(UIElement element)
        {
            return (Point)element.GetValue(ChildLocationProperty);
        }

        public static void SetChildTargetLocation(UIElement element, Point point)
        {
            element.SetValue(ChildTargetLocationProperty, point);
        }

        public static Point GetChildTargetLocation(UIElement element)
        {
            return (Point)element.GetValue(ChildTargetLocationProperty);
        }

        #endregion

        /// <summary>
        /// The vertical distance beyond which the touched item no longer follows
        /// vertical motion.
        /// </summary>
        public double VerticalTearOffThreshold
        {
            get { return (double)GetValue(VerticalTearOffThresholdProperty); }
            set { SetValue(VerticalTearOffThresholdProperty, value); }
        }

        public double ShowVerticalMotionThreshold
        {
            get { return (double)GetValue(ShowVerticalMotionThresholdProperty); }
            set { SetValue(ShowVerticalMotionThresholdProperty, value); }
        }

        public bool RespondToVerticalMotion
        {
            get { return (bool)GetValue(RespondToVerticalMotionProperty); }
            set { SetValue(RespondToVerticalMotionProperty, value); }
        }

        public bool RespondToLaunchRequests
        {
            get { return (bool)GetValue(RespondToLaunchRequestsProperty); }
            set { SetValue(RespondToLaunchRequestsProperty, value); }
        }

        /// <summary>
        /// How much it slows down everytime the CompositionTarget's rendering event loop is executed.
        /// </summary>
        public double Inertia
        {
            // The value is read on load, on every press or enter, and on every frame for vertical
            // easing, so a change takes effect at the next such point.
            get { return (double)GetValue(InertiaProperty); }
            set { SetValue(InertiaProperty, value); }
        }

        /// <summary>
        /// How much it slows down everytime the CompositionTarget's rendering event loop is executed
        /// while it is in the "Automatic" or "Thrown" phase.
        /// </summary>
        public double ThrownInertia
        {
            get { return (double)GetValue(ThrownInertiaProperty); }
            set { SetValue(ThrownInertiaProperty, value); }
        }

        /// <summary>
        /// Whether or not the item touched will automatically center on the screen.
        /// </summary>
        public bool CenterUponSelection
        {
            get { return (bool)GetValue(CenterUponSelectionProperty); }
            set { SetValue(CenterUponSelectionProperty, value); }
        }

        #endregion

        /// <summary>
        /// CLR wrapper so code can subscribe with += to the direct routed event on this panel.
        /// </summary>
        public event RoutedEventHandler PreLaunch
        {
            add { AddHandler(TouchScroller.PreLaunchEvent, value); }
            remove { RemoveHandler(TouchScroller.PreLaunchEvent, value); }
        }

        public event RoutedEventHandler Launch
        {
            add { AddHandler(TouchScroller.LaunchEvent, value); }
            remove { RemoveHandler(TouchScroller.LaunchEvent, value); }
        }

        public event RoutedEventHandler ReturnedFromLaunch
        {
            add { AddHandler(TouchScroller.ReturnedFromLaunchEvent, value); }
            remove { RemoveHandler(TouchScroller.ReturnedFromLaunchEvent, value); }
        }

        /// <summary>
        /// Assigned once in the constructor and kept so that removal on Unloaded uses the same
        /// delegate.
        /// </summary>
        private readonly EventHandler CompositionTarget_RenderingHandler;

        private int _minimumNumberOfItems = 5;
        /// <summary>
        /// When false, drags and clicks are ignored by the move and release logic, but a press
        /// still freezes a moving row.
        /// </summary>
        private bool _respondToInput = true;
    }
}
