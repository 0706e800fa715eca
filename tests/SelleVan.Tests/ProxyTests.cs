/*
 * Runs SlingSDKProxy's XmlHttpRequest against an HttpListener on a free loopback port, served on a
 * background thread that records the last request's headers, content type and POST body in fields
 * the tests read after completion. The path picks the reply: /slow waits two seconds, /missing
 * answers 404, /utf8 returns non-ASCII text, and any other path returns "hello". ServeOnce answers
 * a single raw TCP connection with a fixed reply. Run attaches the event handlers, opens the
 * request, sets its headers, sends and blocks until Completed fires. ProxyDeviceTests points a
 * SlingCoreProxy at a two-device ini file and checks its device list, its event forwarding and the
 * SelleVan control's play and stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using SlingSDK.Core;
using SlingSDK.Requests;
using SlingSDKProxy;
using Xunit;

namespace SelleVan.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own listener, port and
    /// recorded fields.
    /// </summary>
    public class XmlHttpRequestTests : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _baseUrl;
        /// <summary>
        /// Written by the serving thread, and overwritten by each POST; the tests read them only
        /// after Completed, so they hold the last POST.
        /// </summary>
        string _postedBody;
        string _postedType;
        System.Collections.Specialized.NameValueCollection _headers;

        public XmlHttpRequestTests()
        {
            // HttpListener prefixes must end in "/", so the base URL keeps its trailing slash and
            // tests append paths without one.
            _baseUrl = "http://127.0.0.1:" + Loopback.FreePort() + "/";
            _listener.Prefixes.Add(_baseUrl);
            _listener.Start();
            // A background thread, so the GetContext call it blocks in does not keep the test
            // process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // Closing the listener makes the pending GetContext throw, and the catch in Serve ends
            // the loop.
            _listener.Close();
        }


        void Serve()
        {
            try
            {
                while (true)
                {
                    // Requests are handled one at a time, so a /slow request holds back any
                    // request that follows it.
                    HttpListenerContext context = _listener.GetContext();
                    string path = context.Request.Url.AbsolutePath;
                    _headers = context.Request.Headers;
                    if (context.Request.HttpMethod == "POST")
                    {
                        _postedType = context.Request.ContentType;
                        // StreamReader defaults to UTF-8, which is what lets
                        // NonAsciiTextIsSentAndReadAsUtf8 compare the body with the string it
                        // sent.
                        _postedBody = new StreamReader(context.Request.InputStream).ReadToEnd();
                    }
                    if (path == "/slow")
                        Thread.Sleep(2000);
                    context.Response.StatusCode = path == "/missing" ? 404 : 200;
                    context.Response.Headers.Add("X-Test", "yes");
                    // The charset tells the client to decode the reply's bytes as UTF-8.
                    context.Response.ContentType = "text/plain; charset=utf-8";
                    byte[] body = Encoding.UTF8.GetBytes(path == "/utf8" ? "gr\u00fc\u00dfe" : "hello");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    // Close ends the response; until then the client keeps waiting for the body.
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // The listener was closed.
            }
        }

        /// <summary>
        /// Accepts one connection, reads the start of the request, writes the reply and drops the connection.
        /// </summary>
        static string ServeOnce(string reply)
        {
            // Port 0 lets the system pick an unused port, which is read back from LocalEndpoint
            // for the URL.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            new Thread(delegate()
            {
                using (Socket client = server.AcceptSocket())
                {
                    // A single receive of up to 4096 bytes; the client needs no more than its
                    // request sent before the reply comes.
                    client.Receive(new byte[4096]);
                    // Leaving the using block closes the socket right after the reply, so whatever
                    // the reply leaves unfinished is cut off.
                    client.Send(Encoding.ASCII.GetBytes(reply));
                }
                // Stopped after the one connection, so no later attempt is accepted.
                server.Stop();
            }) { IsBackground = true }.Start();
            // The listener is already started, so a client can connect even before the thread
            // reaches AcceptSocket.
            return "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/";
        }

        /// <summary>
        /// Headers are given as name/value pairs, so their count must be even.
        /// </summary>
        static XmlHttpRequest.CompletionResult Run(XmlHttpRequest request, string method, string url, string content, List<XmlHttpRequest.State> states, params string[] headers)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            // Replaced by the handler; a missing Completed event fails the WaitOne assertion
            // instead.
            XmlHttpRequest.CompletionResult completion = XmlHttpRequest.CompletionResult.UnknownError;
            // Added under a lock on the list, which the test reads after completion.
            request.ReadyStateChanged += delegate(XmlHttpRequest sender, XmlHttpRequest.State state) { lock (states) { states.Add(state); } };
            request.Completed += delegate(XmlHttpRequest sender, XmlHttpRequest.CompletionResult result) { completion = result; done.Set(); };
            Assert.True(request.Open(method, url, null, null));
            // Content-Type is set before the extra pairs, so a later pair for the same header
            // replaces it, as RestrictedHeadersMatchInAnyCaseAndOthersAreRefused relies on.
            Assert.True(request.SetRequestHeader("Content-Type", "text/plain"));
            for (int i = 0; i < headers.Length; i += 2)
                Assert.True(request.SetRequestHeader(headers[i], headers[i + 1]));
            Assert.True(request.Send(content));
            Assert.True(done.WaitOne(10000), "no Completed event");
            return completion;
        }

        [Fact]
        public void GetLoadsTheResponseThroughTheReadyStates()
        {
            XmlHttpRequest request = new XmlHttpRequest();
            List<XmlHttpRequest.State> states = new List<XmlHttpRequest.State>();

            Assert.Equal(XmlHttpRequest.CompletionResult.Success, Run(request, "GET", _baseUrl + "hello", null, states));

            // The exact order matters: Open, Sent, Receiving, Loaded, with no state repeated or
            // skipped.
            Assert.Equal(new XmlHttpRequest.State[] { XmlHttpRequest.State.Open, XmlHttpRequest.State.Sent, XmlHttpRequest.State.Receiving, XmlHttpRequest.State.Loaded }, states.ToArray());
            Assert.Equal(200, request.Status);
            Assert.Equal("OK", request.StatusText);
            Assert.Equal("yes", request.GetResponseHeader("X-Test"));
            Assert.Equal("hello", request.ResponseText);
        }

        [Fact]
        public void ContentOnAGetIsRefusedAndTheRequestStaysOpen()
        {
            XmlHttpRequest request = new XmlHttpRequest();
            Assert.True(request.Open("GET", _baseUrl + "hello", null, null));

            // A body on a GET makes Send return false.
            Assert.False(request.Send("a=1"));

            // The refused Send leaves the request in Open, so it can still be sent.
            Assert.Equal(XmlHttpRequest.State.Open, request.ReadyState);
        }

        [Fact]
        public void AbortWhileTheResponseIsPendingCompletesAsCanceled()
        {
            XmlHttpRequest request = new XmlHttpRequest();
            ManualResetEvent done = new ManualResetEvent(false);
            XmlHttpRequest.CompletionResult completion = XmlHttpRequest.CompletionResult.UnknownError;
            request.Completed += delegate(XmlHttpRequest sender, XmlHttpRequest.CompletionResult result) { completion = result; done.Set(); };
            Assert.True(request.Open("GET", _baseUrl + "slow", null, null));
            Assert.True(request.Send(null));

            // Aborted while the server is still in its two-second sleep for /slow.
            request.Abort();

            Assert.True(done.WaitOne(10000), "no Completed event");
            Assert.Equal(XmlHttpRequest.CompletionResult.RequestCanceled, completion);
            // After the abort the request falls back to Uninitialized.
            Assert.Equal(XmlHttpRequest.State.Uninitialized, request.ReadyState);
        }

        [Fact]
        public void AConnectionDroppedInTheBodyCompletesWithAFailure()
        {
            XmlHttpRequest request = new XmlHttpRequest();
            // The reply announces chunked encoding and sends one five-byte chunk but never the
            // closing zero-length chunk before the socket closes.
            string url = ServeOnce("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n5\r\nhello\r\n");

            // Any result but Success passes, as the kind of failure is not fixed here.
            Assert.NotEqual(XmlHttpRequest.CompletionResult.Success, Run(request, "GET", url, null, new List<XmlHttpRequest.State>()));

            Assert.Equal(XmlHttpRequest.State.Uninitialized, request.ReadyState);
        }

        [Fact]
        public void NonAsciiTextIsSentAndReadAsUtf8()
        {
            XmlHttpRequest request = new XmlHttpRequest();

            Assert.Equal(XmlHttpRequest.CompletionResult.Success, Run(request, "POST", _baseUrl + "utf8", "\u00e9t\u00e9", new List<XmlHttpRequest.State>()));

            // The server decoded the body as UTF-8, so this match shows the request was encoded as
            // UTF-8.
            Assert.Equal("\u00e9t\u00e9", _postedBody);
            Assert.Equal("gr\u00fc\u00dfe", request.ResponseText);
        }

        [Fact]
        public void PostSendsTheBodyAndItsHeader()
        {
            XmlHttpRequest request = new XmlHttpRequest();

            Assert.Equal(XmlHttpRequest.CompletionResult.Success, Run(request, "POST", _baseUrl + "echo", "a=1&b=2", new List<XmlHttpRequest.State>()));

            Assert.Equal("a=1&b=2", _postedBody);
            // text/plain is the Content-Type that Run sets on every request.
            Assert.Equal("text/plain", _postedType);
        }

        [Fact]
        public void ContentLengthAndIfModifiedSinceAreSet()
        {
            XmlHttpRequest request = new XmlHttpRequest();

            // The length "7" matches the seven characters of "a=1&b=2".
            Assert.Equal(XmlHttpRequest.CompletionResult.Success, Run(request, "POST", _baseUrl + "echo", "a=1&b=2", new List<XmlHttpRequest.State>(),
                "Content-Length", "7", "If-Modified-Since", "Sat, 01 Mar 2025 18:00:00 GMT"));

            Assert.Equal("a=1&b=2", _postedBody);
            Assert.Equal("Sat, 01 Mar 2025 18:00:00 GMT", _headers["If-Modified-Since"]);
        }

        [Fact]
        public void RestrictedHeadersMatchInAnyCaseAndOthersAreRefused()
        {
            XmlHttpRequest request = new XmlHttpRequest();

            // The lower-case "content-type" pair replaces Run's "Content-Type", so both spellings
            // name the same header.
            Assert.Equal(XmlHttpRequest.CompletionResult.Success, Run(request, "POST", _baseUrl + "echo", "a=1", new List<XmlHttpRequest.State>(), "content-type", "text/xml"));
            // Reopened so SetRequestHeader is tried on an open request.
            Assert.True(request.Open("GET", _baseUrl + "hello", null, null));

            Assert.Equal("text/xml", _postedType);
            // Range is refused, unlike Content-Type, Content-Length and If-Modified-Since.
            Assert.False(request.SetRequestHeader("Range", "bytes=0-1"));
        }

        [Fact]
        public void NotFoundCompletesWithProtocolErrorAndItsStatus()
        {
            XmlHttpRequest request = new XmlHttpRequest();

            // A 404 still completes, as ProtocolError, and keeps its status.
            Assert.Equal(XmlHttpRequest.CompletionResult.ProtocolError, Run(request, "GET", _baseUrl + "missing", null, new List<XmlHttpRequest.State>()));

            Assert.Equal(404, request.Status);
        }

        [Fact]
        public void RefusedConnectionCompletesWithConnectFailure()
        {
            XmlHttpRequest request = new XmlHttpRequest();

            // FreePort returns a port nobody listens on, so the connection is refused.
            Assert.Equal(XmlHttpRequest.CompletionResult.ConnectFailure, Run(request, "GET", "http://127.0.0.1:" + Loopback.FreePort() + "/", null, new List<XmlHttpRequest.State>()));
        }

        [Fact]
        public void IsNotSafeForUntrustedCallersOrData()
        {
            IObjectSafety safety = new XmlHttpRequest();
            Guid iid = typeof(IXmlHttpRequest).GUID;
            int supported, enabled;

            // A nonzero HRESULT: the request to enable options 3 under mask 3 is turned down.
            Assert.NotEqual(0, safety.SetInterfaceSafetyOptions(ref iid, 3, 3));
            Assert.Equal(0, safety.GetInterfaceSafetyOptions(ref iid, out supported, out enabled));
            // No option is reported as enabled after the refused set.
            Assert.Equal(0, enabled);
        }

        [Fact]
        public void GetSiteGivesTheQueriedInterfaceOfTheSite()
        {
            IObjectWithSite withSite = new XmlHttpRequest();
            XmlHttpRequest site = new XmlHttpRequest();
            Guid iid = typeof(IXmlHttpRequest).GUID;
            // GetComInterfaceForObject adds a reference, so this pointer is released at the end
            // along with the one GetSite returns.
            IntPtr expected = Marshal.GetComInterfaceForObject(site, typeof(IXmlHttpRequest));
            IntPtr ppvSite;
            Assert.Equal(0, withSite.SetSite(site));

            Assert.Equal(0, withSite.GetSite(ref iid, out ppvSite));

            // GetSite returns the same interface pointer as querying the site object for
            // IXmlHttpRequest.
            Assert.Equal(expected, ppvSite);
            Marshal.Release(expected);
            Marshal.Release(ppvSite);
        }
    }

    public class ProxyDeviceTests : IDisposable
    {
        readonly string _ini = Path.Combine(Path.GetTempPath(), "sdk-" + Guid.NewGuid().ToString("N") + ".ini");
        /// <summary>
        /// A new proxy core for each test, disposed in Dispose.
        /// </summary>
        readonly SlingCoreProxy _core = new SlingCoreProxy();

        public ProxyDeviceTests()
        {
            // Two device sections, Box1 and Box2, plus a Core section with the relay address.
            File.WriteAllText(_ini, "[Core]\nSrsAddress=relay.invalid\n"
                + "[Box1]\nFinderId=AA11\nAlias=Living room\nAddress=127.0.0.1\nPort=5001\nAdminPassword=secret\nInput1=Tuner:2,7.1\n"
                + "[Box2]\nFinderId=BB22\nAlias=Den\nAddress=127.0.0.2\nPort=5002\n");
            // The tests read devices right after this assignment, with no other loading call.
            _core.SBILIniFilePath = _ini;
        }

        public void Dispose()
        {
            _core.Dispose();
            File.Delete(_ini);
        }

        /// <summary>
        /// Polls every 10 ms and fails the test once 10 seconds pass with the condition still
        /// false.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void ListsTheDevicesOfTheIniFile()
        {
            // Devices come in the order of their ini sections.
            Assert.Equal(2, _core.Ixdareles.Count);
            Assert.Equal("Living room", _core.Ixdareles[0].Alias);
            Assert.Equal("AA11", (string)_core.Ixdareles[0].FinderId);
            Assert.Equal("127.0.0.2", _core.Ixdareles[1].LanIPAddress);
            Assert.Equal("relay.invalid", _core.SrsAddress);
        }

        [Fact]
        public void PassesSdkEventsOnToSlingSDKEvent()
        {
            object sender = null;
            BaseEventArgs args = null;
            _core.SlingSDKEvent += delegate(object s, BaseEventArgs e) { sender = s; args = e; };
            Ixdarel device = _core.Ixdareles[0];

            // Opened as administrator with the AdminPassword from Box1's section.
            device.Session.UserAccountType = UserAccountType.Admin;
            device.Session.UserPassword = "secret";
            device.Session.Open();

            // The event arrives on another thread, so the test polls for it.
            WaitFor(delegate { return args != null; });
            Assert.Same(device, sender);
            Assert.Equal(RequestCompletionStatus.Complete, ((RequestCompletedEventArgs)args).Status);
        }

        [Fact]
        public void SelleVanPlaysAndStopsTheDeviceWithItsEvents()
        {
            // A page scripts the control through its default interface and sinks its events.
            SlingSDKProxy.SelleVan control = new SlingSDKProxy.SelleVan();
            // The cast goes through object to reach the default interface the control exposes to
            // scripts.
            ISelleVan video = (ISelleVan)(object)control;
            List<string> events = new List<string>();
            control.Started += delegate(object s, RequestCompletedEventArgs e) { lock (events) { events.Add("Started " + e.Status); } };
            control.Stopped += delegate(object s, RequestCompletedEventArgs e) { lock (events) { events.Add("Stopped " + e.Status); } };

            video.SetIxdarel(_core.Ixdareles[0]);
            video.Play(StreamStartFlags.None);
            // Waits for Started before checking the player state.
            WaitFor(delegate { return events.Count == 1; });
            Assert.Equal(PlayerState.Playing, video.State);
            Assert.True(video.Stop());
            WaitFor(delegate { return events.Count == 2; });

            Assert.Equal(PlayerState.Closed, video.State);
            // A second Stop on a closed player returns false and adds no event.
            Assert.False(video.Stop());
            Assert.Equal(new string[] { "Started " + RequestCompletionStatus.Complete, "Stopped " + RequestCompletionStatus.Complete }, events.ToArray());
            video.Dispose();
        }
    }
}
