using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Net;
using System.Reflection;
using SlingSDK.COM;
using NativeLayer;

namespace SlingSDKProxy
{
    /// <summary>
    /// Represents a working of the XmlHttpRequest exposed through ActiveX.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("A073FF95-2D14-4617-9397-B4AA0A067E53")]
    [ComSourceInterfaces(typeof(IXmlHttpRequestEvents))]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IXmlHttpRequest))]
    public class XmlHttpRequest : IXmlHttpRequest, IObjectSafety, IObjectWithSite
    {
        #region Helper Classes

        /// <summary>
        /// Represents the callback context.
        /// </summary>
        private class Context
        {
            private HttpWebRequest m_request = null;
            private string m_contentToSend = null;
            private Stream m_requestStream = null;
            private byte[] m_readBuffer = null;

            private Context(string content)
            {
                m_contentToSend = content;
                m_readBuffer = new byte[XmlHttpRequest.ReadChunkSize];
            }
        }


        /// <summary>
        /// Represents HTTP credentials.
        /// </summary>
        private class Credentials : ICredentials
        {
            #region ICredentials Members

            NetworkCredential ICredentials.GetCredential(System.Uri uri, string authType)
            {
                return new NetworkCredential(m_userName, m_password);
            }

            #endregion

            #region properties
            internal string UserName
            {
                get { return m_userName; }
                set { m_userName = value; }
            }
            internal string Password
            {
                get { return m_password; }
                set { m_password = value; }
            }
            #endregion // properties

            private string m_userName = "";
            private string m_password = "";
        }


        /// <summary>
        /// Represents the binding between a property and a header.
        /// </summary>
        private class HeaderPropertyBinder
        {
            private string m_headerName = null;
            private MethodInfo m_propertySetter = null;

            internal HeaderPropertyBinder(string headerName, string propertyName)
            {
                m_headerName = headerName;
                PropertyInfo propInfo = typeof(HttpWebRequest).GetProperty(propertyName);
                m_propertySetter = propInfo.GetSetMethod();
            }

            internal object InvokePropertySetter(HttpWebRequest instance, string headerValue)
            {
                // the value in the property's type (a long for Content-Length, a DateTime for If-Modified-Since)
                object[] parameters = new object[1] { Convert.ChangeType(headerValue,
                    m_propertySetter.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) };
                return m_propertySetter.Invoke(instance, parameters);
            }

            internal string HeaderName
            {
                get { return m_headerName; }
            }
        }

        #endregion

        #region Public Static Variables

        /// <summary>
        /// Represents an object that contains atomic values indicating the state of the request;
        /// matches the constants in the standard.
        /// </summary>
        [ComVisible(true)]
        public enum State
        {
            Uninitialized,
            Open,
            Sent,
            Receiving,
            Loaded
        }


        /// <summary>
        /// Represents the completion result; matches the constants in the standard.
        /// </summary>
        [ComVisible(true)]
        public enum CompletionResult
        {
            Success,                            // The response is available.
            NameResolutionFailure,              // The name server (DNS) could not resolve the host name.
            ConnectFailure,                     // The remote service point could not be contacted at the 
                                                // transport level.  Also used when unexpectedly timing out.
            ReceiveFailure,                     // A complete response was not received from the remote server.
            SendFailure,                        // A complete request could not be sent to the remote server.
            PipelineFailure,                    // The request was a piplined request and the connection was 
                                                // closed before the response was received.
            RequestCanceled,                    // The request was canceled, the Abort() method was called, 
                                                // or an unclassifiable error occurred.
            ProtocolError,                      // The response received from the server was complete but 
                                                // indicated a protocol-level error. For example an 
                                                // HTTP protocol error such as 401 Access Denied would 
                                                // use this status.
            ConnectionClosed,                   // The connection was prematurely closed.
            TrustFailure,                       // A server certificate could not be validated.
            SecureChannelFailure,               // An error occurred while establishing a connection using SSL.
            ServerProtocolViolation,            // The server response was not a valid HTTP response.

            /// <summary>
            /// The connection for a request that specifies the Keep-alive header was closed unexpectedly.
            /// </summary>
            KeepAliveFailure,

            /// <summary>
            /// An internal asynchronous request is pending.
            /// </summary>            
            Pending,

            /// <summary>
            /// No response was received during the time-out period for a request.
            /// </summary>
            Timeout,

            /// <summary>
            /// The name resolver service could not resolve the proxy host name.
            /// </summary>            
            ProxyNameResolutionFailure,

            /// <summary>
            /// An exception of unknown type has occurred.
            /// </summary>                        
            UnknownError,

            /// <summary>
            /// An internal error occurred because the number of buffered bytes exceeded  2,147,483,647  bytes. For example, this exception can occur by writing  2,147,483,647  bytes to a  System.Net.HttpWebRequest while the  System.Net.HttpWebRequest.AllowWriteStreamBuffering property of the request is set to true.
            /// </summary>
            MessageLengthLimitExceeded,

            /// <summary>
            /// The request was satisfied from the cache but the cache did not contain the requested data.
            /// </summary>                        
            CacheEntryNotFound,

            /// <summary>
            /// The request was not permitted by the cache policy. This status is generated when a request must contact the originator but the cache policy prohibits such an action. This error may occur if the cache policy specifies the cache only and does not permit any network access.
            /// </summary>            
            RequestProhibitedByCachePolicy,

            /// <summary>
            /// This request was not permitted by the proxy. This status is generated when the proxy permissions do not permit the request. For more information, see System.Net.HttpWebRequest.Proxy and Network Tracing in the .NET Framework.
            /// </summary>
            RequestProhibitedByProxy
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlHttpRequest"/> class.
        /// </summary>
        public XmlHttpRequest()
        {
            Trace.WriteInformation(0, "XmlHttpRequest::XmlHttpRequest()");
        }

        #region Public Member Functions

        /// <summary>
        /// When implemented by a derived class, cancels the request to a 
        /// Uniform Resource Identifier (URI).
        /// </summary>
        /// <returns>Returns Nothing.</returns>
        public void Abort()
        {
            Trace.WriteInformation(0, "XmlHttpRequest::Abort()");

            if (null != m_request) // if a request is pending, abort it
            {
                m_request.Abort();
                m_request = null;
            }
            SetState(State.Uninitialized);
        }


        /// <summary>
        /// When implemented by a derived class, returns all of the HTTP header names 
        /// and their values as key/value pairs.
        /// </summary>
        /// <returns>A <see cref="string"/> that contains a collection of HTTP response headers.
        /// It will return <c>null</c> if no response is received.</returns>
        public string GetAllResponseHeaders()
        {
            Trace.WriteInformation(0, "XmlHttpRequest::GetAllResponseHeaders()");

            if (m_state != State.Loaded)
                return null;

            return m_response.Headers.ToString();
        }


        /// <summary>
        /// When implemented by a derived class, returns the HTTP response header 
        /// value that is associated with the specified response header name.
        /// </summary>
        /// <param name="headerName">The HTTP header name.</param>
        /// <returns>A <see cref="string"/> that contains the HTTP response header value. 
        /// It will return <c>null</c> if no response is received.</returns>
        public string GetResponseHeader(string headerName)
        {
            Trace.WriteInformation(0, "XmlHttpRequest::GetResponseHeader()");

            if (m_state != State.Loaded)
                return null;

            return m_response.Headers.Get(headerName);
        }


        /// <summary>
        /// When implemented by a derived class, sets the method, URL, and authentication information for the request.
        /// </summary>
        /// <param name="method">The HTTP method to use to open the connection.</param>
        /// <param name="uri">The URI to open the connection with.</param>
        /// <param name="userName">The user name to use to open the connection.</param>
        /// <param name="password">The password to use to open the connection.</param>
        /// <returns><c>true</c> on success; otherwise, <c>false</c>.</returns>
        public bool Open(string method, string uri, string userName, string password)
        {
            Trace.WriteInformation(0, "XmlHttpRequest::Open()");

            if (m_state != State.Uninitialized && m_state != State.Loaded)
                return false;
            try
            {
                // create HTTP request
                WebRequest request = WebRequest.Create(uri);

                // fail if the request is not an HTTP request
                if (typeof(HttpWebRequest) != request.GetType())
                    return false;

                m_request = (HttpWebRequest)request;
                m_request.Method = method;
                if (null != userName)
                {
                    // if the user name is specified, save credentials
                    m_request.Credentials = new NetworkCredential(userName, password);
                }

                if (null != m_proxy)
                    m_request.Proxy = m_proxy;
                else
                    m_request.Proxy = new WebProxy();
            }
            catch (Exception)
            {
                return false;
            }

            // update state
            SetState(State.Open);
            return true;
        }


        /// <summary>
        /// When implemented by a derived class, sends an HTTP request to the server and receives a response.
        /// </summary>
        /// <param name="content">The content to send with request or <c>null</c> otherwise.</param>
        /// <returns><c>true</c> on success; otherwise, <c>false</c>.</returns>
        public bool Send(string content)
        {
            Trace.WriteInformation(0, "XmlHttpRequest::Send()");
            if (m_state != State.Open)
                return false;

            m_exception = null; // clean up exception if there is anything

            SetState(State.Sent);

            try
            {
                if (null != (m_contentToSend = content))
                {
                    // if request has a payload

                    // create request write stream
                    m_request.BeginGetRequestStream(new AsyncCallback(OnBeginGetRequestStreamCallback), m_request);
                }
                else
                {
                    // if it doesn't have, simply launch the request
                    StartRequest();
                }
            }
            catch (ProtocolViolationException)
            {
                // not a request to send (a payload on a GET or HEAD): nothing was sent, the request stays open
                SetState(State.Open);
                return false;
            }
            return true;
        }


        /// <summary>
        /// When implemented by a derived class, sets an HTTP request header to be 
        /// sent.
        /// </summary>
        /// <param name="headerName">The name of the HTTP header to set.</param>
        /// <param name="headerValue">The value to set as the HTTP header.</param>
        /// <returns><c>true</c> on success; otherwise, <c>false</c>.</returns>
        public bool SetRequestHeader(string headerName, string headerValue)
        {
            Trace.WriteInformation(0, "XmlHttpRequest::SetRequestHeader()");
            if (m_state != State.Open)
                return false;

            if (false == WebHeaderCollection.IsRestricted(headerName))
            {
                // if HTTP header is not a restricted header, 
                // simply add it to the header collection
                m_request.Headers.Add(headerName, headerValue);
            }
            else
            {
                // if the header is a restricted header, 
                // find a corresponding property and invoke it; fail if there is none.
                for (int i = 0; i != m_headerPropertyBinders.Length; ++i)
                {
                    if (headerName.Equals(m_headerPropertyBinders[i].HeaderName, StringComparison.OrdinalIgnoreCase))
                    {
                        m_headerPropertyBinders[i].InvokePropertySetter(m_request, headerValue);
                        return true;
                    }
                }
                return false;
            }

            return true;
        }


        /// <summary>
        /// Specifies that a proxy server be used and will be accessed only when handling 
        /// named host requests from within a script.
        /// </summary>
        /// <param name="host">string containing a proxy server name.</param>
        /// <param name="userName">User name to send for HTTP user-level authentication; empty string
        /// if the user could fail the task.</param>
        /// <param name="password">Password to send for HTTP user-level authentication; 
        /// empty string if the user could fail the task.</param>
        /// <returns><c>true</c> on success; otherwise, <c>false</c>.</returns>
        public bool SetProxyParameters(string host, string userName, string password)
        {
            Trace.WriteInformation(0, "XmlHttpRequest::SetProxyParameters()\n   Host:      {0}\n   User name: {1}\n",
                                    host,
                                    userName);

            if (m_state != State.Uninitialized && m_state != State.Loaded)
                return false;


            // if this is the first time that SetProxyParameters is called
            if (null == m_proxy)
            {
                m_credentials = new Credentials();
                m_proxy = new WebProxy();
                m_proxy.Credentials = m_credentials;
            }
            Uri address;
            if (false == Uri.TryCreate(host, UriKind.Absolute, out address))
            {
                return false;
            }
            m_proxy.Address = address;
            m_credentials.UserName = userName;
            m_credentials.Password = password;
            return true;
        }


        /// <summary>
        /// Specifies that a proxy server be used and will be accessed only when handling 
        /// named host requests from within a script. This method clears the user name and 
        /// password values if they were saved in the XMLHttpRequest object by earlier calls 
        /// to the SetProxyParameters method.
        /// </summary>
        /// <param name="host">string containing a proxy server name.</param>
        public bool SetProxyDefaultParameters(string host)
        {
            Trace.WriteInformation(0, "XmlHttpRequest::SetProxyDefaultParameters()");

            return SetProxyParameters(host, "", "");
        }

        /// <summary>
        /// Specifies that no proxy server be used and will be accessed only when 
        /// handling named host requests from within a script. This method clears
        /// all the user credentials and proxy server specified by earlier calls
        /// to the SetProxyParameters method.
        /// </summary>
        public bool ClearProxyParameters()
        {
            Trace.WriteInformation(0, "XmlHttpRequest::ClearProxyParameters()");

            if (m_state != State.Uninitialized && m_state != State.Loaded)
                return false;

            m_proxy = null;
            m_credentials = null;
            return true;
        }

        #endregion

        #region Public Proerties

        /// <summary>
        /// Describes the current XmlHttpRequest state.
        /// </summary>
        public State ReadyState
        {
            get { return m_state; }
        }


        /// <summary>
        /// Response string returned by the server in a textual form.
        /// </summary>
        public string ResponseText
        {
            get
            {
                if (null != m_responseBody)
                {
                    Encoding encoding = GetCharsetEncoding(m_response.ContentType);
                    return encoding.GetString(m_responseBody);
                }
                return null;
            }
        }


        /// <summary>
        /// Response message body returned by the server in a binary form.
        /// </summary>
        public System.Byte[] ResponseBody
        {
            get
            {
                if ((m_state == State.Loaded) || (m_state == State.Uninitialized))
                    return m_responseBody;
                return null;
            }
        }


        /// <summary>
        /// Numeric code returned by the server; matches HTTP standard status codes.
        /// </summary>
        public int Status
        {
            get
            {
                if (m_state == State.Loaded || m_state == State.Uninitialized)
                    if (null != m_response)
                        return (int)m_response.StatusCode;
                return -1;
            }
        }


        /// <summary>
        /// When implemented by the derived class should provide completion status of the last HTTP request.
        /// </summary>
        public CompletionResult LastCompletionResult
        {
            get
            {
                return (CompletionResult)(-1);
            }
        }


        /// <summary>
        /// Represents a human-readable description of the Status code returned by the server 
        /// (i.e. “OK”, “Not Found” or “Internal Server Error”).
        /// </summary>
        public string StatusText
        {
            get
            {
                if (m_state == State.Loaded || m_state == State.Uninitialized)
                    if (null != m_response)
                        return m_response.StatusDescription;
                return null;
            }
        }


        /// <summary>
        /// When implemented by a derived class, gets and sets a time-out.
        /// </summary>
        public int Timeout
        {
            get
            {
                return m_timeout;
            }
            set
            {
                m_timeout = value;
            }
        }

        #endregion

        #region IObjectSafety Implementation

        int IObjectSafety.GetInterfaceSafetyOptions
        (
            ref Guid riid,
            out int supportedOptions,
            out int enabledOptions
        )
        {
            // it requests any host (an intranet's too) and hands the responses to the page that
            // scripts it, whatever its origin: it is safe neither for untrusted callers nor for untrusted data
            supportedOptions = 0;
            enabledOptions = 0;
            return (int)HResult.sOk;
        }


        int IObjectSafety.SetInterfaceSafetyOptions
        (
            ref Guid riid,
            int optionSetMask,
            int enabledOptions
        )
        {
            // no safety option can be turned on (see above)
            return (0 == optionSetMask) ? (int)HResult.sOk : unchecked((int)HResult.eFail);
        }

        #endregion

        #region IObjectWithSite Implementation

        int IObjectWithSite.SetSite(object site)
        {
            return m_objectWithSiteImpl.SetSite(site);
        }

        int IObjectWithSite.GetSite(ref Guid riid, out IntPtr siteIUnknownPtr)
        {
            return m_objectWithSiteImpl.GetSite(ref riid, out siteIUnknownPtr);
        }
        #endregion

        #region Events

        // Delegate Declaration

        public delegate void ReadyStateChangedEventHandler(XmlHttpRequest sender, State state);
        public delegate void CompletedEventHandler(XmlHttpRequest sender, CompletionResult result);

        #endregion

        #region Public Events

        /// <summary>
        /// Represents the event ReadyStateChand that can be bound to any given application event handler.
        /// </summary>
        public event ReadyStateChangedEventHandler ReadyStateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_readyStateChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_readyStateChanged -= value;
            }
        }


        /// <summary>
        /// Represents the event Completed that can be bound to any given application event handler.
        /// </summary>
        public event CompletedEventHandler Completed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_completed += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_completed -= value;
            }
        }

        #endregion

        #region Internal Functions

        private void OnBeginGetRequestStreamCallback(IAsyncResult asyncResult)
        {
            Trace.WriteInformation(0, "XmlHttpRequest::OnBeginGetRequestStreamCallback()");
            try
            {
                // the request comes as the context, since Abort clears m_request
                HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
                m_requestStream = request.EndGetRequestStream(asyncResult);

                // write the content into the request stream
                Encoding encoding = GetCharsetEncoding(request.ContentType);
                byte[] contentBuffer = encoding.GetBytes(m_contentToSend);

                m_contentToSend = null;
                // push the data to the write stream
                m_requestStream.BeginWrite(contentBuffer, 0, contentBuffer.Length
                    , new AsyncCallback(OnBeginWriteRequestStreamCallback), request);
            }
            catch (WebException e)
            {
                SetState(State.Uninitialized);
                // notify the caller that the request has failed
                RaiseCompletionEvent((CompletionResult)e.Status);
            }
        }


        private void OnBeginWriteRequestStreamCallback(IAsyncResult asyncResult)
        {
            Trace.WriteInformation(0, "XmlHttpRequest::OnBeginWriteRequestStreamCallback()");

            try
            {
                m_requestStream.EndWrite(asyncResult);
                // close the request stream as we don't need it anymore
                m_requestStream.Close();
            }
            catch (Exception e) // an IOException or a WebException: the network failed
            {
                // drop the request (the context) with its stream
                ((HttpWebRequest)asyncResult.AsyncState).Abort();
                SetState(State.Uninitialized);
                // notify the caller that the request has failed
                RaiseCompletionEvent(e is WebException ? (CompletionResult)((WebException)e).Status : CompletionResult.SendFailure);
                return;
            }

            // proceed to sending the request 
            StartRequest();
        }


        private void OnBeginGetResponseCallback(IAsyncResult asyncResult)
        {
            Trace.WriteInformation(0, "XmlHttpRequest::OnBeginGetResponseCallback()");
            try
            {
                m_response = (HttpWebResponse)((HttpWebRequest)asyncResult.AsyncState).EndGetResponse(asyncResult);
            }
            catch (WebException e)
            {
                m_response = (HttpWebResponse)e.Response;
                m_exception = e;
            }

            m_request = null;

            if (null != m_response)
            {
                // if a response is actually received

                // notify the caller state receiveing
                SetState(State.Receiving);

                // start receiving the response
                Stream stream = m_response.GetResponseStream();

                // create a new buffer for the next chunk of bytes
                m_readBuffer = new byte[XmlHttpRequest.ReadChunkSize];
                m_responseBody = new byte[0];

                stream.BeginRead(m_readBuffer, 0, XmlHttpRequest.ReadChunkSize,
                    new AsyncCallback(OnBeginReadResponseStreamCallback), null);

            }
            else
            {
                // if response body does not exist, notify the caller state uninitialized
                m_responseBody = null;

                SetState(State.Uninitialized);
                // notify the caller that the request has failed
                RaiseCompletionEvent((CompletionResult)m_exception.Status);
            }
        }


        private void OnBeginReadResponseStreamCallback(IAsyncResult asyncResult)
        {
            Trace.WriteInformation(0, "XmlHttpRequest::OnBeginReadResponseStreamCallback()");
            Stream stream = m_response.GetResponseStream();
            int bytesRead;
            try
            {
                bytesRead = stream.EndRead(asyncResult);
            }
            catch (Exception e) // an IOException or a WebException: the connection dropped
            {
                m_response.Close();
                SetState(State.Uninitialized);
                // notify the caller that the request has failed
                RaiseCompletionEvent(e is WebException ? (CompletionResult)((WebException)e).Status : CompletionResult.ReceiveFailure);
                return;
            }
            if (0 != bytesRead)
            {
                // is not the end of stream, push the data to the buffer
                int offset = m_responseBody.Length;
                Array.Resize(ref m_responseBody, offset + bytesRead);
                Array.Copy(m_readBuffer, 0, m_responseBody, offset, bytesRead);

                // start receiving again
                stream.BeginRead(m_readBuffer, 0, XmlHttpRequest.ReadChunkSize,
                    new AsyncCallback(OnBeginReadResponseStreamCallback), null);
            }
            else   // the end of stream detected
            {
                m_readBuffer = null;
                m_response.Close();

                if (null != m_exception)
                {
                    // notify the caller state uninitialized
                    SetState(State.Uninitialized);
                    // notify the caller that the request has failed
                    RaiseCompletionEvent((CompletionResult)m_exception.Status);
                }
                else
                {
                    // notify the caller state loaded on success
                    SetState(State.Loaded);
                    // notify the caller that the request has succeeded
                    RaiseCompletionEvent(CompletionResult.Success);
                }
            }
        }


        private void SetState(State state)
        {
            Trace.WriteInformation(0, "XmlHttpRequest::SetState({0})", state);

            // NOTE: It should be noted that there could be a potential problem with 
            // the method, distribution of the internal flag accross threads. But it 
            // should also be noted that legacy ActiveX XMLHTTPRequest has a similar 
            // issue in a the more formulated fashion, namely: 
            // is not guaranteed with what order event subscribers would get notified.

            m_state = state;

            //
            // Call the event handlers.
            //
            if (null != m_readyStateChanged)
                m_readyStateChanged(this, state);
        }


        private bool StartRequest()
        {
            Trace.WriteInformation(0, "XmlHttpRequest::StartRequest()");

            // request send is not expected to complete synchronously; 
            // so, do not bother with saving result, though, 
            // keep in mind that some exception might be thrown...
            IAsyncResult asyncResult = m_request.BeginGetResponse(
                            new AsyncCallback(OnBeginGetResponseCallback),
                            m_request);   // context: the request, which Abort clears from m_request

            if (true == asyncResult.CompletedSynchronously)
                return false;

            return true;
        }


        /// <summary>
        /// Returns the encoding of the charset that a content type declares, UTF-8 if it declares none.
        /// </summary>
        private static Encoding GetCharsetEncoding(string contentType)
        {
            try
            {
                string charset = new System.Net.Mime.ContentType(contentType).CharSet;
                return null == charset ? Encoding.UTF8 : Encoding.GetEncoding(charset);
            }
            catch (Exception) // no or a malformed content type, or a charset not known
            {
                return Encoding.UTF8;
            }
        }


        /// <summary>
        /// Helper function that fires an event if it is not null.
        /// </summary>
        /// <param name="result">Parameter, an event is fired with.</param>
        private void RaiseCompletionEvent(CompletionResult result)
        {
            Trace.WriteInformation(0, "XmlHttpRequest::RaiseCompletionEvent()");

            if (null != m_completed)
                m_completed(this, result);
        }


        #endregion

        // syncronization objet over the object
        private object m_syncRoot = new object();

        private static readonly HeaderPropertyBinder[] m_headerPropertyBinders =
            new HeaderPropertyBinder[] { 
                new HeaderPropertyBinder("Accept","Accept"),
                new HeaderPropertyBinder("Connection","Connection"),
                new HeaderPropertyBinder("Content-Length","ContentLength"),
                new HeaderPropertyBinder("Content-Type","ContentType"),
                new HeaderPropertyBinder("Expect","Expect"),
                new HeaderPropertyBinder("If-Modified-Since","IfModifiedSince"),
                new HeaderPropertyBinder("Referer","Referer"),
                new HeaderPropertyBinder("Transfer-Encoding","TransferEncoding"),
                new HeaderPropertyBinder("User-Agent","UserAgent"),
            };

        // COM object with site interface implementation
        private IObjectWithSiteImpl m_objectWithSiteImpl = new IObjectWithSiteImpl();

        private State m_state = State.Uninitialized;
        private HttpWebResponse m_response = null;
        private byte[] m_responseBody = null;
        private WebProxy m_proxy = null;
        private Credentials m_credentials = null;
        private int m_timeout = DefaultTimeout;         // in millis, 100 seconds
        private HttpWebRequest m_request = null;
        private string m_contentToSend = null;
        private Stream m_requestStream = null;
        private byte[] m_readBuffer = null;
        private WebException m_exception = null;
        private ReadyStateChangedEventHandler m_readyStateChanged;
        private CompletedEventHandler m_completed;

        private const int ReadChunkSize = 1024; // 1K bytes each       
        private const int DefaultTimeout = 100000;    // milliseconds

        // IIDs	of some interesting components to obtain the referer
        static Guid IID_IServiceProvider = new Guid("6d5140c1-7436-11ce-8034-00aa006009fa");
        static Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
        static Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");
    };

    internal static class IObjectSafetyImpl
    {
        private const int InterfaceSafeForUntrustedCaller = 0x1;
        private const int InterfaceSafeForUntrustedData = 0x2;
        private const int S_OK = 0;

        internal static int GetInterfaceSafetyOptions(
            out int supportedOptions,
            out int enabledOptions)
        {
            supportedOptions = InterfaceSafeForUntrustedCaller |
                               InterfaceSafeForUntrustedData;
            enabledOptions = InterfaceSafeForUntrustedCaller |
                             InterfaceSafeForUntrustedData;

            // If this method is not called by IE, we should return a failure code here,
            // but we can return zero at this point since it won't have any impact.
            return S_OK;
        }

        internal static int SetInterfaceSafetyOptions()
        {
            // Since we don't want to lower the safeties of our control at any
            // circumstances, we should not change them in this function during run time.
            // This act is prohibited and will be treated as a failure as per the current
            // security rule policies.
            // So ignore this call and return 0 here.
            return S_OK;
        }
    }
}
