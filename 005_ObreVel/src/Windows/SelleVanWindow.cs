using System;
using System.Windows;
using System.Windows.Input;

namespace ObreVel.Windows
{
    /// <summary>
    /// The program's main window; so far only what the video pages call on it.
    /// </summary>
    public class SelleVanWindow : Window
    {
        public bool IsMaximized
        {
            get { return WindowState == WindowState.Maximized; }
        }

        /// <summary>
        /// The native video control keeps the mouse from WPF: its moves come here and are raised
        /// as WPF mouse moves on the window, so the window's mouse-move handlers see them too.
        /// </summary>
        public void MouseMoveHandler()
        {
            RaiseEvent(new MouseEventArgs(Mouse.PrimaryDevice, Environment.TickCount) { RoutedEvent = Mouse.MouseMoveEvent });
        }
    }
}
