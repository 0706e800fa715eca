/*
 * The window shown while the program starts. Its look comes from the splash skin. With ShowIntro
 * set, it plays the skin's intro through the Flash player where one is installed, for
 * INTRO_SECONDS; without the player or the intro there is none and the window only waits for the
 * program to finish loading. The close button stays disabled until SetCloseButtonEnabled; a check
 * box of the skin edits ShowIntroNewValue, which the program keeps for the next start.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CalbeNia.WPF.SelleVanControls;
using ObreVel.Utilities;

namespace ObreVel.Windows
{
    public class SplashWindow : Window
    {
        #region Fields

        private const string INTRO_FILE = "intro.swf";
        private const int INTRO_SECONDS = 10;

        public static readonly DependencyProperty ShowIntroNewValueProperty =
            DependencyProperty.Register("ShowIntroNewValue", typeof(bool), typeof(SplashWindow));

        private FlashPlayer _flashPlayer;
        private DispatcherTimer _introTimer;
        private Button _closeButton;
        private bool _closeButtonEnabled;
        private bool _autoClose;

        #endregion

        #region Properties

        /// <summary>
        /// Whether the intro plays at this start.
        /// </summary>
        public bool ShowIntro { get; set; }

        /// <summary>
        /// Whether the intro plays at the next start.
        /// </summary>
        public bool ShowIntroNewValue
        {
            get { return (bool)GetValue(ShowIntroNewValueProperty); }
            set { SetValue(ShowIntroNewValueProperty, value); }
        }

        #endregion

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _closeButton = GetTemplateChild("PART_ButtonClose") as Button;
            if (_closeButton != null)
            {
                _closeButton.IsEnabled = _closeButtonEnabled;
                _closeButton.Click += new RoutedEventHandler(ButtonClose_Click);
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            string introPath = Utils.Instance.SDKPath + DefinedValues.DEFAULT_SKIN_PATH + INTRO_FILE;
            Decorator host = GetTemplateChild("PART_FlashPlayer") as Decorator;
            if (!ShowIntro || host == null || !File.Exists(introPath))
                return;

            _flashPlayer = new FlashPlayer();
            if (!_flashPlayer.IsFlashPlayerAvailable)
                return;

            host.Child = _flashPlayer.GetFlashPlayer;
            _flashPlayer.Load(introPath);
            _flashPlayer.Play();

            _introTimer = new DispatcherTimer();
            _introTimer.Interval = TimeSpan.FromSeconds(INTRO_SECONDS);
            _introTimer.Tick += new EventHandler(IntroTimer_Tick);
            _introTimer.Start();
        }

        /// <summary>
        /// Lets the user close the window (and skip the rest of the intro).
        /// </summary>
        public void SetCloseButtonEnabled()
        {
            _closeButtonEnabled = true;
            if (_closeButton != null)
                _closeButton.IsEnabled = true;
        }

        public bool IsIntroActive()
        {
            return _introTimer != null && _introTimer.IsEnabled;
        }

        /// <summary>
        /// Closes the window when the intro ends.
        /// </summary>
        public void AutoClose()
        {
            _autoClose = true;
            if (!IsIntroActive())
                Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            if (_introTimer != null)
                _introTimer.Stop();
            if (_flashPlayer != null)
                _flashPlayer.Stop();

            base.OnClosed(e);
        }

        private void IntroTimer_Tick(object sender, EventArgs e)
        {
            _introTimer.Stop();
            if (_autoClose)
                Close();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
