/*
 * Drives a live-TV seek bar: it polls a player every half second, publishes the buffered range and
 * playback position as dependency properties for the template to bind to, and turns slider drags
 * and jump or step buttons into seek requests. The timer is started by the player's start event
 * and stopped by its stop event, and each tick runs on the UI thread. Seeks go through one gate so
 * that only one request is in flight; newer requests wait and only the latest is sent. A second
 * part runs the clip workflow: State decides which template parts show, a marker drop seeds a
 * 30-second range, and a preview plays that range and pauses at its end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;
using System.Timers;
using ObreVel.Core;
using CalbeNia.WPF.SelleVanControls;
using SlingSDK.Core;
using SlingSDK.Requests;
using ObreVel.Pages;

namespace ObreVel.Controls
{
   public class TimelineControl : UserControl
    {
        /// <summary>
        /// Changing the bound Ixdarel runs IxdarelChangedCallback, which moves the input-switch
        /// subscription to the new value and calls Reset to attach to that box's player.
        /// </summary>
        public static DependencyProperty IxdarelProperty = DependencyProperty.Register("Ixdarel", typeof(IxdarelXAML),
                                        typeof(TimelineControl), new System.Windows.FrameworkPropertyMetadata(IxdarelChangedCallback));

        /// <summary>
        /// Step size in seconds for the forward and backward step handlers; with the default of 1,
        /// a step from 100 s lands at 101 s or 99 s before clamping.
        /// </summary>
        public static DependencyProperty RewindStepProperty = DependencyProperty.Register("RewindStep", typeof(double),
                                        typeof(TimelineControl), new UIPropertyMetadata((double)1));
        public static DependencyProperty MinPlaybackPosProperty = DependencyProperty.Register("MinPlaybackPos", typeof(double),
                                        typeof(TimelineControl), new UIPropertyMetadata((double)1));
        /// <summary>
        /// Right end of the timeline scale in ticks relative to the player; UpdateLimits pads it to
        /// at least one PlayerBufferSize window past the start, so it can lie beyond the buffered
        /// end.
        /// </summary>
        public static DependencyProperty MaxPlaybackPosProperty = DependencyProperty.Register("MaxPlaybackPos",typeof(double), 
                                        typeof(TimelineControl), new UIPropertyMetadata((double)1000000000));
        /// <summary>
        /// Actual end of buffered video in ticks, taken straight from the player's maximum position
        /// without padding.
        /// </summary>
        public static DependencyProperty MaxBufferPosProperty = DependencyProperty.Register("MaxBufferPos", typeof(double),
                                        typeof(TimelineControl), new UIPropertyMetadata((double)1000000000));        
        public static DependencyProperty CurPlaybackPosProperty = DependencyProperty.Register("CurPlaybackPos", typeof(double),
                                        typeof(TimelineControl), new UIPropertyMetadata((double)1));
        /// <summary>
        /// Value the playback slider is bound to; UpdateLimits moves it only while no mouse capture
        /// is inside the control and no seek is in flight, so the thumb does not jump back during a
        /// drag or a pending seek.
        /// </summary>
        public static DependencyProperty CurThumbPosProperty = DependencyProperty.Register("CurThumbPos", typeof(double),
                                        typeof(TimelineControl), new UIPropertyMetadata((double)1));
        public static DependencyProperty StartTimeProperty = DependencyProperty.Register("StartTime", typeof(double),
                                        typeof(TimelineControl), new UIPropertyMetadata((double)1));
        /// <summary>
        /// The three Abs values add the session start from the player struct to relative ticks,
        /// giving absolute DateTime ticks for display.
        /// </summary>
        public static DependencyProperty AbsCurrentTimeProperty = DependencyProperty.Register("AbsCurrentTime", typeof(double),
                                        typeof(TimelineControl), new UIPropertyMetadata((double)1));
        public static DependencyProperty AbsMaxPosTimeProperty = DependencyProperty.Register("AbsMaxPosTime", typeof(double),
                                        typeof(TimelineControl), new UIPropertyMetadata((double)1));
        public static DependencyProperty AbsMinPosTimeProperty = DependencyProperty.Register("AbsMinPosTime", typeof(double),
                                        typeof(TimelineControl), new UIPropertyMetadata((double)1));
        /// <summary>
        /// Timeline window in minutes used by UpdateLimits to scale the timeline; only
        /// ResetPlayerBufferSize writes it here, and EnlargePlayerBufferSize changes the shared
        /// player's BufferSize without touching it.
        /// </summary>
        public static DependencyProperty PlayerBufferSizeProperty = DependencyProperty.Register("PlayerBufferSize", typeof(double),
                                        typeof(TimelineControl), new UIPropertyMetadata((double)10));

        /// <summary>
        /// With zero, a tick clears the in-flight seek flag once at least one earlier tick has
        /// passed since the last position-changed event.
        /// </summary>
        const int FRAMES_BETWEEN_NEWPOSITION = 0;

        /// <summary>
        /// Parameterless delegate used to marshal the timer callback onto the UI thread via
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void SimpleDelegate();
        /// <summary>
        /// Static, so one flag is shared by every instance; when set, the next slider value change
        /// snaps to the player's current position, seeks there and clears the flag.
        /// </summary>
        public static bool _bUpdateCurrPos = false;

        const double MIN_SELECTION_RANGE_TICKS = 10000000;               // 1 seconds
        const double MAX_SELECTION_RANGE_TICKS = 1200000000;     // 2 minutes

        /// <summary>
        /// Every change runs OnStateChanged, which calls StateChanged to show or hide the marker,
        /// range slider and thumbnail slider.
        /// </summary>
        public static DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(ClipNSlingState), typeof(TimelineControl),
                                        new FrameworkPropertyMetadata(ClipNSlingState.Normal,
                                                                      new PropertyChangedCallback(OnStateChanged)));
        
        public static DependencyProperty MinMarkValueProperty = DependencyProperty.Register("MinMarkValue", typeof(double), typeof(TimelineControl),
                                        new UIPropertyMetadata((double)1));

        public static DependencyProperty MaxMarkValueProperty = DependencyProperty.Register("MaxMarkValue", typeof(double), typeof(TimelineControl),
                                        new UIPropertyMetadata((double)1));

        /// <summary>
        /// Recomputed from the mark values by CalcIsClipSelectionSizeValid whenever either mark is
        /// set through its property wrapper.
        /// </summary>
        public static DependencyProperty IsClipSelectionSizeValidProperty = DependencyProperty.Register("IsClipSelectionSizeValid", typeof(bool), typeof(TimelineControl),
                                        new UIPropertyMetadata(false));        
        public static DependencyProperty ShowPlaybackThumbProperty = DependencyProperty.Register("ShowPlaybackThumb", typeof(bool), typeof(TimelineControl),
                                        new PropertyMetadata(true));
 

        private const string MarkerSpaceElementName = "PART_MarkerSpace";
        private const string MarkerStackPanelElementName = "PART_MarkerStackPanel";


        private PlayerStruct _player = null;
        private DateTime _timeStart;
        /// <summary>
        /// End of the buffer as last read by UpdateLimits; it starts at 0 and Reset does not touch
        /// it, so until UpdateLimits runs with a player every slider value is clamped down to 0.
        /// </summary>
        private long _bufferEndInTicks;

        /// <summary>
        /// Seek gate: Processing is true while a request is in flight, Received marks a newer
        /// request waiting, Value holds that newer position, and FramesReceived counts timer ticks
        /// since the player last reported a position change.
        /// </summary>
        private bool _newPositionRequestReceived = false;
        private bool _newPositionRequestProcessing = false;
        private long _newPositionRequestValue = 0;
        private int _newPositionFramesReceived = 0;
        /// <summary>
        /// True while StartClipPreview's playback of the marked range runs; CheckForEndOfClip
        /// clears it at the range end and StateChanged clears it when the clip mode is off.
        /// </summary>
        private bool _isClipPreview = false;

        /// <summary>
        /// The timer is created stopped; System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, which is why the handler dispatches to the UI thread.
        /// </summary>
        public TimelineControl()
        {
            this._TimeLinePosTimer = new System.Timers.Timer();
            this._TimeLinePosTimer.Interval = 500;
            this._TimeLinePosTimer.Elapsed += new ElapsedEventHandler(TimeLinePosTimer_Elapsed);
        }

        public IxdarelXAML Ixdarel
        {
            get { return (IxdarelXAML)GetValue(IxdarelProperty); }
            set { SetValue(IxdarelProperty, value); }
        }

        public double RewindStep
        {
            get { return (double)GetValue(RewindStepProperty); }
            set { SetValue(RewindStepProperty, value); }
        }

        public double MinPlaybackPos
        {
            get { return (double)GetValue(MinPlaybackPosProperty); }
            set { SetValue(MinPlaybackPosProperty, value); }
        }

        public double MaxPlaybackPos
        {
            get { return (double)GetValue(MaxPlaybackPosProperty); }
            set { SetValue(MaxPlaybackPosProperty, value); }
        }
        public double MaxBufferPos
        {
            get { return (double)GetValue(MaxBufferPosProperty); }
            set { SetValue(MaxBufferPosProperty, value); }
        }
        public double CurPlaybackPos
        {
            get { return (double)GetValue(CurPlaybackPosProperty); }
            set { SetValue(CurPlaybackPosProperty, value); }
        }

        public double CurThumbPos
        {
            get { return (double)GetValue(CurThumbPosProperty); }
            set { SetValue(CurThumbPosProperty, value); }
        }

        public double StartTime
        {
            get { return (double)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        public double AbsCurrentTime
        {
            get { return (double)GetValue(AbsCurrentTimeProperty); }
            set { SetValue(AbsCurrentTimeProperty, value); }
        }

        public double AbsMaxPosTime
        {
            get { return (double)GetValue(AbsMaxPosTimeProperty); }
            set { SetValue(AbsMaxPosTimeProperty, value); }
        }

        public double AbsMinPosTime
        {
            get { return (double)GetValue(AbsMinPosTimeProperty); }
            set { SetValue(AbsMinPosTimeProperty, value); }
        }

        public double PlayerBufferSize
        {
            get { return (double)GetValue(PlayerBufferSizeProperty); }
            set { SetValue(PlayerBufferSizeProperty, value); }
        }

        /// <summary>
        /// Template parts are looked up by name and each one is optional; a missing part just skips
        /// its wiring.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            sliderPlayback = this.GetTemplateChild("PART_SliderPlayback") as Slider;
            if (sliderPlayback != null)
            {
                sliderPlayback.ValueChanged += new RoutedPropertyChangedEventHandler<double>(PlaybackSlider_ValueChanged);
                sliderPlayback.GotMouseCapture += new MouseEventHandler(PlaybackSlider_GotMouseCapture);
                sliderPlayback.LostMouseCapture += new MouseEventHandler(PlaybackSlider_LostMouseCapture);
            }
           
       
            Button buttonFastBackward = this.GetTemplateChild("PART_TimeLineFBButton") as Button;
            if (buttonFastBackward != null)
            {
                buttonFastBackward.Click += ButtonFastBackward_Click;
            }

                       
            Button buttonFastForward = this.GetTemplateChild("PART_TimeLineFFButton") as Button;
            if (buttonFastForward != null)
            {
                buttonFastForward.Click += ButtonFastForward_Click;
            }

           

            // Workaround; Giving this intial value prevents the data bound progress ring from rendering at first
            FrameworkElement elemBuffer = this.GetTemplateChild("PART_FrameworkElementBuffer") as FrameworkElement;
            if (elemBuffer != null)
            {
                elemBuffer.Width = 0;
            }

            // Workaround; Giving this intial value prevents the data bound progress ring from rendering at first
            FrameworkElement elemPlayback = this.GetTemplateChild("PART_FrameworkElementPlayback") as FrameworkElement;
            if (elemPlayback != null)
            {
                elemPlayback.HorizontalAlignment = HorizontalAlignment.Left;
                elemPlayback.Margin = new Thickness(0, 0, 0, 0);
                elemPlayback.Width = 0;
            }
                        
            // Wires the clip parts and applies the current State, which StateChanged skips until
            // all four parts exist.
            CNSApplyTemplate();
            // Fills the limits right away so the bar is not empty until the first timer tick.
            UpdateLimits();
        }
        /// <summary>
        /// Jumps to the newest buffered position: it moves the slider thumb first, then sends the
        /// seek through the gate. Any failure, such as a missing PART_SliderPlayback, is swallowed
        /// and the click does nothing further.
        /// </summary>
        public void ButtonFastForward_Click(object sender, RoutedEventArgs e)
        {
            if (_player != null)
            {
                try
                {
                    Player player = _player.Player;
                    Slider slider = (Slider)GetTemplateChild("PART_SliderPlayback");
                    slider.Value = player.MaxPlaybackPosition.Ticks;

                    NewPositionRequest(player.MaxPlaybackPosition.Ticks);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Steps forward by RewindStep seconds, clamped to the maximum position; for example,
        /// current 99.5 s, step 1 s and maximum 100 s give a seek to 100 s.
        /// </summary>
        public void ButtonForward_Click(object sender, RoutedEventArgs e)
        {
            if (_player != null)
            {
                try
                {
                    Player player = _player.Player;
                    TimeSpan newPos = player.CurrentPlaybackPosition + TimeSpan.FromSeconds(RewindStep);
                    if (newPos > player.MaxPlaybackPosition)
                    {
                        newPos = player.MaxPlaybackPosition;
                    }

                    Slider slider = (Slider)GetTemplateChild("PART_SliderPlayback");
                    slider.Value = newPos.Ticks;

                    NewPositionRequest(newPos.Ticks);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Jumps to the oldest buffered position, mirroring the fast-forward handler.
        /// </summary>
        public void ButtonFastBackward_Click(object sender, RoutedEventArgs e)
        {
            if (_player != null)
            {
                try
                {
                    Player player = _player.Player;
                    Slider slider = (Slider)GetTemplateChild("PART_SliderPlayback");
                    slider.Value = player.MinPlaybackPosition.Ticks;

                    NewPositionRequest(player.MinPlaybackPosition.Ticks);
                }
                catch
                {
                }

            }
        }



        /// <summary>
        /// Steps back by RewindStep seconds, clamped to the minimum position; current 0.5 s with a
        /// 1 s step and minimum 0 gives 0.
        /// </summary>
        public void ButtonBackward_Click(object sender, RoutedEventArgs e)
        {
            if (_player != null)
            {
                try
                {
                    Player player = _player.Player;
                    TimeSpan newPos = player.CurrentPlaybackPosition - TimeSpan.FromSeconds(RewindStep);
                    if (newPos < player.MinPlaybackPosition)
                    {
                        newPos = player.MinPlaybackPosition;
                    }
                    Slider slider = (Slider)GetTemplateChild("PART_SliderPlayback");
                    slider.Value = newPos.Ticks;

                    NewPositionRequest(newPos.Ticks);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs for every value change, whether from a drag, a binding update or the code itself,
        /// so each branch checks where the change came from.
        /// </summary>
        private void PlaybackSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            RectangleSlider rectangleSlider = sender as RectangleSlider;
            Slider slider = sender as Slider;

            long value = (long)slider.Value;

            // Stops the thumb from moving past the buffered end; for example, a drag to
            // 5,000,000,000 with the buffer ending at 3,000,000,000 leaves the slider at
            // 3,000,000,000.
            if (value > _bufferEndInTicks)
            {
                value = _bufferEndInTicks;
            }
            // Writing Value back from inside its own change handler raises ValueChanged again only
            // when the clamp changed the value; the second run then finds the value in range.
            slider.Value = value;

            if (rectangleSlider != null)
            {
                rectangleSlider.CurPos = value;
            }

            // Only changes made while the mouse holds capture, which means a user drag, become
            // seek requests; binding-driven updates from the timer never seek.
            if (_player != null && slider.IsMouseCaptureWithin)
            {
                NewPositionRequest(value);
            }

            // Without capture, Value is bound to CurThumbPos again so the thumb follows the
            // position UpdateLimits publishes.
            if (!slider.IsMouseCaptureWithin)
            {
                Binding bindingCurPos = new Binding("CurThumbPos");
                bindingCurPos.Source = this;
                ((Slider)sender).SetBinding(Slider.ValueProperty, bindingCurPos);
            }

            // One-shot resync: the static flag is consumed here, and the slider is set to the
            // player's current position before seeking there.
            if (_bUpdateCurrPos && _player != null)
            {
                _bUpdateCurrPos = false;
                slider.Value = _player.Player.CurrentPlaybackPosition.Ticks;
                NewPositionRequest((long)slider.Value);
            }
        }

        private void PlaybackSlider_GotMouseCapture(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// When a drag ends, Value is bound to CurThumbPos again so the thumb resumes following
        /// playback.
        /// </summary>
        private void PlaybackSlider_LostMouseCapture(object sender, MouseEventArgs e)
        {
            Binding bindingCurPos = new Binding("CurThumbPos");
            bindingCurPos.Source = this;
            ((Slider)sender).SetBinding(Slider.ValueProperty, bindingCurPos);
        }

        /// <summary>
        /// Seeks with the player's second argument set to true, where NewPositionRequest passes
        /// false. It does not check the gate, and on any exception it calls itself again with the
        /// same position, so it returns only once the call succeeds.
        /// </summary>
        private void NewPositionRequestByKeyFrame(long position)
        {
            try
            {
                Player player = _player.Player;
                player.SetPlaybackPosition(TimeSpan.FromTicks(position), true);
                _newPositionRequestProcessing = true;
                _newPositionRequestReceived = false;
            }
            catch
            {
                NewPositionRequestByKeyFrame(position);
            }
        }

        /// <summary>
        /// Gate for all seeks. While a request is in flight, the new position is only stored,
        /// replacing any earlier waiting one, and the timer tick sends it after the gate opens.
        /// Otherwise it seeks now and closes the gate. On an exception the position is kept
        /// waiting, so the next timer tick tries it again.
        /// </summary>
        private void NewPositionRequest(long position)
        {
            if (_newPositionRequestProcessing)
            {
                _newPositionRequestValue = position;
                _newPositionRequestReceived = true;
                return;
            }

            try
            {
                Player player = _player.Player;
                player.SetPlaybackPosition(TimeSpan.FromTicks(position), false);
                _newPositionRequestProcessing = true;
                _newPositionRequestReceived = false;
            }
            catch
            {
                _newPositionRequestValue = position;
                _newPositionRequestReceived = true;
            }
        }

        /// <summary>
        /// Each position report from the player restarts the tick count, which keeps the gate
        /// closed for at least one more tick.
        /// </summary>
        private void _player_PlaybackPositionChanged(object sender, RequestCompletedEventArgs eventArgs)
        {
            _newPositionFramesReceived = 0;
        }

        /// <summary>
        /// Reset swaps this handler's own subscription on the player struct before the timer starts
        /// polling.
        /// </summary>
        void PlayerStarted(PlayerStruct sender, RequestCompletedEventArgs eventArgs)
        {
            Reset();
            this._TimeLinePosTimer.Start();
        }

        void PlayerStopped(PlayerStruct sender, BaseEventArgs eventArgs)
        {
            this._TimeLinePosTimer.Stop();
        }

        private System.Timers.Timer _TimeLinePosTimer;

        /// <summary>
        /// Runs every 500 ms on a thread-pool thread and only while the control is visible.
        /// </summary>
        void TimeLinePosTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this.IsVisible)
            {
                // Invoke blocks the timer thread until the UI thread has finished the gate, limits
                // and clip-end checks.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new SimpleDelegate(
                    delegate
                    {
                        // call these a few times to give ixdarel a chance to refresh
                        if (_newPositionFramesReceived++ > FRAMES_BETWEEN_NEWPOSITION)
                        {
                            // For example, after a position report resets the count to 0, the
                            // first tick compares 0 and keeps the gate closed, and the second
                            // compares 1 and opens it.
                            _newPositionRequestProcessing = false;

                            // Sends the latest seek that arrived while the gate was closed;
                            // earlier ones were overwritten.
                            if (_newPositionRequestReceived)
                            {
                                NewPositionRequest(_newPositionRequestValue);
                            }
                        }

                        UpdateLimits();
                        CheckForEndOfClip();
  
                    }));
            }
        }



        /// <summary>
        /// Reads the player's range, publishes it as dependency properties, grows the shared buffer
        /// when full and sizes the buffer bar; any exception leaves the previous values.
        /// </summary>
        private void UpdateLimits()
        {
            try
            {
                if (_player != null)
                {
                    TimeSpan bufferTimespan = TimeSpan.FromMinutes(PlayerBufferSize);
                    long bufferInTicks = bufferTimespan.Ticks;


                    Player player = _player.Player;
                    long minInTicks = player.MinPlaybackPosition.Ticks;
                    long maxInTicks = player.MaxPlaybackPosition.Ticks;
                    // This local starts from the maximum position, not the current one, and
                    // becomes the padded right end of the scale.
                    long scaleEndInTicks = player.MaxPlaybackPosition.Ticks;
                    long curPosInTicks = player.CurrentPlaybackPosition.Ticks;

                    // Check if we hit the buffer size and need to enalrge
                    CheckBufferSize(maxInTicks - minInTicks);


                    // Pads the scale so the timeline always spans at least one buffer window; for
                    // example, with PlayerBufferSize 10 (6,000,000,000 ticks), min 0 and max
                    // 3,000,000,000, the scale ends at 6,000,000,000.
                    if (scaleEndInTicks < bufferInTicks + minInTicks) scaleEndInTicks = bufferInTicks + minInTicks;


                    MinPlaybackPos = minInTicks;
                    MaxBufferPos = maxInTicks;
                    MaxPlaybackPos = scaleEndInTicks;
                    CurPlaybackPos = curPosInTicks;

                    AbsMinPosTime = (double)minInTicks + (double)_timeStart.Ticks;
                    AbsMaxPosTime = (double) scaleEndInTicks + (double)_timeStart.Ticks;
                    AbsCurrentTime = curPosInTicks + (double)_timeStart.Ticks;

                    

                    // IsMouseCaptureWithin covers the slider drag because the slider sits inside
                    // this control.
                    if (!this.IsMouseCaptureWithin && !_newPositionRequestProcessing)
                    {
                        CurThumbPos = curPosInTicks;
                    }

                    // Passes the buffered end as the position and the padded end as the scale, so
                    // with the numbers above the buffer bar fills half the timeline grid.
                    CalcElementWidth("PART_FrameworkElementBuffer", "PART_TimelineGrid", minInTicks, maxInTicks, scaleEndInTicks);

                    // Recorded last, so the slider clamp in PlaybackSlider_ValueChanged uses the
                    // end read on this tick.
                    _bufferEndInTicks = player.MaxPlaybackPosition.Ticks;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Compares the buffered span with the shared player's BufferSize, given in minutes; for
        /// example, 10 minutes is 6,000,000,000 ticks, and a span at or past that asks for a larger
        /// buffer.
        /// </summary>
        private void CheckBufferSize(long bufferedVideoSize)
        {
            ObreVel.Core.SelleVan player = ((ObreVel.Core.SelleVan)System.Windows.Application.Current.Resources["SelleVan"]);
            if (player != null)
            {
                TimeSpan bufferTimespan = TimeSpan.FromMinutes(player.BufferSize);
                
                var bufferSlingerMaximumSizeInTicks = bufferTimespan.Ticks;
                if (bufferedVideoSize >= bufferSlingerMaximumSizeInTicks)
                {
                    EnlargePlayerBufferSize();
                }
            }
        }

        /// <summary>
        /// Grows the shared buffer in fixed steps, 10 to 30 to 60 minutes; any other size,
        /// including 60, is left as it is.
        /// </summary>
        private void EnlargePlayerBufferSize()
        {
            var sp = (ObreVel.Core.SelleVan)System.Windows.Application.Current.Resources["SelleVan"];
            if (sp != null)
            {
                if (sp.BufferSize == 10)
                {
                    sp.BufferSize = 30;                    
                }
                else if (sp.BufferSize == 30)
                {
                    sp.BufferSize = 60;
                }
            }
        }

        /// <summary>
        /// Puts the shared buffer and this control's window back to 10 minutes; when the shared
        /// resource is null, neither is changed.
        /// </summary>
        private void ResetPlayerBufferSize()
        {
            var sp = (ObreVel.Core.SelleVan)System.Windows.Application.Current.Resources["SelleVan"];

            if (sp != null)
            {
                sp.BufferSize = 10;
                PlayerBufferSize = 10;
            }
        }
        
        /// <summary>
        /// Sizes a named template element to a share of the container width, using the timeline
        /// grid's width when that grid exists and the control's width otherwise.
        /// </summary>
        private void CalcElementWidth(string childElementName, string containerElementName, long MinPos, long CurPos, long MaxPos)
        {
            FrameworkElement elem = this.GetTemplateChild(childElementName) as FrameworkElement;
            if (elem != null)
            {
                double containerActualWidth = this.ActualWidth;
                Grid container = this.GetTemplateChild(containerElementName) as Grid;
                if (container != null)
                {
                    containerActualWidth = container.ActualWidth;
                }
                elem.Width = ConvertCurPosNewUnits(MinPos, CurPos, MaxPos, containerActualWidth);
            }
        }
        
        private double ConvertCurPosNewUnits(long MinPos, long CurPos, long MaxPos, double newUnitsRange)
        {
            return ConvertCurPosNewUnits((double)MinPos, (double)CurPos, (double)MaxPos, newUnitsRange);
        }

        /// <summary>
        /// Maps a position onto a width. A range that is zero or negative gives 0, and the result
        /// is clamped to 0 through newUnitsRange. For example, min 0, cur 25, max 100 and width 400
        /// give 100; cur 150 would give 600, clamped to 400.
        /// </summary>
        private double ConvertCurPosNewUnits(double MinPos, double CurPos, double MaxPos, double newUnitsRange)
        {
            double result = 0;

            double range = MaxPos - MinPos;
            if (range > 0)
            {
                result = newUnitsRange * ((CurPos - MinPos) / range);
            }

            if (result > newUnitsRange)
            {
                result = newUnitsRange;
            }

            if (result < 0)
            {
                result = 0;
            }

            return result;
        }
        
        
        /// <summary>
        /// Moves the input-switch subscription from the old box to the new one, because switching
        /// inputs starts a new timeline, and then resets. Failures while detaching from the old box
        /// are ignored.
        /// </summary>
        private void IxdarelChanged(IxdarelXAML oldIxdarel, IxdarelXAML newIxdarel)
        {
            try
            {
                if (oldIxdarel != null)
                {
                    oldIxdarel.Ixdarel.Inputs.CurrentInputSwitched -= Inputs_CurrentInputSwitched;
                }
            }
            catch
            {
            }
            if (newIxdarel != null)
            {
                newIxdarel.Ixdarel.Inputs.CurrentInputSwitched += Inputs_CurrentInputSwitched;
            }
            // By the time this callback runs the Ixdarel property already holds the new value, so
            // Reset looks up the new box's player.
            Reset();
        }

        /// <summary>
        /// Returns the control to an empty timeline, then moves its event subscriptions from the
        /// previous player struct to the one for the current Ixdarel. Setting State here raises
        /// StateChanged, which hides the clip parts.
        /// </summary>
        private void Reset()
        {
            MinPlaybackPos = 0;
            MaxPlaybackPos = 1;
            // Through the wrappers these mark values recompute the size check; a width of 1 is
            // under the minimum, so the selection becomes invalid.
            MinMarkValue = 0;
            MaxMarkValue = 1;
            CurPlaybackPos = 0;
            CurThumbPos = 0;
            AbsMinPosTime = 0;
            AbsMaxPosTime = 0;
            _newPositionRequestReceived = false;
            _newPositionRequestProcessing = false;
            _newPositionRequestValue = 0;
            ResetPlayerBufferSize();
            State = ClipNSlingState.ClipAndSling_Disabled;
            _isClipPreview = false;

            FrameworkElement elemBuffer = this.GetTemplateChild("PART_FrameworkElementBuffer") as FrameworkElement;
            if (elemBuffer != null)
            {
                elemBuffer.Width = 0;
            }

            // Handlers come off the old struct before the reference is dropped, so a previous
            // player cannot keep driving this control.
            if (_player != null)
            {
                _player.Player.PlaybackPositionChanged -= _player_PlaybackPositionChanged;
                _player.PlayerStarted -= PlayerStarted;
                _player.PlayerStopped -= PlayerStopped;
            }
            _player = null;

            if (Ixdarel != null)
            {
                // The session start comes from the player struct, and the Abs and StartTime values
                // are measured from it.
                _player = ObreVel.Pages.PagePlayVideo.PlayersManager.GetPlayerStruct(Ixdarel);
                _timeStart = _player.TimeStart;


                StartTime = _timeStart.Ticks;

                _player.Player.PlaybackPositionChanged += _player_PlaybackPositionChanged;
                _player.PlayerStarted += PlayerStarted;
                _player.PlayerStopped += PlayerStopped;
            }
        }

        private void Inputs_CurrentInputSwitched(object sender, CurrentInputSwitchedEventArgs eventArgs)
        {
            Reset();
        }

        private static void IxdarelChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimelineControl)d).IxdarelChanged((IxdarelXAML)e.OldValue, (IxdarelXAML)e.NewValue);
        }
        private Slider sliderPlayback = null;

        public ClipNSlingState State
        {
            get { return (ClipNSlingState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public double MinMarkValue
        {
            get { return (double)GetValue(MinMarkValueProperty); }
            // The size check runs only for writes through this wrapper; a binding that writes the
            // dependency property directly does not trigger it.
            set { SetValue(MinMarkValueProperty, value); CalcIsClipSelectionSizeValid(); }
        }

        public double MaxMarkValue
        {
            get { return (double)GetValue(MaxMarkValueProperty); }
            set { SetValue(MaxMarkValueProperty, value); CalcIsClipSelectionSizeValid(); }
        }

        public bool IsClipSelectionSizeValid
        {
            get { return (bool)GetValue(IsClipSelectionSizeValidProperty); }
            set { SetValue(IsClipSelectionSizeValidProperty, value); }
        }

        public bool ShowPlaybackThumb
        {
            get { return (bool)GetValue(ShowPlaybackThumbProperty); }
            set { SetValue(ShowPlaybackThumbProperty, value); }
        }

        private RangeSlider _sliderRange = null;
        private Button buttonMarker = null;
        private Slider sliderMakeThumbnail = null;

        /// <summary>
        /// Finds and wires the clip template parts. The range slider gets the maximum selection
        /// width, MAX_SELECTION_RANGE_TICKS, before its events are hooked.
        /// </summary>
        private void CNSApplyTemplate()
        {
            this._sliderRange = this.GetTemplateChild("PART_RangeSlider") as RangeSlider;
            if (this._sliderRange != null)
            {
                _sliderRange.MaxRangeValue = MAX_SELECTION_RANGE_TICKS;
                this._sliderRange.MinMarkValueChanged += new RoutedEventHandler(sliderRange_MinMarkValueChanged);
                this._sliderRange.MaxMarkValueChanged += new RoutedEventHandler(sliderRange_MaxMarkValueChanged);
            }

            this.buttonMarker = this.GetTemplateChild("PART_Marker") as Button;
            if (this.buttonMarker != null)
            {
                this.buttonMarker.Click += new RoutedEventHandler(buttonMarker_Click);
            }

            this.sliderMakeThumbnail = this.GetTemplateChild("PART_Thumbnail") as Slider;
            if (this.sliderMakeThumbnail != null)
            {
                this.sliderMakeThumbnail.ValueChanged += new RoutedPropertyChangedEventHandler<double>(sliderMakeThumbnail_ValueChanged);
            }

            CheckBox playPauseButton = this.GetTemplateChild("PART_CheckBoxPlayPause") as CheckBox;
            if (playPauseButton != null)
            {
                playPauseButton.Checked += new RoutedEventHandler(checkBoxPlayPause_Changed);
                playPauseButton.Unchecked += new RoutedEventHandler(checkBoxPlayPause_Changed);
            }

            StateChanged();
            UpdateMarkerPosition();
        }

        /// <summary>
        /// Valid when the marked span is at least one second: marks 0 and 5,000,000 give false, and
        /// 0 and 10,000,000 give true, since the test uses &gt;=.
        /// </summary>
        private void CalcIsClipSelectionSizeValid()
        {
            if (MaxMarkValue - MinMarkValue >= MIN_SELECTION_RANGE_TICKS)
                IsClipSelectionSizeValid = true;
            else
                IsClipSelectionSizeValid = false;
        }


        #region Range Event Handlers

        /// <summary>
        /// The range slider sends the new mark as the event's OriginalSource, which is cast to
        /// double here.
        /// </summary>
        private void sliderRange_MinMarkValueChanged(object sender, RoutedEventArgs e)
        {
            MinMarkValue = (double)e.OriginalSource;
        }

        private void sliderRange_MaxMarkValueChanged(object sender, RoutedEventArgs e)
        {
            MaxMarkValue = (double)e.OriginalSource;
        }

        private void sliderMakeThumbnail_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
        #endregion

        #region Marker (Button) Event Handlers

        private void buttonMarker_Click(object sender, RoutedEventArgs e)
        {
            // change the state to start ClipSelection
            State = ClipNSlingState.ClipSelection;
        }
        #endregion

        /// <summary>
        /// Applies State to the clip parts. It returns until all four template parts are present,
        /// and it only changes visibility and hit-testing except in the marker-drop and thumbnail
        /// cases.
        /// </summary>
        public void StateChanged()
        {
            if (this.sliderPlayback == null || this.buttonMarker == null || this._sliderRange == null || this.sliderMakeThumbnail == null)
                return;

            bool clipAndSlingMode = true;
            // Falls back to true when the shared player resource is null.
            clipAndSlingMode = IsClipAndSlingMode(clipAndSlingMode);

            // Works out the playback thumb's visibility before the switch, from the same State.
            ShowPlaybackThumb = CalcPlaybackThumbnailVisibility();

            if (clipAndSlingMode)
            {
                switch (State)
                {
                    case ClipNSlingState.ClipAndSling_Disabled:
                        this.buttonMarker.Visibility = Visibility.Collapsed;
                        this._sliderRange.Visibility = Visibility.Collapsed;
                        this.sliderMakeThumbnail.Visibility = Visibility.Collapsed;
                        break;
                    case ClipNSlingState.ClipSelectionOpening:
                        this.buttonMarker.Visibility = Visibility.Visible;
                        this._sliderRange.Visibility = Visibility.Collapsed;
                        this.sliderMakeThumbnail.Visibility = Visibility.Collapsed;
                        // Opening the selection seeds the marks around the current position and
                        // moves the marker there.
                        DropMarker();
                        break;
                    case ClipNSlingState.ClipSelection:
                        this.buttonMarker.Visibility = Visibility.Collapsed;
                        this._sliderRange.Visibility = Visibility.Visible;
                        this._sliderRange.IsHitTestVisible = true;
                        this.sliderMakeThumbnail.Visibility = Visibility.Collapsed;
                        break;
                    case ClipNSlingState.ThumbnailSelection:
                        this.buttonMarker.Visibility = Visibility.Collapsed;
                        this._sliderRange.Visibility = Visibility.Visible;
                        this._sliderRange.IsHitTestVisible = false;
                        this.sliderMakeThumbnail.Visibility = Visibility.Visible;
                        this.sliderMakeThumbnail.IsHitTestVisible = true;
                        // Entering thumbnail choice puts the thumbnail at the middle of the marked
                        // range.
                        UpdateThumbnailPosition();
                        break;
                    case ClipNSlingState.ClipLaunching:
                    case ClipNSlingState.ClipEditing:
                    case ClipNSlingState.ClipUploadingInProgress:
                        this.buttonMarker.Visibility = Visibility.Collapsed;
                        this._sliderRange.Visibility = Visibility.Visible;
                        this._sliderRange.IsHitTestVisible = false;
                        this.sliderMakeThumbnail.Visibility = Visibility.Visible;
                        this.sliderMakeThumbnail.IsHitTestVisible = false;
                        break;
                    // Normal is the only state that also sets the playback slider's visibility;
                    // the other states leave it as it was.
                    case ClipNSlingState.Normal:
                        this.sliderPlayback.Visibility = Visibility.Visible;
                        this.buttonMarker.Visibility = Visibility.Visible;
                        this._sliderRange.Visibility = Visibility.Visible;
                        this.sliderMakeThumbnail.Visibility = Visibility.Visible;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                this.buttonMarker.Visibility = Visibility.Collapsed;
                this._sliderRange.Visibility = Visibility.Collapsed;
                this.sliderMakeThumbnail.Visibility = Visibility.Collapsed;
                _isClipPreview = false;
                ChangePlayPause(true);
            }
        }

        private static bool IsClipAndSlingMode(bool clipAndSlingMode)
        {
            ObreVel.Core.SelleVan sp = ((ObreVel.Core.SelleVan)System.Windows.Application.Current.Resources["SelleVan"]);
            if (sp != null)
            {
                clipAndSlingMode = sp.IsClipAndSlingMode;
            }
            return clipAndSlingMode;
        }

        /// <summary>
        /// Marks must be set before the marker moves, because both read the same limits.
        /// </summary>
        private void DropMarker()
        {
            SetupMarkers();
            UpdateMarkerPosition();
        }

        /// <summary>
        /// Selects the 30 seconds ending at the current playback position, starting no earlier than
        /// the buffer start; for example, current 20 s (200,000,000 ticks) with minimum 0 gives
        /// marks 0 and 200,000,000.
        /// </summary>
        private void SetupMarkers()
        {
            MaxMarkValue = CurPlaybackPos;
            MinMarkValue = MaxMarkValue - TimeSpan.FromSeconds(30).Ticks;

            if (MinMarkValue < MinPlaybackPos)
                MinMarkValue = MinPlaybackPos;

            if (_sliderRange != null)
            {
                _sliderRange.MaxMarkValue = MaxMarkValue;
                _sliderRange.MinMarkValue = MinMarkValue;
            }
        }

        /// <summary>
        /// Places the marker button at the current position's share of the timeline grid width. It
        /// runs only when the template is applied and when a marker is dropped, so the marker does
        /// not follow playback.
        /// </summary>
        private void UpdateMarkerPosition()
        {
            double containerActualWidth = this.ActualWidth;
            Grid container = this.GetTemplateChild("PART_TimelineGrid") as Grid;
            if (container != null)
            {
                containerActualWidth = container.ActualWidth;
            }
            SetTranslation(buttonMarker, ConvertCurPosNewUnits(MinPlaybackPos, CurPlaybackPos, MaxPlaybackPos, containerActualWidth));
        }

        /// <summary>
        /// For example, marks 100,000,000 and 400,000,000 place the thumbnail at 250,000,000.
        /// </summary>
        private void UpdateThumbnailPosition()
        {
            if (sliderMakeThumbnail != null)
                sliderMakeThumbnail.Value = (MaxMarkValue + MinMarkValue) / 2.0;
        }

        private void AddTransforms(FrameworkElement element)
        {
            if (element != null)
            {
                element.RenderTransform = new TranslateTransform(0, 0);
            }
        }

      

        /// <summary>
        /// Shifts an element horizontally by x pixels. Any RenderTransform that is not a
        /// TranslateTransform is replaced with a new one before X is set.
        /// </summary>
        private void SetTranslation(object target, double x)
        {
            FrameworkElement element = ((FrameworkElement)target);
            if (element != null)
            {
                if (!(element.RenderTransform is TranslateTransform))
                    AddTransforms(element);

                Transform t = element.RenderTransform;
                if (t != null)
                {
                    ((TranslateTransform)t).X = x;
                }
            }
        }

        /// <summary>
        /// Relies on the declared order of ClipNSlingState: with the clip mode on, every state
        /// declared at or after ThumbnailSelection hides the playback thumb.
        /// </summary>
        private bool CalcPlaybackThumbnailVisibility()
        {
            bool showPlaybackThumb = true;
            ObreVel.Core.SelleVan sp = ((ObreVel.Core.SelleVan)System.Windows.Application.Current.Resources["SelleVan"]);
            if (sp != null && sp.IsClipAndSlingMode && (int)State >= (int)ClipNSlingState.ThumbnailSelection)
            {
                showPlaybackThumb = false;
            }
            return showPlaybackThumb;
        }

        /// <summary>
        /// Plays the marked range: it flags the preview, checks the play checkbox, and seeks to the
        /// range slider's start mark. The seek goes through the gate, so it may wait behind a
        /// request already in flight.
        /// </summary>
        public void StartClipPreview()
        {
            _isClipPreview = true;
            ChangePlayPause(true);

            if (_player != null)
            {
                try
                {
                    Slider slider = this.GetTemplateChild("PART_SliderPlayback") as Slider;
                    slider.Value = _sliderRange.MinMarkValue;
                    NewPositionRequest((long)slider.Value);
                }
                catch 
                {
                }
            }
        }

        /// <summary>
        /// Called every tick; once playback reaches the end mark it seeks back to that mark,
        /// unchecks the play checkbox and ends the preview, so this happens once per preview.
        /// </summary>
        private void CheckForEndOfClip()
        {
            try
            {
                if (_player != null && _isClipPreview)
                {
                    Player player = _player.Player;

                    if (player.CurrentPlaybackPosition.Ticks >= (long)_sliderRange.MaxMarkValue)
                    {
                        Slider slider = (Slider)GetTemplateChild("PART_SliderPlayback");
                        slider.Value = _sliderRange.MaxMarkValue;
                        NewPositionRequest((long)slider.Value);
                        ChangePlayPause(false);
                        _isClipPreview = false;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only sets the template's play/pause checkbox; checkBoxPlayPause_Changed acts on it.
        /// </summary>
        private void ChangePlayPause(bool isPlay)
        {
            CheckBox playPauseButton = this.GetTemplateChild("PART_CheckBoxPlayPause") as CheckBox;
            if (playPauseButton != null)
            {
                playPauseButton.IsChecked = isPlay;
            }
        }

        /// <summary>
        /// Pauses or resumes the player as the playback control's play check box does: its
        /// VideoPlayChanged, with the check box's state, bubbles up through the playback control.
        /// </summary>
        private void checkBoxPlayPause_Changed(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(PagePlaybackControl.VideoPlayChangedEvent, ((CheckBox)sender).IsChecked == true));
        }

        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimelineControl).StateChanged();
        }
    }
}
