/*
 * The setup wizard's web browser: the Windows Forms WebBrowser, which also reports a page that
 * cannot be loaded (the NavigateError event of the browser's DWebBrowserEvents2), with
 * WebBrowserNavigateErrorEventArgs.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ObreVel.Core;

namespace ObreVel.Views.SetupWizard
{
    /// <summary>
    /// Extends the Windows Forms browser so that a page that fails to load raises NavigateError.
    /// When the base class makes its own event sink, a second COM connection is opened on the
    /// ActiveX browser with an EventSink bound to this control. Each native NavigateError call
    /// becomes a WebBrowserNavigateErrorEventArgs, the handlers run, and their Cancel goes back to
    /// the browser. DetachSink disconnects that connection before the base class detaches its own.
    /// </summary>
    public class SetupWizardBrowser : WebBrowser
    {
        private AxHost.ConnectionPointCookie _cookie;

        public event EventHandler<WebBrowserNavigateErrorEventArgs> NavigateError;

        protected override void CreateSink()
        {
            base.CreateSink();
            // The cookie is kept so that DetachSink can disconnect this second connection later.
            _cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new EventSink(this), typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            // Clearing the cookie makes a repeated DetachSink, or one without a CreateSink before
            // it, do nothing.
            if (_cookie != null)
            {
                _cookie.Disconnect();
                _cookie = null;
            }
            base.DetachSink();
        }

        [ClassInterface(ClassInterfaceType.None)]
        public class EventSink : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private readonly SetupWizardBrowser _browser;

            public EventSink(SetupWizardBrowser browser)
            {
                _browser = browser;
            }

            public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
            {
                // The ref values arrive boxed and are unboxed here, and the browser's current
                // cancel value is passed in as the starting choice.
                WebBrowserNavigateErrorEventArgs e = new WebBrowserNavigateErrorEventArgs((string)url, (string)frame, (int)statusCode, cancel);
                if (_browser.NavigateError != null)
                    _browser.NavigateError(_browser, e);
                // The browser learns the handler's choice only through this ref parameter, and
                // with no handler the incoming value goes back unchanged.
                cancel = e.Cancel;
            }
        }
    }

    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface DWebBrowserEvents2
    {
        /// <summary>
        /// The browser calls this member by this dispatch id, since the interface is dispatch-only.
        /// </summary>
        [DispId(271)]
        void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object url, [In] ref object frame, [In] ref object statusCode, [In, Out] ref bool cancel);
    }
}
