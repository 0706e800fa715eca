/*
 * The program's main window. Its skin template holds the system panel (the window's buttons, and
 * the thumb that drags it), the navigation bar (back button, tabs and options button), the page
 * viewer with the program's pages, and the settings dialog (PART_PageSettingsDialog, the prompt
 * that hosts the connection page) that the options button opens. Page changes go through the
 * navigator (App resource "Navigator"): the pages ask it for a page or to go back, and the window
 * opens in the page viewer the page it changes to, with that page's navigation bar from the
 * skin's navigation data (skin\Navigator.xml). Closing the window asks the current page first.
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
using ObreVel.Utilities;

namespace ObreVel.Windows
{
    public class SelleVanWindow : Window
    {
        #region Fields

        private const string NAVIGATION_FILE = "Navigator.xml";

        private NavigatorManager _navigator;
        private PageViewer _pageViewer;
        private PageSystemPanel _systemPanel;
        private Button _backButton;
        private Button _optionsButton;
        private Panel _tabPanel;
        private PageMessageBox _settingsDialog;
        private bool _closeConfirmed;

        #endregion

        #region Constructor

        public SelleVanWindow()
        {
            _navigator = Application.Current.TryFindResource("Navigator") as NavigatorManager;
            if (_navigator != null)
            {
                string navigationFile = Utils.Instance.SDKPath + DefinedValues.DEFAULT_SKIN_PATH + NAVIGATION_FILE;
                if (File.Exists(navigationFile))
                {
                    _navigator.Load(navigationFile);
                }
                _navigator.PageChanged += new NavigatorManager.PageChangedEventHandler(Navigator_PageChanged);
            }
        }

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

            _pageViewer = GetTemplateChild("PART_PageViewer") as PageViewer;
            if (_pageViewer != null)
            {
                _pageViewer.NextPageEvent += new RoutedPropertyChangedEventHandler<string>(PageViewer_NextPage);
                _pageViewer.BackPageEvent += new RoutedEventHandler(PageViewer_BackPage);
            }

            _systemPanel = GetTemplateChild("PART_pageSystemPanel") as PageSystemPanel;
            if (_systemPanel != null)
            {
                _systemPanel.Minimize += new RoutedEventHandler(SystemPanel_Minimize);
                _systemPanel.Maximize += new RoutedEventHandler(SystemPanel_Maximize);
                _systemPanel.Restore += new RoutedEventHandler(SystemPanel_Restore);
                _systemPanel.Exit += new RoutedEventHandler(SystemPanel_Exit);
                _systemPanel.ThumbDragDelta += new CustomDragDeltaEventHandler(SystemPanel_ThumbDragDelta);
            }

            _backButton = GetTemplateChild("PART_BackButton") as Button;
            if (_backButton != null)
            {
                _backButton.Click += new RoutedEventHandler(BackButton_Click);
            }

            _optionsButton = GetTemplateChild("PART_OptionsButton") as Button;
            if (_optionsButton != null)
            {
                _optionsButton.Click += new RoutedEventHandler(OptionsButton_Click);
            }

            _tabPanel = GetTemplateChild("PART_TabPanel") as Panel;

            _settingsDialog = GetTemplateChild("PART_PageSettingsDialog") as PageMessageBox;
            if (_settingsDialog != null)
            {
                _settingsDialog.ButtonOk += new RoutedEventHandler(SettingsDialog_Close);
                _settingsDialog.ButtonCancel += new RoutedEventHandler(SettingsDialog_Close);
            }

            if (_navigator != null && _navigator.CurrentPage != null)
            {
                UpdateNavigationBar(_navigator.CurrentPage);
            }
        }

        /// <summary>
        /// Goes to the page the current page's back button sends to.
        /// </summary>
        public void GoBack()
        {
            if (_navigator != null)
            {
                _navigator.GoBack();
            }
        }

        /// <summary>
        /// Opens the setup wizard to upgrade the current device's firmware.
        /// </summary>
        public void ForceFirmwareUpgrade()
        {
            if (_navigator != null)
            {
                _navigator.OpenPage("PART_PageSetupWizard");
            }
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
        /// The current page may hold the closing back (a wizard at work, unsaved changes); it then
        /// calls CurrentPage_Closed when it is done, and the window closes unless it is told to stay.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (!_closeConfirmed && _pageViewer != null && _navigator != null && _navigator.CurrentPage != null)
            {
                _pageViewer.CurrentPageClosing(_navigator.CurrentPage, e, new PageBase.ClosingDelegate(CurrentPage_Closed));
            }
        }

        private void CurrentPage_Closed(bool cancel)
        {
            if (!cancel)
            {
                _closeConfirmed = true;
                // The page may answer inside OnClosing, where Close() is refused: close after it.
                Dispatcher.BeginInvoke(new Action(Close));
            }
        }

        private void Navigator_PageChanged(NavigatorManager sender, string oldPage, string newPage, bool isBack)
        {
            if (_pageViewer != null)
            {
                _pageViewer.OpenPage(oldPage, newPage, isBack && newPage == "PART_ScreenPlayer");
            }
            UpdateNavigationBar(_navigator.CurrentPage);
        }

        /// <summary>
        /// Shows the back and options buttons and the tabs that the navigation data gives the page;
        /// a page without data has both buttons and no tabs.
        /// </summary>
        private void UpdateNavigationBar(string page)
        {
            NavigatorPage data = _navigator.GetPage(page);
            if (_backButton != null)
            {
                _backButton.Visibility = (data == null || data.BackButton != null) ? Visibility.Visible : Visibility.Collapsed;
                if (data != null && data.BackButton != null && data.BackButton.Title != null)
                    _backButton.Content = data.BackButton.Title;
            }
            if (_optionsButton != null)
            {
                _optionsButton.Visibility = (data == null || data.OptionsButton != null) ? Visibility.Visible : Visibility.Collapsed;
                if (data != null && data.OptionsButton != null && data.OptionsButton.Title != null)
                    _optionsButton.Content = data.OptionsButton.Title;
            }
            if (_tabPanel != null)
            {
                _tabPanel.Children.Clear();
                if (data != null && data.TabItems != null)
                {
                    foreach (TabItemXAML tab in data.TabItems)
                    {
                        Button tabButton = new Button();
                        tabButton.Content = tab.Title;
                        tabButton.Tag = tab.PageName;
                        tabButton.IsEnabled = tab.PageName != page;
                        tabButton.Click += new RoutedEventHandler(TabButton_Click);
                        _tabPanel.Children.Add(tabButton);
                    }
                }
            }
        }

        private void PageViewer_NextPage(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            if (_navigator != null)
            {
                _navigator.OpenPage(e.NewValue);
            }
        }

        private void PageViewer_BackPage(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private void TabButton_Click(object sender, RoutedEventArgs e)
        {
            _navigator.OpenPage((string)((Button)sender).Tag);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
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

        private void SystemPanel_Minimize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void SystemPanel_Maximize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
        }

        private void SystemPanel_Restore(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
        }

        private void SystemPanel_Exit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SystemPanel_ThumbDragDelta(object sender, CustomDragDeltaEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                Left += e.horizontalChange;
                Top += e.verticalChange;
            }
        }

        #endregion
    }
}
