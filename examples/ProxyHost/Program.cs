// Does a web page's ActiveX container's part for SlingSDKProxy: creates the SDK core, lists
// the devices of an ini file, plays and stops the first one in a SelleVan control on a form, and
// makes an asynchronous GET with XmlHttpRequest.
// Usage: ProxyHost.exe <ini file> <url>
using System;
using System.Windows.Forms;
using SlingSDK.Core;
using SlingSDK.Requests;
using SlingSDKProxy;

namespace ProxyHost
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: ProxyHost.exe <ini file> <url>");
                return 2;
            }

            SlingCoreProxy core = new SlingCoreProxy();
            core.SBILIniFilePath = args[0];
            foreach (Ixdarel device in core.Ixdareles)
            {
                Console.WriteLine("device: {0} ({1}) at {2}:{3}", device.Alias, device.FinderId, device.LanIPAddress, device.LanPort);
            }

            Form form = new Form();
            SelleVan video = new SelleVan();
            video.Dock = DockStyle.Fill;
            form.Controls.Add(video);

            // Started stops the video at once. The Stop call is posted with BeginInvoke, so it
            // runs on the form's thread after this handler returns rather than inside it.
            video.Started += delegate(object sender, RequestCompletedEventArgs e)
            {
                Console.WriteLine("Started: {0}, state {1}", e.Status, video.State);
                form.BeginInvoke((MethodInvoker)delegate
                {
                    Console.WriteLine("Stop: {0}, state {1}", video.Stop(), video.State);
                });
            };
            // Stopped in turn starts the HTTP request, again posted to the form's thread. The
            // steps therefore run in order: play, stop, GET, then close.
            video.Stopped += delegate(object sender, RequestCompletedEventArgs e)
            {
                Console.WriteLine("Stopped: {0}, state {1}", e.Status, video.State);
                form.BeginInvoke((MethodInvoker)delegate { Get(args[1], form); });
            };
            // Playback waits until the form is shown and uses the first listed device.
            form.Shown += delegate
            {
                video.SetIxdarel(core.Ixdareles[0]);
                video.Play(StreamStartFlags.None);
                Console.WriteLine("Play: state {0}", video.State);
            };

            // Run blocks until the form closes, which the request's Completed handler brings
            // about; only then is the core disposed and 0 returned.
            Application.Run(form);
            core.Dispose();
            return 0;
        }

        static void Get(string url, Form form)
        {
            XmlHttpRequest request = new XmlHttpRequest();
            request.Completed += delegate(XmlHttpRequest sender, XmlHttpRequest.CompletionResult result)
            {
                Console.WriteLine("Completed: {0}", result);
                Console.WriteLine("Status: {0}", sender.Status);
                Console.WriteLine("StatusText: {0}", sender.StatusText);
                Console.WriteLine("ResponseText: {0}", sender.ResponseText);
                // Closing goes through BeginInvoke so it runs on the form's thread, whatever
                // thread raises Completed. Closing the main form ends Application.Run in Main.
                form.BeginInvoke((MethodInvoker)form.Close);
            };
            // The request is opened with no user name or password and sent with no body. Its
            // outcome is reported only through Completed.
            request.Open("GET", url, null, null);
            request.Send(null);
        }
    }
}
