/*
 * Scrolls a horizontal list while the pointer sits near either edge, and slides a frame to the
 * selected item, shifting the items so that item stays in view. Mouse moves only record a signed
 * depth into an edge zone. A 25 ms timer turns that depth into a sine-shaped speed and scrolls on
 * the UI thread. A selection change first settles any shift still running, then animates the
 * frame. When the item crosses the side margins, it animates the grid's margin and swaps that
 * shift for a real scroll offset once it ends. The frame, viewer and grid come from named template
 * parts and stay null without them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Timers;
using System.Windows.Threading;
using System;

namespace CalbeNia.WPF.SelleVanControls
{
	public class SlingListBox : ListBox
	{
		public static readonly DependencyProperty AnimationDurationProperty = DependencyProperty.Register("AnimationDuration",
				typeof(int), typeof(SlingListBox), new UIPropertyMetadata(125));

		public static readonly DependencyProperty FrameShiftingProperty = DependencyProperty.Register("FrameShifting",
				typeof(int), typeof(SlingListBox), new UIPropertyMetadata(55));

		public static readonly DependencyProperty SideAutoMarginProperty = DependencyProperty.Register("SideAutoMargin",
				typeof(int), typeof(SlingListBox), new UIPropertyMetadata(70));

		public static readonly DependencyProperty ItemOverrunProperty = DependencyProperty.Register("ItemOverrun",
				typeof(int), typeof(SlingListBox), new UIPropertyMetadata(140));

		public static readonly DependencyProperty SideAutoMarginAnimationDurationProperty = DependencyProperty.Register("SideAutoMarginAnimationDuration",
				typeof(int), typeof(SlingListBox), new UIPropertyMetadata(500));

		private delegate void SimpleDelegate();
		/// <summary>
		/// Depth of each edge zone in pixels; speed climbs from zero at the zone's inner edge to
		/// MAX_SCROLL_SPEED at the control's edge.
		/// </summary>
		private const double SCROLL_AREA_WIDTH = 300;
		private const double MAX_SCROLL_SPEED = 400;
		private const double ITEM_WIDTH = 240;

		/// <summary>
		/// True while a grid shift animates; the shift is converted into a scroll offset once, by
		/// BreakAnimation or by the completion handler, whichever clears this first.
		/// </summary>
		private bool animating = false;
		private double Overrun;

		FrameworkElement RunningFrame;
		SlingScrollViewer Viewer;
		FrameworkElement ItemsGrid;
		/// <summary>
		/// A System.Timers timer fires on a pool thread, which is why its handler goes through the
		/// dispatcher.
		/// </summary>
		private System.Timers.Timer scrollingTimer = new System.Timers.Timer(25);
		private double curScrollStep;

		public int AnimationDuration
		{
			get { return (int)GetValue(AnimationDurationProperty); }
			set { SetValue(AnimationDurationProperty, value); }
		}

		public int FrameShifting
		{
			get { return (int)GetValue(FrameShiftingProperty); }
			set { SetValue(FrameShiftingProperty, value); }
		}

		public int SideAutoMargin
		{
			get { return (int)GetValue(SideAutoMarginProperty); }
			set { SetValue(SideAutoMarginProperty, value); }
		}

		public int ItemOverrun
		{
			get { return (int)GetValue(ItemOverrunProperty); }
			set { SetValue(ItemOverrunProperty, value); }
		}

		public int SideAutoMarginAnimationDuration
		{
			get { return (int)GetValue(SideAutoMarginAnimationDurationProperty); }
			set { SetValue(SideAutoMarginAnimationDurationProperty, value); }
		}

		public SlingListBox()
		{
			scrollingTimer.Elapsed += new ElapsedEventHandler(scrollingTimer_Elapsed);
			// Runs only while the list box is loaded, so an unloaded one is not kept alive.
			Loaded += delegate { scrollingTimer.Start(); };
			Unloaded += delegate { scrollingTimer.Stop(); };
		}

		public override void OnApplyTemplate()
		{
			RunningFrame = this.GetTemplateChild("PART_runningFrame") as FrameworkElement;
			Viewer = this.GetTemplateChild("sv") as SlingScrollViewer;
			if (Viewer != null)
			{
				Viewer.NextItem += new EventHandler(Viewer_NextItem);
				Viewer.PreviousItem += new EventHandler(Viewer_PreviousItem);
			}
			ItemsGrid = this.GetTemplateChild("PART_ItemsGrid") as FrameworkElement;

			base.OnApplyTemplate();
		}

		void Viewer_PreviousItem(object sender, EventArgs e)
		{
			if (SelectedIndex > 0)
			{
				SelectedIndex -= 1;
			}
		}

		void Viewer_NextItem(object sender, EventArgs e)
		{
			// Stops at the last item; with an empty list -1 < -1 fails and nothing changes.
			if (SelectedIndex < Items.Count - 1)
			{
				SelectedIndex += 1;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (Viewer != null)
			{
				// Only records the zone depth; the timer does the scrolling, so speed doesn't
				// depend on how often the mouse moves.
				PermanentScrolling(e);
			}
			base.OnMouseMove(e);
		}

		private void AbsoluteScrolling(MouseEventArgs e)
		{
			double mouseX = e.GetPosition(Viewer).X;
			double totalWidth = Viewer.ActualWidth;
			if (totalWidth > 0)
			{
				double scrollingRange = 120;
				double areaStart = scrollingRange;
				double areaEnd = Viewer.ActualWidth - scrollingRange;
				if (mouseX < areaStart)
				{
					mouseX = areaStart;
				}
				if (mouseX > areaEnd)
				{
					mouseX = areaEnd;
				}

				double newOffset = (mouseX - areaStart) / (areaEnd - areaStart) * Viewer.ScrollableWidth;
				Viewer.ScrollToHorizontalOffset(newOffset);
			}
		}

		private void PermanentScrolling(MouseEventArgs e)
		{
			double mouseX = e.GetPosition(this).X;
			double w = this.ActualWidth;
			if (w > 0)
			{
				double scrollingRange = SCROLL_AREA_WIDTH;
				// With a width of 1000: x = 100 gives -200, x = 900 gives +200, and x = 500 gives
				// 0.
				if (mouseX < scrollingRange)
				{
					curScrollStep = mouseX - scrollingRange;
				}
				else if (mouseX > w - scrollingRange)
				{
					curScrollStep = mouseX - w + scrollingRange;
				}
				else
				{
					curScrollStep = 0;
				}
			}
		}

		private void Scroll(double x)
		{
			double newOffset = Viewer.HorizontalOffset + x;
			if (newOffset < 0)
			{
				newOffset = 0;
			}
			if (newOffset > Viewer.ScrollableWidth)
			{
				newOffset = Viewer.ScrollableWidth;
			}
			Viewer.ScrollToHorizontalOffset(newOffset);
		}

		void scrollingTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (this.IsMouseOver && this.IsVisible)
			{
				this.Dispatcher.Invoke(DispatcherPriority.Send, new SimpleDelegate(delegate()
				{
					// The step is in pixels per 500 ms, scaled to the 25 ms tick: a step of 200
					// moves 10 px per tick, and the peak of 400 moves 20.
					Scroll(CalcScrollStepSinus(curScrollStep) * scrollingTimer.Interval / 500);
				}));
			}
		}

		private double CalcScrollStepSinus(double curScrollStep)
		{
			// Maps depth onto a quarter sine. Depth 0 gives sin(-pi/2)+1 = 0, full depth 300 gives
			// 400, and 150 gives about 117, so speed starts gently and grows steepest near the
			// control's edge. A depth of -200 gives 200, which is negated below.
			double radians = (curScrollStep / SCROLL_AREA_WIDTH) * Math.PI / 2;
			radians -= Math.PI / 2;

			double scrollSpeed = MAX_SCROLL_SPEED * (Math.Sin(radians) + 1);
			if (curScrollStep < 0)
			{
				scrollSpeed *= -1;
			}

			return scrollSpeed;
		}

		private double CalcScrollStepLinear(double curScrollStep)
		{
			double radians = (curScrollStep / SCROLL_AREA_WIDTH) * Math.PI / 2;
			radians -= Math.PI / 2;

			double scrollSpeed = MAX_SCROLL_SPEED * (Math.Sin(radians) + 1);

			return scrollSpeed;
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);

			// Runs first so the grid margin and scroll offset used below are at rest rather than
			// mid-animation.
			BreakAnimation();
			if (RunningFrame != null && SelectedIndex >= 0)
			{
				double itemWidth = ITEM_WIDTH;
				ItemContainerGenerator icg = ItemContainerGenerator;
				// Until containers exist ITEM_WIDTH is used; afterwards the selected container's
				// measured width, applied to every item before it.
				if (icg.Status == GeneratorStatus.ContainersGenerated)
				{
					FrameworkElement imageElement = icg.ContainerFromIndex(SelectedIndex) as FrameworkElement;
					itemWidth = imageElement.ActualWidth;
				}
				Thickness th = RunningFrame.Margin;
				// E.g. index 3, width 240, grid left margin 70: itemX = 790, and the frame's left
				// margin becomes 845 with FrameShifting 55.
				double itemX = SelectedIndex * itemWidth + (ItemsGrid != null ? ItemsGrid.Margin.Left : 0);
				th.Left = itemX + FrameShifting;
				RunningFrame.BeginAnimation(FrameworkElement.MarginProperty, MakeAnimation(th, AnimationDuration, null));
				ChangeScroll(itemX, itemWidth);
			}
		}

		private void ChangeScroll(double itemX, double itemWidth)
		{
			if (Viewer != null)
			{
				bool make_auto = false;
				Overrun = itemX - (Viewer.HorizontalOffset + SideAutoMargin);
				if (Overrun < 0)
					make_auto = true;
				else
				{
					// Right check, e.g. itemX 790, width 240, ItemOverrun 140, offset 0, viewport
					// 800, SideAutoMargin 70: 1170 - 870 = 300, so the grid slides 300 px left,
					// keeping its width since Right grows by the same amount.
					Overrun = itemX + itemWidth + ItemOverrun -
						(Viewer.HorizontalOffset + Viewer.ViewportWidth + SideAutoMargin);
					if (Overrun > 0)
						make_auto = true;
				}
				if (make_auto && ItemsGrid != null)
				{
					Thickness th = ItemsGrid.Margin;
					th.Left = th.Left - Overrun;
					th.Right = th.Right + Overrun;

					animating = true;
					ItemsGrid.BeginAnimation(FrameworkElement.MarginProperty,
						MakeAnimation(th, SideAutoMarginAnimationDuration, OverrunAnimation_Completed));
				}
			}
		}

		private ThicknessAnimation MakeAnimation(Thickness to, double duration, EventHandler endEvent)
		{
			ThicknessAnimation anim = new ThicknessAnimation(to, TimeSpan.FromMilliseconds(duration));
			anim.AccelerationRatio = 0.5;
			anim.DecelerationRatio = 0.5;
			if (endEvent != null)
			{
				anim.Completed += endEvent;
			}
			return anim;
		}

		private DoubleAnimation MakeAnimation(double to, double duration, EventHandler endEvent)
		{
			DoubleAnimation anim = new DoubleAnimation(to, TimeSpan.FromMilliseconds(duration));
			anim.AccelerationRatio = 0.5;
			anim.DecelerationRatio = 0.5;
			if (endEvent != null)
			{
				anim.Completed += endEvent;
			}
			return anim;
		}

		private void BreakAnimation()
		{
			if (animating)
			{
				// Shift reached so far, taking SideAutoMargin as the grid's resting left margin;
				// e.g. a current left of -80 gives 150.
				Overrun = SideAutoMargin - ItemsGrid.Margin.Left;
				// Removing the animation returns the margin to its resting value, and scrolling by
				// the same amount keeps the items where they are on screen.
				ItemsGrid.BeginAnimation(FrameworkElement.MarginProperty, null);
				Viewer.ScrollToHorizontalOffset(Viewer.HorizontalOffset + Overrun);
				animating = false;
			}
		}

		private void OverrunAnimation_Completed(object sender, EventArgs e)
		{
			// Skips the swap if BreakAnimation already did it for this shift.
			if (animating)
			{
				ItemsGrid.BeginAnimation(FrameworkElement.MarginProperty, null);
				Viewer.ScrollToHorizontalOffset(Viewer.HorizontalOffset + Overrun);
				animating = false;
			}
		}
	}
}
