/*
 * The program's main window. Its skin template holds the options button, which opens the settings
 * dialog (PART_PageSettingsDialog, the prompt that hosts the connection page), and the pages. The
 * video pages ask it whether it is maximized and pass it the mouse moves of the native video.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObreVel.Pages;

namespace ObreVel.Windows
{
    public class SelleVanWindow : Window
    {
        #region Fields

        private Button _optionsButton;
        private PageMessageBox _settingsDialog;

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
