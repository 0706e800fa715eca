/*
 * Stand-in for the account web service: the console entry of AccountService.
 * mono AccountService.exe --port N [--member EMAIL:PASSWORD]... [--guide FILE]... [--remote LAYOUT.xml]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SelleVan.Stubs
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8080;
            List<string> members = new List<string>();
            string remoteLayout = null;
            List<string> guides = new List<string>();
            for (int i = 0; i < args.Length; i += 2)
            {
                if (i + 1 < args.Length && args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
                else if (i + 1 < args.Length && args[i] == "--member" && args[i + 1].Contains(":"))
                {
                    members.Add(args[i + 1]);
                }
                else if (i + 1 < args.Length && args[i] == "--remote")
                {
                    remoteLayout = args[i + 1];
                }
                else if (i + 1 < args.Length && args[i] == "--guide")
                {
                    guides.Add(args[i + 1]);
                }
                else
                {
                    Console.Error.WriteLine("usage: AccountService.exe --port N [--member EMAIL:PASSWORD]... [--guide FILE]... [--remote LAYOUT.xml]");
                    return 1;
                }
            }

            AccountService service = new AccountService(port);
            service.RemoteLayoutFile = remoteLayout;
            foreach (string member in members)
            {
                int colon = member.IndexOf(':');
                Console.WriteLine("member {0}: {1}", service.AddMember(member.Substring(0, colon), member.Substring(colon + 1)), member.Substring(0, colon));
            }

            foreach (string guide in guides)
            {
                using (StreamReader reader = File.OpenText(guide))
                {
                    service.LoadGuide(reader);
                }
            }

            service.Start();
            Console.WriteLine("Account service stand-in listening on {0}", service.BaseUrl);
            Console.WriteLine("ConfigSetUrl: {0}", service.ConfigSetUrl);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
