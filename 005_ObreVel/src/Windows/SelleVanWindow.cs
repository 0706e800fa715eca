/*
 * The program's main window. Its skin template holds the system panel (minimize, maximize,
 * restore, exit, and the thumb that drags the window), the back button, the options button, which
 * opens the settings dialog (PART_PageSettingsDialog, the prompt that hosts the connection page),
 * and the page viewer, whose page requests go through the navigator (App resource "Navigator")
 * and come back to it as PageViewer.OpenPage. The video pages ask it whether it is maximized and
 * pass it the mouse moves of the native video.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObreVel.Navigation;
using ObreVel.Pages;
using ObreVel.PublicEvents;

namespace ObreVel.Windows
{
    public class SelleVanWindow : Window
    {
        #region Fields

        private Button _optionsButton;
        private PageMessageBox _settingsDialog;
        private PageViewer _pageViewer;
        private PageSystemPanel _systemPanel;
        private NavigatorManager _navigator;
        private bool _closingConfirmed;

        #endregion

        #region Properties

        public bool IsMaximized
        {
            get { return WindowState == WindowState.Maximized; }
        }

        #endregion

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _optionsButton = GetTemplateChild("PART_OptionsButton") as Button;
            if (_optionsButton != null)
            {
                _optionsButton.Click += new RoutedEventHandler(OptionsButton_Click);
            }

            _settingsDialog = GetTemplateChild("PART_PageSettingsDialog") as PageMessageBox;
            if (_settingsDialog != null)
            {
                _settingsDialog.ButtonOk += new RoutedEventHandler(SettingsDialog_Close);
                _settingsDialog.ButtonCancel += new RoutedEventHandler(SettingsDialog_Close);
            }

            Button backButton = GetTemplateChild("PART_BackButton") as Button;
            if (backButton != null)
            {
                backButton.Click += delegate { GoBack(); };
            }

            _systemPanel = GetTemplateChild("PART_pageSystemPanel") as PageSystemPanel;
            if (_systemPanel != null)
            {
                _systemPanel.Minimize += delegate { WindowState = WindowState.Minimized; };
                _systemPanel.Maximize += delegate { WindowState = WindowState.Maximized; };
                _systemPanel.Restore += delegate { WindowState = WindowState.Normal; };
                _systemPanel.Exit += delegate { Close(); };
                _systemPanel.ThumbDragDelta += new CustomDragDeltaEventHandler(SystemPanel_ThumbDragDelta);
            }

            _navigator = Application.Current.TryFindResource("Navigator") as NavigatorManager;
            string navigatorData = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skin"), "Navigator.xml");
            if (_navigator != null && _navigator.Pages == null && File.Exists(navigatorData))
            {
                _navigator.Load(navigatorData);
            }

            // The page viewer raises its first page while its template is applied: hook it first.
            _pageViewer = GetTemplateChild("PART_PageViewer") as PageViewer;
            if (_pageViewer != null && _navigator != null)
            {
                _navigator.PageChanged += new NavigatorManager.PageChangedEventHandler(Navigator_PageChanged);
                _pageViewer.NextPageEvent += delegate(object sender, RoutedPropertyChangedEventArgs<string> e) { _navigator.OpenPage(e.NewValue); };
                _pageViewer.BackPageEvent += delegate { GoBack(); };
                _pageViewer.ApplyTemplate();
            }
        }

        /// <summary>
        /// Back to the page the navigator names for the current one (Backspace, the back button,
        /// a page's exit).
        /// </summary>
        public void GoBack()
        {
            if (_navigator != null)
            {
                _navigator.GoBack();
            }
        }

        /// <summary>
        /// The firmware alert's OK: the setup wizard upgrades the current device.
        /// </summary>
        public void ForceFirmwareUpgrade()
        {
            if (_pageViewer != null)
            {
                _pageViewer.ForceFirmwareUpgrade();
            }
        }

        /// <summary>
        /// A prompt disables the options button while it is up.
        /// </summary>
        public void DisableOptionsButton(bool disable)
        {
            if (_optionsButton != null)
            {
                _optionsButton.IsEnabled = !disable;
            }
        }

        /// <summary>
        /// The native video control keeps the mouse from WPF: its moves come here and are raised
        /// as WPF mouse moves on the window, so the window's mouse-move handlers see them too.
        /// </summary>
        public void MouseMoveHandler()
        {
            RaiseEvent(new MouseEventArgs(Mouse.PrimaryDevice, Environment.TickCount) { RoutedEvent = Mouse.MouseMoveEvent });
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            if (_systemPanel != null)
            {
                _systemPanel.IsMaximized = IsMaximized;
            }
        }

        /// <summary>
        /// The current page may hold the closing back (a wizard at work, a guide being edited) and
        /// close the window itself when it is done.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!_closingConfirmed && _pageViewer != null && _navigator != null && _navigator.CurrentPage != null)
            {
                _pageViewer.CurrentPageClosing(_navigator.CurrentPage, e, delegate(bool cancel)
                {
                    if (!cancel)
                    {
                        _closingConfirmed = true;
                        Close();
                    }
                });
            }
        }

        private void Navigator_PageChanged(NavigatorManager sender, string oldPage, string newPage, bool isBack)
        {
            _pageViewer.OpenPage(oldPage, newPage, isBack && newPage == XamlPartNames.PART_ScreenPlayer);
        }

        private void SystemPanel_ThumbDragDelta(object sender, CustomDragDeltaEventArgs e)
        {
            if (!IsMaximized)
            {
                Left += e.horizontalChange;
                Top += e.verticalChange;
            }
        }

        private void OptionsButton_Click(object sender, RoutedEventArgs e)
        {
            if (_settingsDialog != null)
            {
                _settingsDialog.Visibility = Visibility.Visible;
            }
        }

        private void SettingsDialog_Close(object sender, RoutedEventArgs e)
        {
            _settingsDialog.Visibility = Visibility.Collapsed;
        }

        #endregion
    }
}
