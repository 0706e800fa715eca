/*
 * Wires minimize, maximize, restore and exit buttons and a drag thumb from its template and turns
 * them into events for its host. The buttons raise Minimize, Maximize, Restore or the inherited
 * exit, with IsMaximized tracking the last maximize or restore. Double-clicking the thumb toggles
 * between the two. Thumb drags are re-raised as the bubbling routed events ThumbDragDelta and
 * ThumbDragCompleted, so an ancestor such as the hosting window can handle them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ObreVel.PublicEvents;

namespace ObreVel.Pages
{
    public class PageSystemPanel : PageBase
    {
        public static readonly RoutedEvent ThumbDragDeltaEvent;
        public static readonly RoutedEvent ThumbDragCompletedEvent;

        /// <summary>
        /// Plain CLR events raised with null event args, so handlers get no data from e.
        /// </summary>
        public event RoutedEventHandler Minimize;
        public event RoutedEventHandler Maximize;
        public event RoutedEventHandler Restore;

        protected virtual void OnMinimize()
        {
            if (Minimize != null)
                Minimize(this, null);
        }
        protected virtual void OnMaximize()
        {
            if (Maximize != null)
                Maximize(this, null);
        }
        protected virtual void OnRestore()
        {
            if (Restore != null)
                Restore(this, null);
        }

        /// <summary>
        /// Stored with AddHandler on the routed event, so because it bubbles, a handler may sit on
        /// any ancestor of the panel.
        /// </summary>
        public event CustomDragDeltaEventHandler ThumbDragDelta
        {
            add { AddHandler(ThumbDragDeltaEvent, value); }
            remove { RemoveHandler(ThumbDragDeltaEvent, value); }
        }

        protected virtual void OnThumbDragDeltaEvent(double horizontalChange, double verticalChange)
        {
            CustomDragDeltaEventArgs e = new CustomDragDeltaEventArgs();
            e.RoutedEvent = PageSystemPanel.ThumbDragDeltaEvent;
            // Passes the thumb's horizontal and vertical change through unchanged.
            e.horizontalChange = horizontalChange;
            e.verticalChange = verticalChange;
            RaiseEvent(e);
        }

        public event DragCompletedEventHandler ThumbDragCompleted
        {
            add { AddHandler(ThumbDragCompletedEvent, value); }
            remove { RemoveHandler(ThumbDragCompletedEvent, value); }
        }

        protected void RaiseThumbDragCompletedEvent(object sender, DragCompletedEventArgs e)
        {
            // The thumb's own args are reused with only RoutedEvent replaced, so handlers receive
            // its HorizontalChange, VerticalChange and Canceled values.
            e.RoutedEvent = PageSystemPanel.ThumbDragCompletedEvent;
            RaiseEvent(e);
        }

        static PageSystemPanel()
        {
            // Initializes the routed event
            ThumbDragDeltaEvent = EventManager.RegisterRoutedEvent("ThumbDragDelta",
                RoutingStrategy.Bubble, typeof(CustomDragDeltaEventHandler), typeof(PageSystemPanel));

            // Initializes the routed event
            ThumbDragCompletedEvent = EventManager.RegisterRoutedEvent("ThumbDragCompleted",
                RoutingStrategy.Bubble, typeof(DragCompletedEventHandler), typeof(PageSystemPanel));

            // Makes the panel look up its default style keyed by its own type rather than by a
            // base type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PageSystemPanel), new FrameworkPropertyMetadata(typeof(PageSystemPanel)));
        }

        public static DependencyProperty IsMaximizedProperty = DependencyProperty.Register("IsMaximized", typeof(bool), typeof(PageSystemPanel));
        public static DependencyProperty TitleVisibilityProperty = DependencyProperty.Register("TitleVisibility", typeof(Visibility), typeof(PageSystemPanel));

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Each part is optional: a template lacking a button or the thumb simply leaves that
            // action unwired.
            Button buttonMinimize = GetTemplateChild("PART_ButtonMinimize") as Button;
            if (buttonMinimize != null)
            {
                buttonMinimize.Click += new RoutedEventHandler(ButtonMinimize_Click);
            }
            Button buttonMaximize = GetTemplateChild("PART_ButtonMaximize") as Button;
            if (buttonMaximize != null)
            {
                buttonMaximize.Click += new RoutedEventHandler(ButtonMaximize_Click);
            }
            Button buttonRestore = GetTemplateChild("PART_ButtonRestore") as Button;
            if (buttonRestore != null)
            {
                buttonRestore.Click += new RoutedEventHandler(ButtonRestore_Click);
            }
            Button buttonExit = GetTemplateChild("PART_ButtonExit") as Button;
            if (buttonExit != null)
            {
                buttonExit.Click += new RoutedEventHandler(ButtonExit_Click);
            }

            Thumb thumb = GetTemplateChild("PART_SystemPanelThumb") as Thumb;
            if (thumb != null)
            {
                thumb.MouseDoubleClick += new MouseButtonEventHandler(thumb_MouseDoubleClick);
                thumb.DragDelta += new DragDeltaEventHandler(thumb_DragDelta);
                thumb.DragCompleted += new DragCompletedEventHandler(thumb_DragCompleted);
            }
        }

        void thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            RaiseThumbDragCompletedEvent(sender, e);
        }

        public bool IsMaximized
        {
            get { return (bool)GetValue(IsMaximizedProperty); }
            set { SetValue(IsMaximizedProperty, value); }
        }

        public Visibility TitleVisibility
        {
            get { return (Visibility)GetValue(TitleVisibilityProperty); }
            set { SetValue(TitleVisibilityProperty, value); }
        }

        private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            OnMinimize();
        }

        private void ButtonMaximize_Click(object sender, RoutedEventArgs e)
        {
            // IsMaximized is set before the event fires, so Maximize handlers already see the new
            // state; Restore works the same way.
            IsMaximized = true;
            OnMaximize();
        }

        private void ButtonRestore_Click(object sender, RoutedEventArgs e)
        {
            IsMaximized = false;
            OnRestore();
        }

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            OnExit();
        }

        private void thumb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // From the restored state a double-click maximizes, and from the maximized state it
            // restores, matching the Maximize and Restore buttons.
            if (!IsMaximized)
            {
                IsMaximized = true;
                OnMaximize();
            }
            else
            {
                IsMaximized = false;
                OnRestore();
            }
        }
        private void thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            OnThumbDragDeltaEvent(e.HorizontalChange, e.VerticalChange);
        }
    }
}
