/*
 * Declares user32 functions to find a window by class or title, register a named window message,
 * send it without waiting, and bring a window to the foreground.
 */
using System;
using System.Runtime.InteropServices;

namespace ObreVel.Core
{
    public static class NativeMethods
    {
        /// <summary>
        /// CharSet.Unicode passes the strings as UTF-16 and binds the W entry point.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern uint RegisterWindowMessage(string message);

        /// <summary>
        /// For a window of another thread, SendNotifyMessage returns at once instead of waiting for
        /// the message to be handled.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SendNotifyMessage(IntPtr hWnd, uint msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
