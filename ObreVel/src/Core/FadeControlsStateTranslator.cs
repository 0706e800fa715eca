using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Input;
using System.Timers;
using System.Windows.Threading;

namespace ObreVel.Core
{
  /// <summary>
  /// Manage the Play back control state visibility.
  /// </summary>
  public class FadeControlsStateTranslator : DependencyObject
  {
    public static readonly DependencyProperty IsFadeControlsProperty =
        DependencyProperty.Register("IsFadeControls",
            typeof(bool),
            typeof(FadeControlsStateTranslator));

    // Control the mouse move and timer respond
    private Timer _uiFadeTimeCounting;
    private bool _mouseMove;

    public void SetProcessingObject(UserControl processingObject)
    {
      IsFadeControls = false;
      _mouseMove = false;
      processingObject.MouseMove += new MouseEventHandler(pagePlaybackControl_MouseMove);
    }

    public bool IsFadeControls
    {
      get 
      {
        return (bool)GetValue(IsFadeControlsProperty);
      }
      set
      {
        SetValue(IsFadeControlsProperty, value);
      }
    }

    /// <summary>
    /// Shows the controls on mouse move and starts the timer that fades them out.
    /// </summary>
    void pagePlaybackControl_MouseMove(object sender, MouseEventArgs e)
    {
      IsFadeControls = false;
      if (!_mouseMove)
      {
        _uiFadeTimeCounting = new Timer();
        _uiFadeTimeCounting.Interval = 2000;
        _uiFadeTimeCounting.Elapsed += new ElapsedEventHandler(UIFadeTimeCounting);
        _uiFadeTimeCounting.Start();
        _mouseMove = true;
      }
    }

    /// <summary>
    /// Hides the control when time is up.
    /// </summary>
    void UIFadeTimeCounting(object sender, ElapsedEventArgs e)
    {
      Dispatcher.Invoke(DispatcherPriority.Normal, new SimpleDelegate(() =>
      {
        IsFadeControls = true;
        _mouseMove = false;
        _uiFadeTimeCounting.Stop();
      }
      ));
    }

    delegate void SimpleDelegate();
  }
}
